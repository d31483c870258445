namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    /// <summary>
    /// Summary description for RSAG2ClampCalculator.
    /// </summary>
    public class RSAG2ClampCalculator : ClampCalcBase
    {
        private readonly RSAClampHelpers rsaClampHelper;

        public RSAG2ClampCalculator(IElectroForceGeometry g) : base(g)
        {
            rsaClampHelper = new RSAClampHelpers(g);
        }

        public override void UpdateFactors(double deltaLength)
        {
            // Invalid dimensions set both constants to NaN, so earlier values do not stay in
            // place.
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
                    // Single cantilever has no RSAG2 formula here and uses the base calculation.
                    case ShapeTypeEnum.SingleCant:
                    default:
                        base.UpdateFactors(deltaLength);
                        break;
                }
            }
            else
            {
                geom.LinearStrainConstant = double.NaN;
                geom.LinearStressConstant = double.NaN;
            }
        }
    }
}
