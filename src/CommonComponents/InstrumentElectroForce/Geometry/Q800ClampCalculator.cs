/*
 * Computes Q800 linear strain and stress constants for the three-point bend, single cantilever and
 * dual cantilever shapes; any other shape goes to the base calculator. UpdateFactors chooses the
 * route, and calculateBending reads length, width, thickness and Poisson's ratio from the geometry
 * and writes both constants back to it. calcBendingClampFactor adds a length-to-thickness
 * correction, used only for the two cantilever shapes.
 */
using System;

namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    public class Q800ClampCalculator : ClampCalcBase
    {
        #region Data Members
        /// <summary>
        /// length
        /// </summary>
        private double length;
        /// <summary>
        /// width
        /// </summary>
        private double width;
        /// <summary>
        /// thickness
        /// </summary>
        private double thick;
        /// <summary>
        /// Poisson's ratio
        /// </summary>
        private double poisson;
        /// cross sectional area
        private double cross_area;
        /// moment of inertia
        private double moment;
        #endregion

        /// <summary>
        /// Constructor for the Q800CalcFactors
        /// </summary>
        /// <param name="g"></param>
        public Q800ClampCalculator(IElectroForceGeometry g) : base(g)
        {
        }

        /// <summary>
        /// deltaLength reaches only the base calculator; the bending route uses the geometry's
        /// current dimensions instead.
        /// </summary>
        public override void UpdateFactors(double deltaLength)
        {
            switch (geom.ShapeType)
            {
                case ShapeTypeEnum.ThreePtBend:
                case ShapeTypeEnum.DualCant:
                case ShapeTypeEnum.SingleCant:
                    calculateBending();
                    break;
                default:
                    base.UpdateFactors(deltaLength);
                    break;
            }
        }

        /// <summary>
        /// Calculate bending for three-point bend, cantilever, dual cantilever
        /// 1 - cantilever   (one end fixed, one end suspended in air)
        /// 2 - dual cantilever  (both ends fixed, load in center)
        /// 3 - 3-point bend  (two ends suspended in air, load in center)
        /// </summary>
        private void calculateBending()
        {
            length = geom.Length;
            width = geom.Width;
            thick = geom.Thickness;
            poisson = geom.PoissonsRatio;

            // Rectangular section with area w*t and moment w*t^3/12; for example, w = 0.01 and t =
            // 0.001 give 1e-5 and about 8.33e-13.
            cross_area = width * thick;
            moment = cross_area * thick * thick / 12.0;

            double strain_k_beta;
            double strain_alpha;
            double strain_l_ref;
            // Stays at 1.0 for three-point bend, which applies no clamp correction.
            double clamp_calc = 1.0;

            double stress_A;
            double stress_l_ref;
            switch (geom.ShapeType)
            {
                case ShapeTypeEnum.DualCant:
                    strain_k_beta = 1.0;
                    strain_alpha = 8.00;
                    strain_l_ref = 2.40;

                    // Dual cantilever and three-point bend use half the length as the reference
                    // span, while single cantilever uses the whole length.
                    stress_l_ref = length / 2.0;
                    stress_A = strain_alpha;

                    clamp_calc = calcBendingClampFactor(stress_l_ref, thick);
                    break;
                case ShapeTypeEnum.SingleCant:
                    strain_k_beta = 1.0;
                    strain_alpha = 4.00;
                    strain_l_ref = 2.40;

                    stress_l_ref = length;
                    stress_A = strain_alpha;

                    clamp_calc = calcBendingClampFactor(stress_l_ref, thick);
                    break;
                case ShapeTypeEnum.ThreePtBend:
                    strain_k_beta = 2.0;
                    strain_alpha = 4.00;
                    strain_l_ref = 0.60;

                    stress_l_ref = length / 2.0;
                    stress_A = strain_alpha;
                    break;
                default:
                    // UpdateFactors calls this method only for the three bending shapes, so it
                    // never reaches this branch.
                    throw new NotImplementedException("calculateBending() invalid ShapeTypeEnum");
            }

            // Strain constant 3*t*c / (k * (L^2 + l_ref*(1+nu)*t^2)), where c is the clamp factor,
            // k is strain_k_beta, L is the reference span and nu is Poisson's ratio.
            geom.LinearStrainConstant = (3.0 * thick * clamp_calc /
                (strain_k_beta * (stress_l_ref * stress_l_ref + strain_l_ref * (1.0 + poisson) * thick * thick)));

            geom.LinearStressConstant = (stress_l_ref * thick / (stress_A * moment));
        }

        private double calcBendingClampFactor(double len, double thick)
        {
            // Correction in L/t; for example, L/t = 10 gives 0.7616 - 0.0858 + 0.2494, about
            // 0.925. A zero thickness returns 1 instead of dividing by zero.
            return thick != 0 ? 0.7616 - 0.02713 * Math.Sqrt(len / thick) + 0.1083 * Math.Log(len / thick) : 1;
        }
    }
}
