/*
 * Derives a geometry's stress and strain conversion constants from its dimensions and writes them
 * back onto the geometry it wraps. UpdateFactors chooses a calculation by shape type. Tension and
 * compression shapes use length plus a change in length, together with area. Shear shapes use
 * thickness and area. Special geometries copy preset dimension values. Any other shape gets NaN.
 * NaN marks unusable inputs and results. Each setter writes the rotational and linear constant
 * together, so after an update here the two hold the same value.
 */
using System.Diagnostics;
using System.Windows;
using CalroVex.CommonComponents.RheologyGeneral.Geometries;

namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    public class ClampCalcBase : IClampCalculator
    {
        /// <summary>
        /// Dimensions are read from this same object and the computed constants are written back to
        /// it.
        /// </summary>
        protected readonly IElectroForceGeometry
            geom;

        public ClampCalcBase( IElectroForceGeometry g )
        {
            geom = g;
        }

        /// <summary>
        /// Virtual so that a subclass can handle extra shapes and fall back here. The trace line
        /// logs the resulting linear constants for every shape this method handles.
        /// </summary>
        public virtual void UpdateFactors( double deltaLength )
        {
            switch ( geom.ShapeType )
            {
                case ShapeTypeEnum.TenRect:
                case ShapeTypeEnum.TenCyl: 
                case ShapeTypeEnum.CompRect: 
                case ShapeTypeEnum.CompCyl:
                    calcTenComp( deltaLength );
                    break;
                case ShapeTypeEnum.ShearSand:
                case ShapeTypeEnum.LapShear:
                    calcShearArea();
                    break;
                case ShapeTypeEnum.SpecialGeom:
                    calcSpecialGeom();
                    break;
                default:
                    calcInvalidGeom();
                    break;
            }
            Trace.WriteLine( "ClampCalcBase UpdateFactors( " + geom.ShapeType.ToString() + " ) StressK = " + geom.LinearStressConstant.ToString() + " StrainK = " + geom.LinearStrainConstant.ToString() );
        }

        /// <summary>
        /// All four setters write both the rotational and the linear property. Whichever setter is
        /// used, the pair ends up equal.
        /// </summary>
        protected double StrainConstant
        {
            set
            {
                geom.StrainConstant = value;
                geom.LinearStrainConstant = value;
            }
        }

        protected double StressConstant
        {
            set
            {
                geom.StressConstant = value;
                geom.LinearStressConstant = value;
            }
        }

        protected double LinearStrainConstant
        {
            set
            {
                geom.StrainConstant = value;
                geom.LinearStrainConstant = value;
            }
        }

        protected double LinearStressConstant
        {
            set
            {
                geom.StressConstant = value;
                geom.LinearStressConstant = value;
            }
        }

        /// <summary>
        /// Example: thickness 2 and area 50 give a strain constant of 0.5 and a stress constant of
        /// 0.02.
        /// </summary>
        void calcShearArea()
        {
            if ( ValidLWT )
            {
                StrainConstant = 1 / geom.Thickness;
                StressConstant = 1 / geom.Area;
            }
            else
            {
                invalidShear();
            }
        }

        /// <summary>
        /// deltaLength is added to the stored length before inverting. For example, length 10 with
        /// delta -0.5 gives strain constant 1/9.5 ≈ 0.105, and area 4 gives stress constant 0.25.
        /// Only NaN is rejected, so a zero length sum or zero area produces infinity rather than
        /// the invalid branch.
        /// </summary>
        protected void calcTenComp( double deltaLength )
        {
            //Apply legacy logic.
            if ( validDim( geom.Length ) && validDim( geom.Area ) )
            {
                double l = geom.Length + deltaLength;
                LinearStrainConstant = 1 / l;
                LinearStressConstant = 1 / geom.Area;
            }
            else
            {
                invalidLinear();
            }
        }

        /// <summary>
        /// Copies the geometry's own LinearStrainConstDim and LinearStressConstDim into both
        /// constant pairs, with no NaN check.
        /// </summary>
        void calcSpecialGeom()
        {
            (geom as GeometryBase).DumpScalars();
            LinearStrainConstant = geom.LinearStrainConstDim;
            LinearStressConstant = geom.LinearStressConstDim;
        }

        /// <summary>
        /// Only NaN counts as invalid. Zero, negative and infinite values all pass.
        /// </summary>
        protected bool validDim( double x )
        {
            return !double.IsNaN( x );
        }

        protected bool ValidLWT
        {
            get
            {
                return validDim( geom.Length ) && validDim( geom.Width ) && validDim( geom.Thickness );
            }
        }

        /// <summary>
        /// Because each setter writes both properties, invalidLinear, invalidShear and
        /// calcInvalidGeom all end with the same four NaN values.
        /// </summary>
        protected void invalidLinear()
        {
            LinearStrainConstant = double.NaN;
            LinearStressConstant = double.NaN;
        }

        protected void invalidShear()
        {
            StrainConstant = double.NaN;
            StressConstant = double.NaN;
        }

        protected void calcInvalidGeom()
        {
            LinearStrainConstant = double.NaN;
            LinearStressConstant = double.NaN;
            StrainConstant = double.NaN;
            StressConstant = double.NaN;
        }
    }

}
