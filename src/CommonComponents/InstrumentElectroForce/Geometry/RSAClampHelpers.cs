namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    /// <summary>
    /// This is helper class for RSAG2 clamp calculations.
    /// </summary>
    public class RSAClampHelpers
    {
        #region Data Members
        /// <summary>
        /// geometry
        /// </summary>
        private IElectroForceGeometry geom;
        /// <summary>
        /// length
        /// </summary>
        private readonly double length;
        /// <summary>
        /// width
        /// </summary>
        private readonly double width;
        /// <summary>
        /// thickness
        /// </summary>
        private readonly double thick;
        /// <summary>
        /// Poisson's ratio
        /// </summary>
        private readonly double poisson;
        #endregion

        /// <summary>
        /// RSAClampHelpers constructor
        /// </summary>
        /// <param name="g"></param>
        public RSAClampHelpers(IElectroForceGeometry g)
        {
            // Width, thickness and Poisson's ratio are copied once here. Later changes to the
            // geometry are not seen until a new helper is made.
            geom = g;
            length = geom.Length;
            width = geom.Width;
            thick = geom.Thickness;
            poisson = geom.PoissonsRatio;
        }

        /// <summary>
        /// calculate Three-Point Bending
        /// </summary>
        public void calcThreePtBending()
        {
            // Shear correction. Example: L = 0.05, t = 0.001, ν = 0.5 gives calc = 1 +
            // 0.6·1.5·4·0.0004 = 1.00144.
            double calc = 1.0 + 0.6 * (1.0 + poisson)
                                * 4.0 * thick * thick / (length * length);

            double stress_const = 6.00;
            geom.LinearStrainConstant = (stress_const
                    * thick / (calc * length * length));
            // Stress constant = 6L/(w·t²).
            geom.LinearStressConstant = (stress_const
                    * length / (width * thick * thick));
        }

        /// <summary>
        /// calculate Dual Cantilevered
        /// </summary>
        public void calcDualCantilever()
        {
            // Length and SpacerWidth are read live, unlike the copied fields. If SpacerWidth
            // equals Length, len is 0 and both constants become non-finite.
            double len = geom.Length - geom.SpacerWidth;
            double strain_const = 12.0
                    * thick / (len * len);

            // Shear correction applied to the strain constant: calc = 1 + 8(1+ν)t²/len².
            double calc = 1.0 + 8.0 * (1.0 + poisson) * thick * thick / (len * len);
            strain_const = strain_const / calc;

            double stress_const = 0.75 * len / (width * thick * thick);

            geom.LinearStrainConstant = strain_const;
            geom.LinearStressConstant = stress_const;
        }
    }
}
