/*
 * Fills derived columns of a ResultsMatrix, row by row, from the measured displacement, force,
 * phase and frequency columns and the constants of an ElectroForce geometry.
 * AddCalculatedVariables adds any missing target column as a calculated column, and
 * CalculateMatrix then runs CalculateRow over every point. Within a row, the steps share fields:
 * kstrain and kstress come from the geometry, then strain and stress, which the modulus step
 * divides. The geometry's calculation type picks the column set: extensional (E and D) for linear
 * geometries, shear (G and J) otherwise.
 */
using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.RheologyGeneral.Geometries;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    internal class ElectroForceVariableCalculator
    {
        private readonly ResultsMatrix matrix;
        private readonly IElectroForceGeometry geom;
        /// <summary>
        /// kstrain and kstress hold the current row's geometry constants, and strain and stress
        /// hold its oscillatory values. All four are overwritten for every row.
        /// </summary>
        private List<Guid> calcVarList;
        private double kstress;
        private double kstrain;
        private double stress;
        private double strain;

        private bool IsLinear => geom.CalcType == ResultsHandler.InstrumentGeneral.GeometryCalcType.Linear;

        public ElectroForceVariableCalculator(ResultsMatrix rm, IElectroForceGeometry g)
        {
            matrix = rm;
            geom = g;
        }

        /// <summary>
        /// The list is rebuilt on each call from the current geometry type, and columns already in
        /// the matrix are left as they are.
        /// </summary>
        public void AddCalculatedVariables()
        {
            calcVarList = getCalculatedVariableList();

            foreach (var varId in calcVarList)
            {
                if (!matrix.ContainsVariable(varId))
                {
                    matrix.AddVariable(varId, ResultsColumn.DefaultValueType.kCalculated);
                }
            }
        }

        public void CalculateMatrix()
        {
            // PointCount is read on every pass, and a matrix with no points is left unchanged.
            for (var irow = 0; irow < matrix.PointCount; irow++)
            {
                CalculateRow(irow);
            }
        }

        /// <summary>
        /// Each branch adds sixteen ids and four more are shared, so twenty columns are calculated
        /// either way.
        /// </summary>
        private List<Guid> getCalculatedVariableList()
        {
            var lst = new List<Guid>();
            if (IsLinear)
            {
                lst.Add(ElectroForceVariableConstants.MeanExtensionalStress);
                lst.Add(ElectroForceVariableConstants.MeanExtensionalStrain);
                lst.Add(ElectroForceVariableConstants.DesiredMeanExtensionalStrain);
                lst.Add(ElectroForceVariableConstants.DesiredMeanExtensionalStress);
                lst.Add(ElectroForceVariableConstants.DesiredOscillationExtensionalStrain);
                lst.Add(ElectroForceVariableConstants.DesiredOscillationExtensionalStress);
                lst.Add(RheologyVariableConstants.LinearStrainConstant);
                lst.Add(RheologyVariableConstants.LinearStressConstant);
                lst.Add(VariableConstants.ExtensionalOscillatoryStrain);
                lst.Add(VariableConstants.ExtensionalOscillatoryStress);
                lst.Add(VariableConstants.EStar);
                lst.Add(VariableConstants.EPrime);
                lst.Add(VariableConstants.EDoublePrime);

                lst.Add(VariableConstants.DStar);
                lst.Add(VariableConstants.DPrime);
                lst.Add(VariableConstants.DDoublePrime);
            }
            else
            {
                lst.Add(ElectroForceVariableConstants.MeanStrain);
                lst.Add(ElectroForceVariableConstants.MeanStress);
                lst.Add(ElectroForceVariableConstants.DesiredMeanStrain);
                lst.Add(ElectroForceVariableConstants.DesiredMeanStress);
                lst.Add(ElectroForceVariableConstants.DesiredOscillationStrain);
                lst.Add(ElectroForceVariableConstants.DesiredOscillationStress);
                lst.Add(RheologyVariableConstants.StrainConstant);
                lst.Add(RheologyVariableConstants.StressConstant);
                lst.Add(VariableConstants.OscillatoryStrain);
                lst.Add(VariableConstants.OscillatoryStress);
                lst.Add(VariableConstants.GStar);
                lst.Add(VariableConstants.GPrime);
                lst.Add(VariableConstants.GDoublePrime);

                lst.Add(VariableConstants.JStar);
                lst.Add(VariableConstants.JPrime);
                lst.Add(VariableConstants.JDoublePrime);
            }

            lst.Add(VariableConstants.TanDelta);
            lst.Add(VariableConstants.AngularFrequency);
            lst.Add(ElectroForceVariableConstants.Hysteresis);
            lst.Add(ElectroForceVariableConstants.PretensionRatio);

            return lst;
        }

        /// <summary>
        /// The order of these steps matters. calculateGeometry sets kstrain and kstress, which
        /// every later step uses. calculateStressStrain sets strain and stress, which the modulus
        /// step uses.
        /// </summary>
        public void CalculateRow(int irow)
        {
            calculateGeometry(irow);
            calculateStressStrain(irow);
            CalculateCommonVariables(irow);

            if (IsLinear)
            {
                calculateVariablesLinear(irow);
            }
            else
            {
                calculateVariablesShear(irow);
            }
        }

        private void calculateGeometry(int irow)
        {
            // UpdateFactors receives each row's offset before the constants are read, so the
            // constants reflect that update. They are also written to the row's own columns.
            var lvdtOffset = matrix.GetDouble(ElectroForceVariableConstants.Offset, irow);
            geom.UpdateFactors(lvdtOffset);

            if (IsLinear)
            {
                kstrain = geom.LinearStrainConstant;
                matrix.SetValue(RheologyVariableConstants.LinearStrainConstant, irow, kstrain);

                kstress = geom.LinearStressConstant;
                matrix.SetValue(RheologyVariableConstants.LinearStressConstant, irow, kstress);
            }
            else
            {
                kstrain = geom.StrainConstant;
                matrix.SetValue(RheologyVariableConstants.StrainConstant, irow, kstrain);

                kstress = geom.StressConstant;
                matrix.SetValue(RheologyVariableConstants.StressConstant, irow, kstress);
            }
        }

        private void CalculateCommonVariables(int irow)
        {
            // Mean strain and stress scale the static displacement and the mean force by the row's
            // constants; with kstrain 2 and a displacement of 0.5, the mean strain is 1.
            var lvdtDisp = matrix.GetDouble(ElectroForceVariableConstants.StaticDisp, irow);
            matrix.SetValue(IsLinear
                ? ElectroForceVariableConstants.MeanExtensionalStrain
                : ElectroForceVariableConstants.MeanStrain, irow, lvdtDisp * kstrain);

            var force = matrix.GetDouble(ElectroForceVariableConstants.MeanForce, irow);
            matrix.SetValue(IsLinear
                ? ElectroForceVariableConstants.MeanExtensionalStress
                : ElectroForceVariableConstants.MeanStress, irow, force * kstress);

            var lvdtOscForce = matrix.GetDouble(RheologyVariableConstants.OscForce, irow);
            var lvdtOscDisp = matrix.GetDouble(RheologyVariableConstants.OscAxialDisp, irow);
            var phaseAngle = matrix.GetDouble(VariableConstants.Delta, irow);
            // Math.Sin expects radians, so the Delta column must hold the phase in radians. With a
            // force of 2, a displacement of 0.001 and a phase of π/2, the hysteresis is π × 0.002
            // ≈ 0.00628.
            matrix.SetValue(ElectroForceVariableConstants.Hysteresis, irow,
                Math.PI * lvdtOscForce * lvdtOscDisp * Math.Sin(phaseAngle));
            // A zero oscillatory force gives an infinite ratio, or NaN when the mean force is also
            // zero, because double division does not throw.
            matrix.SetValue(ElectroForceVariableConstants.PretensionRatio, irow, force / lvdtOscForce);

            var frequency = matrix.GetDouble(VariableConstants.Frequency, irow);
            // A frequency of 1 gives 2π ≈ 6.283.
            matrix.SetValue(VariableConstants.AngularFrequency, irow, frequency * Math.PI * 2);


            //Desired mean portion of the strain and stress variables
            var desiredForce = matrix.GetDouble(ElectroForceVariableConstants.DesiredMeanForce, irow);
            matrix.SetValue(IsLinear
                ? ElectroForceVariableConstants.DesiredMeanExtensionalStress
                : ElectroForceVariableConstants.DesiredMeanStress, irow, desiredForce * kstress);

            var desiredDeflection = matrix.GetDouble(ElectroForceVariableConstants.DesiredMeanDeflection, irow);
            matrix.SetValue(IsLinear
                ? ElectroForceVariableConstants.DesiredMeanExtensionalStrain
                : ElectroForceVariableConstants.DesiredMeanStrain, irow, desiredDeflection * kstrain);

            // The commanded mean and oscillation values pass through the same constants as the
            // measured ones.
            var desiredDisplacement = matrix.GetDouble(ElectroForceVariableConstants.DesiredOscillationDisplacement, irow);
            matrix.SetValue(IsLinear
                ? ElectroForceVariableConstants.DesiredOscillationExtensionalStrain
                : ElectroForceVariableConstants.DesiredOscillationStrain, irow, desiredDisplacement * kstrain);

            var desiredOscForce = matrix.GetDouble(ElectroForceVariableConstants.DesiredOscillationForce, irow);
            matrix.SetValue(IsLinear
                ? ElectroForceVariableConstants.DesiredOscillationExtensionalStress
                : ElectroForceVariableConstants.DesiredOscillationStress, irow, desiredOscForce * kstress);
        }

        private void calculateStressStrain(int irow)
        {
            var lvdtOscDisp = matrix.GetDouble(RheologyVariableConstants.OscAxialDisp, irow);
            var lvdtOscForce = matrix.GetDouble(RheologyVariableConstants.OscForce, irow);

            // These fields carry the oscillatory strain and stress to the modulus step, which runs
            // after CalculateCommonVariables for the same row.
            strain = kstrain * lvdtOscDisp;
            stress = kstress * lvdtOscForce;

            if (IsLinear)
            {
                matrix.SetValue(VariableConstants.ExtensionalOscillatoryStrain, irow, strain);
                matrix.SetValue(VariableConstants.ExtensionalOscillatoryStress, irow, stress);
            }

            else
            {
                matrix.SetValue(VariableConstants.OscillatoryStrain, irow, strain);
                matrix.SetValue(VariableConstants.OscillatoryStress, irow, stress);
            }
        }

        private void calculateVariablesLinear(int irow)
        {
            var delta = matrix.GetDouble(VariableConstants.Delta, irow);

            // A zero strain gives NaN instead of an infinite modulus, and the NaN spreads to the
            // storage and loss parts and to tan delta. With a stress of 1000, a strain of 0.01 and
            // delta π/6, E* is 100000, E' ≈ 86603, E'' = 50000 and tan delta ≈ 0.577.
            var estar = strain != 0 ? stress / strain : double.NaN;
            var eprime = !double.IsNaN(estar) ? estar * Math.Cos(delta) : double.NaN;
            var edoubleprime = !double.IsNaN(estar) ? estar * Math.Sin(delta) : double.NaN;
            // Tan delta comes from the ratio of the loss part to the storage part, not from delta
            // directly, and is NaN when E' is 0.
            var tandelta = !double.IsNaN(eprime) && !double.IsNaN(edoubleprime) && eprime != 0 ? edoubleprime / eprime : double.NaN;

            // The compliance is the reciprocal of E*: NaN stays NaN and a zero E* gives infinity.
            // In the example above D* is 0.00001, and its parts are split by the same cosine and
            // sine.
            var jStar = 1 / estar;
            var jPrime = jStar * Math.Cos(delta);
            var jDoublePrime = jStar * Math.Sin(delta);

            matrix.SetValue(VariableConstants.EStar, irow, estar);
            matrix.SetValue(VariableConstants.EPrime, irow, eprime);
            matrix.SetValue(VariableConstants.EDoublePrime, irow, edoubleprime);

            matrix.SetValue(VariableConstants.DStar, irow, jStar);
            matrix.SetValue(VariableConstants.DPrime, irow, jPrime);
            matrix.SetValue(VariableConstants.DDoublePrime, irow, jDoublePrime);

            matrix.SetValue(VariableConstants.TanDelta, irow, tandelta);
        }

        private void calculateVariablesShear(int irow)
        {
            var delta = matrix.GetDouble(VariableConstants.Delta, irow);

            // The shear step mirrors the linear one, using G for the modulus and J for the
            // compliance, with the same NaN results on zero strain and on a zero G'.
            var gstar = strain != 0 ? stress / strain : double.NaN;
            var gprime = !double.IsNaN(gstar) ? gstar * Math.Cos(delta) : double.NaN;
            var gdoubleprime = !double.IsNaN(gstar) ? gstar * Math.Sin(delta) : double.NaN;
            var tandelta = !double.IsNaN(gprime) && !double.IsNaN(gdoubleprime) && gprime != 0 ? gdoubleprime / gprime : double.NaN;

            var jStar = 1 / gstar;
            var jPrime = jStar * Math.Cos(delta);
            var jDoublePrime = jStar * Math.Sin(delta);

            matrix.SetValue(VariableConstants.GStar, irow, gstar);
            matrix.SetValue(VariableConstants.GPrime, irow, gprime);
            matrix.SetValue(VariableConstants.GDoublePrime, irow, gdoubleprime);

            matrix.SetValue(VariableConstants.JStar, irow, jStar);
            matrix.SetValue(VariableConstants.JPrime, irow, jPrime);
            matrix.SetValue(VariableConstants.JDoublePrime, irow, jDoublePrime);

            matrix.SetValue(VariableConstants.TanDelta, irow, tandelta);
        }
    }
}
