/*
 * Uses the RSAG2 formulas for three-point bend and dual cantilever through a fresh
 * RSAClampHelpers, sends other shapes to the base calculator, and sets both constants to NaN when
 * ValidLWT is false.
 */
namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    /// <summary>
    /// Summary description for RSAG2ClampCalculator.
    /// </summary>
    public class RSAG2ClampCalculator : ClampCalcBase
    {
        public RSAG2ClampCalculator(IElectroForceGeometry g) : base(g)
        {
        }

        public override void UpdateFactors(double deltaLength)
        {
            // The helper copies the dimensions, so a new one is made for each update.
            RSAClampHelpers rsaClampHelper = new RSAClampHelpers(geom);

            if (ValidLWT)
            {
                switch (geom.ShapeType)
                {
                    case ShapeTypeEnum.ThreePtBend:
                        rsaClampHelper.calcThreePtBending();
                        break;
                    case ShapeTypeEnum.DualCant:
                        rsaClampHelper.calcDualCantilever();
                        break;
                    case ShapeTypeEnum.SingleCant:
                    // SingleCant has no RSAG2 formula here, so it takes the base route.
                    default:
                        base.UpdateFactors(deltaLength);
                        break;
                }
            }
            else
            {
                // Both constants become NaN instead of keeping values computed from earlier
                // dimensions.
                geom.LinearStrainConstant = double.NaN;
                geom.LinearStressConstant = double.NaN;
            }
        }
    }
}
