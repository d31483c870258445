/*
 * Extends the clamp constant calculation with bending, mixed and cantilever shapes, handles those
 * shapes here, and defers every other shape to ClampCalcBase. Each formula needs length, width and
 * thickness to be non-NaN, and the cantilever and four-point shapes also need spacer width. If any
 * of these is NaN, both linear constants become NaN. The change in length is passed only to the
 * base class; the shapes handled here do not use it.
 */
using CalroVex.CommonComponents.RheologyGeneral.Geometries;

namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    /// <summary>
    /// Additional clamp types for Force.
    /// </summary>
    public class ElectroForceClampBaseCalc : ClampCalcBase
    {

        public ElectroForceClampBaseCalc( IElectroForceGeometry g )
            : base( g )
        {

        }

        /// <summary>
        /// The shapes handled here return directly, so neither the base calculation nor its trace
        /// line runs for them.
        /// </summary>
        public override void UpdateFactors( double deltaLength )
        {
            switch ( geom.ShapeType )
            {
                case ShapeTypeEnum.ThreePtBend:
                    calcThreePointBending();
                    return;
                case ShapeTypeEnum.SingleMixed:
                    calcSingleMixed();
                    return;
                case ShapeTypeEnum.DualMixed:
                    calcDualMixed();
                    return;
                case ShapeTypeEnum.SingleCant:
                    calcSingleCant();
                    return;
                case ShapeTypeEnum.DualCant:
                    calcDualCant();
                    return;
                case ShapeTypeEnum.FourPtBend:
                    calcFourPtBend();
                    return;
                default:
                    base.UpdateFactors( deltaLength );
                    break;
            }
        }

        /// <summary>
        /// Example: length 50, width 10, thickness 2 give strain 6*2/2500 = 0.0048 and stress
        /// 3*50/(2*10*4) = 1.875.
        /// </summary>
        void calcThreePointBending()
        {
            if ( ValidLWT )
            {
                LinearStrainConstant = 6 * geom.Thickness / ( geom.Length * geom.Length );
                LinearStressConstant = 3 * geom.Length / ( 2 * geom.Width * geom.Thickness * geom.Thickness );
            }
            else
            {
                invalidLinear();
            }
        }

        /// <summary>
        /// The single mixed shape always gets NaN for all four constants.
        /// </summary>
        void calcSingleMixed()
        {
            calcInvalidGeom();
        }

        /// <summary>
        /// For the same dimensions, the strain constant is twice the three-point value and the
        /// stress constant is half of it.
        /// </summary>
        void calcDualMixed()
        {
            if ( ValidLWT )
            {
                LinearStrainConstant = 12 * geom.Thickness / ( geom.Length * geom.Length );
                LinearStressConstant = 3 * geom.Length / ( 4 * geom.Width * geom.Thickness * geom.Thickness );
            }
            else
            {
                invalidLinear();
            }
        }

        /// <summary>
        /// The span is length minus spacer width. Example: length 20, spacer 4, thickness 1, width
        /// 5 give span 16, strain 12/256 ≈ 0.0469 and stress 1.5*16/20 = 1.2. For the same
        /// dimensions, this stress constant is half of DualCant's.
        /// </summary>
        void calcSingleCant()
        {
            if ( ValidLWT && validDim( geom.SpacerWidth ) )
            {
                double spanLength = geom.Length - geom.SpacerWidth;
                LinearStrainConstant = 12 * geom.Thickness / ( spanLength * spanLength );
                LinearStressConstant = 1.5 * spanLength / ( 4 * geom.Width * geom.Thickness * geom.Thickness ); 
            }
            else
            {
                invalidLinear();
            }
        }

        void calcDualCant()
        {
            if ( ValidLWT && validDim( geom.SpacerWidth ) )
            {
                double spanLength = geom.Length - geom.SpacerWidth;
                LinearStrainConstant = 12 * geom.Thickness / ( spanLength * spanLength );
                LinearStressConstant = 3 * spanLength / ( 4 * geom.Width * geom.Thickness * geom.Thickness ); 
            }
            else
            {
                invalidLinear();
            }
        }

        /// <summary>
        /// Example: length 40 and spacer 20 give span 20 and coeff 2400 - 1600 = 800. With
        /// thickness 2 and width 5, strain is 6/800 = 0.0075 and stress is 60/20 = 3. Coeff is zero
        /// when the span is exactly three quarters of the length, which gives an infinite strain
        /// constant.
        /// </summary>
        void calcFourPtBend()
        {
            if ( ValidLWT && validDim( geom.SpacerWidth ) )
            {
                double spanLength = geom.Length - geom.SpacerWidth;
                double coeff = 3 * spanLength * geom.Length - 4 * spanLength * spanLength;
                LinearStrainConstant = 3 * geom.Thickness / coeff;
                LinearStressConstant = 3 * spanLength / ( geom.Width * geom.Thickness * geom.Thickness );
            }
            else
            {
                invalidLinear();
            }
        }
    }


}
