/*
 * Derives stress, strain, modulus, hysteresis and pretension-ratio values for a results matrix
 * from measured force and displacement and from constants supplied by an electro-force geometry.
 * During initialisation PopulateVariableMaps records, for each derived variable, the variables it
 * is computed from. It chooses the extensional (E', E'') set when the geometry calculates linearly
 * and the G', G'' set otherwise. CalcValue is then called per variable and point, and dispatches
 * to a private Calc method that reads inputs for that point from the Matrix and writes the result
 * with RegisterResult. It caches each method as a delegate on first use. The geometry is shared
 * state that each constant calculation refreshes with the point's Offset, and the remaining
 * overrides pick default standard, graph, spreadsheet and unsuitable variables for
 * constant-frequency oscillation tests.
 */
using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.RheologyGeneral.Geometries;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    /// <summary>
    /// Base class. At least to start out.
    /// </summary>
    public class ElectroForceMatrixCalculator : ResultsMatrixCalculator
    {
        /// <summary>
        /// Geometry that supplies the strain and stress constants and, through CalcType, decides
        /// which variable set is used; its factors are recomputed from each point's Offset, so its
        /// state changes as points are calculated.
        /// </summary>
        private readonly IElectroForceGeometry geom;


        /// <summary>
        /// Stores the geometry next to the matrix handed to the base; no calculation happens here,
        /// and the dependency maps are built later in DoInitializeCalculations.
        /// </summary>
        public ElectroForceMatrixCalculator(ResultsMatrix rm, IElectroForceGeometry g)
            : base(rm)
        {
            geom = g;
        }

        protected override void DoInitializeCalculations()
        {
            // Base initialisation runs first, then this class's dependency maps are built;
            // PopulateVariableMaps itself ends with the base version, so both levels of mappings
            // exist once this returns.
            base.DoInitializeCalculations();
            PopulateVariableMaps();
        }

        #region Forward Calculations:

        #region Variables Needed:




        /// <summary>
        /// Each PopulateVariablesRequiredBy call names the result variable first and then the
        /// variables it is computed from, matching what the corresponding Calc method reads from
        /// the Matrix. The branch depends on IsLinear at the moment this runs, so these mappings
        /// stay as chosen here until the maps are populated again. A new Calc method needs a
        /// matching dependency line in the right branch.
        /// </summary>
        protected override void PopulateVariableMaps()
        {
            /// Map vars to be calculated (the result) to list of vars required to do the calc:
            /// Mostly, these are calculations of effective moduli, but not all.
            if (IsLinear)
            {

                // The two linear constants depend only on the geometry object, not on other matrix
                // columns; their Calc methods read them from the geometry after updating it with
                // the point's Offset.
                PopulateVariablesRequiredBy(RheologyVariableConstants.LinearStrainConstant,
                    ResultsFileMonitorableObjects.Geometry);
                PopulateVariablesRequiredBy(RheologyVariableConstants.LinearStressConstant,
                    ResultsFileMonitorableObjects.Geometry);

                // Oscillatory and mean extensional values are each a raw displacement or force
                // multiplied by the linear strain or stress constant, so each lists that raw
                // measurement plus the constant that scales it.
                PopulateVariablesRequiredBy(VariableConstants.ExtensionalOscillatoryStrain,
                    RheologyVariableConstants.OscAxialDisp, RheologyVariableConstants.LinearStrainConstant);
                PopulateVariablesRequiredBy(VariableConstants.ExtensionalOscillatoryStress,
                    RheologyVariableConstants.OscForce, RheologyVariableConstants.LinearStressConstant);


                PopulateVariablesRequiredBy(ElectroForceVariableConstants.MeanExtensionalStrain,
                    ElectroForceVariableConstants.StaticDisp, RheologyVariableConstants.LinearStrainConstant);
                PopulateVariablesRequiredBy(ElectroForceVariableConstants.MeanExtensionalStress,
                    ElectroForceVariableConstants.MeanForce, RheologyVariableConstants.LinearStressConstant);

                // Desired set points are scaled with the same constants as the measured values, so
                // set points and results come out in the same stress and strain units.
                PopulateVariablesRequiredBy(ElectroForceVariableConstants.DesiredMeanExtensionalStress,
                    ElectroForceVariableConstants.DesiredMeanForce, RheologyVariableConstants.LinearStressConstant);
                PopulateVariablesRequiredBy(ElectroForceVariableConstants.DesiredMeanExtensionalStrain,
                    ElectroForceVariableConstants.DesiredMeanDeflection, RheologyVariableConstants.LinearStrainConstant);

                PopulateVariablesRequiredBy(ElectroForceVariableConstants.DesiredOscillationExtensionalStress,
                    ElectroForceVariableConstants.DesiredOscillationForce, RheologyVariableConstants.LinearStressConstant);
                PopulateVariablesRequiredBy(ElectroForceVariableConstants.DesiredOscillationExtensionalStrain,
                    ElectroForceVariableConstants.DesiredOscillationDisplacement, RheologyVariableConstants.LinearStrainConstant);


                // E' and E'' need the stress and strain amplitudes plus the phase angle; since the
                // amplitudes are themselves derived, this forms a chain from Geometry to constants
                // to amplitudes to moduli.
                PopulateVariablesRequiredBy(VariableConstants.EPrime,
                   VariableConstants.ExtensionalOscillatoryStress,
                   VariableConstants.ExtensionalOscillatoryStrain, VariableConstants.Delta);
                PopulateVariablesRequiredBy(VariableConstants.EDoublePrime,
                   VariableConstants.ExtensionalOscillatoryStress,
                   VariableConstants.ExtensionalOscillatoryStrain, VariableConstants.Delta);
            }
            else
            {
                // This branch still maps the linear constants, so they stay calculable here even
                // though the variables below are scaled by StrainConstant and StressConstant
                // instead.
                PopulateVariablesRequiredBy(RheologyVariableConstants.LinearStrainConstant,
                    ResultsFileMonitorableObjects.Geometry);
                PopulateVariablesRequiredBy(RheologyVariableConstants.LinearStressConstant,
                    ResultsFileMonitorableObjects.Geometry);

                PopulateVariablesRequiredBy(RheologyVariableConstants.StrainConstant,
                    ResultsFileMonitorableObjects.Geometry);
                PopulateVariablesRequiredBy(RheologyVariableConstants.StressConstant,
                    ResultsFileMonitorableObjects.Geometry);

                // Same product pattern as the linear branch, but scaled by the non-linear
                // constants and stored under the plain oscillatory ids.
                PopulateVariablesRequiredBy(VariableConstants.OscillatoryStrain,
                    RheologyVariableConstants.OscAxialDisp, RheologyVariableConstants.StrainConstant);
                PopulateVariablesRequiredBy(VariableConstants.OscillatoryStress,
                    RheologyVariableConstants.OscForce, RheologyVariableConstants.StressConstant);

                PopulateVariablesRequiredBy(ElectroForceVariableConstants.MeanStrain,
                    ElectroForceVariableConstants.StaticDisp, RheologyVariableConstants.StrainConstant);
                PopulateVariablesRequiredBy(ElectroForceVariableConstants.MeanStress,
                    ElectroForceVariableConstants.MeanForce, RheologyVariableConstants.StressConstant);

                PopulateVariablesRequiredBy(ElectroForceVariableConstants.DesiredMeanStress,
                    ElectroForceVariableConstants.DesiredMeanForce, RheologyVariableConstants.StressConstant);
                PopulateVariablesRequiredBy(ElectroForceVariableConstants.DesiredMeanStrain,
                    ElectroForceVariableConstants.DesiredMeanDeflection, RheologyVariableConstants.StrainConstant);

                PopulateVariablesRequiredBy(ElectroForceVariableConstants.DesiredOscillationStress,
                    ElectroForceVariableConstants.DesiredOscillationForce, RheologyVariableConstants.StressConstant);
                PopulateVariablesRequiredBy(ElectroForceVariableConstants.DesiredOscillationStrain,
                  ElectroForceVariableConstants.DesiredOscillationDisplacement, RheologyVariableConstants.StrainConstant);


                // G' and G'' mirror E' and E'' but read OscillatoryStress and OscillatoryStrain,
                // so this branch produces the moduli under the G ids.
                PopulateVariablesRequiredBy(VariableConstants.GPrime,
                                   VariableConstants.OscillatoryStress,
                                   VariableConstants.OscillatoryStrain, VariableConstants.Delta);
                PopulateVariablesRequiredBy(VariableConstants.GDoublePrime,
                   VariableConstants.OscillatoryStress,
                   VariableConstants.OscillatoryStrain, VariableConstants.Delta);
            }

            // These two are mapped in both cases because they use only raw force, displacement and
            // phase, with no geometry constant.
            PopulateVariablesRequiredBy(ElectroForceVariableConstants.PretensionRatio, 
                ElectroForceVariableConstants.MeanForce, RheologyVariableConstants.OscForce);
            PopulateVariablesRequiredBy(ElectroForceVariableConstants.Hysteresis,
                RheologyVariableConstants.OscForce, RheologyVariableConstants.OscAxialDisp, VariableConstants.Delta);
            // Called last so the base class adds its own mappings after the ones above.
            base.PopulateVariableMaps();
        }
        #endregion

        #region Forward calc don't really need dictionaries, might as well, it's easy:

        /// <summary>
        /// Resolves the variable id at variableIndex and computes it for one point. On the first
        /// request for an id known here, the matching method runs directly and is then stored in
        /// ForwardCalculations, so later points skip the chain of comparisons. Add is reached only
        /// when the key is absent, so each id is registered at most once.
        /// </summary>
        protected override void CalcValue(int variableIndex, int pointNumber)
        {
            Guid var = Matrix.GetVariable(variableIndex);
            if (ForwardCalculations.ContainsKey(var))
            {
                // The stored entry is cast back to ForwardCalculation and invoked with the same
                // index and point as a direct call would use.
                var mtd = (ForwardCalculation)ForwardCalculations[var];
                mtd(variableIndex, pointNumber);
            }
            else if (var == RheologyVariableConstants.LinearStrainConstant)
            {
                // The first point is computed straight away; the cache entry added next serves
                // every later point through the dictionary branch above.
                CalcLinearStrainConstant(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcLinearStrainConstant));
            }
            else if (var == RheologyVariableConstants.LinearStressConstant)
            {
                CalcLinearStressConstant(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcLinearStressConstant));
            }
            else if (var == RheologyVariableConstants.StrainConstant)
            {
                CalcStrainConstant(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcStrainConstant));
            }
            else if (var == RheologyVariableConstants.StressConstant)
            {
                CalcStressConstant(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcStressConstant));
            }
            else if (var == VariableConstants.ExtensionalOscillatoryStrain)
            {
                CalcExtensionalOscillatoryStrain(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcExtensionalOscillatoryStrain));
            }
            else if (var == VariableConstants.OscillatoryStrain)
            {
                CalcOscillatoryStrain(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcOscillatoryStrain));
            }
            else if (var == VariableConstants.ExtensionalOscillatoryStress)
            {
                CalcExtensionalOscillatoryStress(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcExtensionalOscillatoryStress));
            }
            else if (var == VariableConstants.OscillatoryStress)
            {
                CalcOscillatoryStress(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcOscillatoryStress));
            }
            else if (var == ElectroForceVariableConstants.MeanExtensionalStrain)
            {
                CalcMeanExtensionalStrain(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcMeanExtensionalStrain));
            }
            else if (var == ElectroForceVariableConstants.MeanStrain)
            {
                CalcMeanStrain(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcMeanStrain));
            }
            else if (var == ElectroForceVariableConstants.MeanExtensionalStress)
            {
                CalcMeanExtensionalStress(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcMeanExtensionalStress));
            }
            else if (var == ElectroForceVariableConstants.MeanStress)
            {
                CalcMeanStress(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcMeanStress));
            }
            else if (var == ElectroForceVariableConstants.Hysteresis)
            {
                CalcHysteresis(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcHysteresis));
            }
            else if (var == ElectroForceVariableConstants.PretensionRatio)
            {
                CalcPretensionRatio(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcPretensionRatio));
            }
            else if (var == ElectroForceVariableConstants.DesiredMeanExtensionalStress)
            {
                CalcDesiredMeanExtensionalStress(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcDesiredMeanExtensionalStress));
            }
            else if (var == ElectroForceVariableConstants.DesiredMeanStress)
            {
                CalcDesiredMeanStress(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcDesiredMeanStress));
            }
            else if (var == ElectroForceVariableConstants.DesiredMeanExtensionalStrain)
            {
                CalcDesiredMeanExtensionalStrain(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcDesiredMeanExtensionalStrain));
            }
            else if (var == ElectroForceVariableConstants.DesiredMeanStrain)
            {
                CalcDesiredMeanStrain(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcDesiredMeanStrain));
            }
            else if (var == ElectroForceVariableConstants.DesiredOscillationExtensionalStress)
            {
                CalcDesiredOscillationExtensionalStress(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcDesiredOscillationExtensionalStress));
            }
            else if (var == ElectroForceVariableConstants.DesiredOscillationStress)
            {
                CalcDesiredOscillationStress(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcDesiredOscillationStress));
            }
            else if (var == ElectroForceVariableConstants.DesiredOscillationExtensionalStrain)
            {
                CalcDesiredOscillationExtensionalStrain(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcDesiredOscillationExtensionalStrain));
            }
            else if (var == ElectroForceVariableConstants.DesiredOscillationStrain)
            {
                CalcDesiredOscillationStrain(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcDesiredOscillationStrain));
            }
            else if (var == VariableConstants.EPrime)
            {
                CalcEPrime(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcEPrime));
            }
            else if (var == VariableConstants.EDoublePrime)
            {
                CalcEDoublePrime(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcEDoublePrime));
            }
            else if (var == VariableConstants.GPrime)
            {
                CalcGPrime(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcGPrime));
            }
            else if (var == VariableConstants.GDoublePrime)
            {
                CalcGDoublePrime(variableIndex, pointNumber);
                ForwardCalculations.Add(var, new ForwardCalculation(CalcGDoublePrime));
            }
            else
            {
                // Ids with no case here are left to the base calculator, and no delegate is added
                // to ForwardCalculations for them by this method.
                base.CalcValue(variableIndex, pointNumber);
            }
        }

       /// <summary>
       /// Reads the point's Offset, pushes it into the geometry with UpdateFactors, then reads the
       /// recomputed constant. The update must come before the read, otherwise the value would
       /// reflect whichever point last updated the shared geometry.
       /// </summary>
       private void CalcLinearStrainConstant(int variableIndex, int pointNumber)
        {
            double g = Matrix.GetDouble(ElectroForceVariableConstants.Offset, pointNumber);
            geom.UpdateFactors(g);
            double lsc = geom.LinearStrainConstant;
            RegisterResult(variableIndex, pointNumber, lsc); 
        }
       /// <summary>
       /// Same sequence as the linear strain constant but reads the linear stress constant; each
       /// constant method updates the geometry itself, so none relies on another having run for the
       /// same point.
       /// </summary>
       private void CalcLinearStressConstant(int variableIndex, int pointNumber)
        {
            double g = Matrix.GetDouble(ElectroForceVariableConstants.Offset, pointNumber);
            geom.UpdateFactors(g);
            double lsc = geom.LinearStressConstant;            
            RegisterResult(variableIndex, pointNumber, lsc);            
        }
       /// <summary>
       /// Non-linear counterpart: the same Offset update, followed by reading StrainConstant.
       /// </summary>
       private void CalcStrainConstant(int variableIndex, int pointNumber)
        {
            double g = Matrix.GetDouble(ElectroForceVariableConstants.Offset, pointNumber);
            geom.UpdateFactors(g);
            double sc= geom.StrainConstant;   
            RegisterResult(variableIndex, pointNumber, sc);
        }
       /// <summary>
       /// Non-linear stress constant, again refreshed from this point's Offset before it is read.
       /// </summary>
       private void CalcStressConstant(int variableIndex, int pointNumber)
        {
            double g = Matrix.GetDouble(ElectroForceVariableConstants.Offset, pointNumber);
            geom.UpdateFactors(g);
            double scc = geom.StressConstant;            
            RegisterResult(variableIndex, pointNumber, scc);
        }
        /// <summary>
        /// LinearStrainConstant times OscAxialDisp at the same point; for example a constant of 2.0
        /// and a displacement of 0.05 give 0.1. The constant for this point is read from the
        /// Matrix, which is why the dependency map lists it.
        /// </summary>
        private void CalcExtensionalOscillatoryStrain(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.LinearStrainConstant, pointNumber);
            double d = Matrix.GetDouble(RheologyVariableConstants.OscAxialDisp, pointNumber);

            double ToReg = lsc * d;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Non-linear form, StrainConstant times OscAxialDisp; the local lsc holds StrainConstant
        /// here.
        /// </summary>
        private void CalcOscillatoryStrain(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.StrainConstant, pointNumber);
            double d = Matrix.GetDouble(RheologyVariableConstants.OscAxialDisp, pointNumber);

            double ToReg = lsc * d;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Stress amplitude is LinearStressConstant times OscForce, for example 500 × 2.0 gives
        /// 1000.
        /// </summary>
        private void CalcExtensionalOscillatoryStress(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.LinearStressConstant, pointNumber);
            double f = Matrix.GetDouble(RheologyVariableConstants.OscForce, pointNumber);

            double ToReg = lsc * f;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Same product using StressConstant, stored under the plain oscillatory stress id.
        /// </summary>
        private void CalcOscillatoryStress(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.StressConstant, pointNumber);
            double f = Matrix.GetDouble(RheologyVariableConstants.OscForce, pointNumber);

            double ToReg = lsc * f;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Mean strain scales the static displacement rather than the oscillation amplitude, using
        /// the same linear strain constant.
        /// </summary>
        private void CalcMeanExtensionalStrain(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.LinearStrainConstant, pointNumber);
            double d = Matrix.GetDouble(ElectroForceVariableConstants.StaticDisp, pointNumber);

            double ToReg = lsc * d;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Non-linear mean strain: StrainConstant times StaticDisp.
        /// </summary>
        private void CalcMeanStrain(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.StrainConstant, pointNumber);
            double d = Matrix.GetDouble(ElectroForceVariableConstants.StaticDisp, pointNumber);

            double ToReg = lsc * d;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Mean stress scales MeanForce by the linear stress constant.
        /// </summary>
        private void CalcMeanExtensionalStress(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.LinearStressConstant, pointNumber);
            double f = Matrix.GetDouble(ElectroForceVariableConstants.MeanForce, pointNumber);

            double ToReg = lsc * f;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Non-linear mean stress: StressConstant times MeanForce.
        /// </summary>
        private void CalcMeanStress(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.StressConstant, pointNumber);
            double f = Matrix.GetDouble(ElectroForceVariableConstants.MeanForce, pointNumber);

            double ToReg = lsc * f;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// π·F·d·sin δ is the area of the force–displacement ellipse traced by sinusoids with
        /// amplitudes F and d at phase δ, the energy lost per cycle. Math.Sin takes radians, so
        /// Delta is used as radians. Example: F = 10, d = 0.01 and δ = π/6 give π × 10 × 0.01 × 0.5
        /// ≈ 0.157; δ = 0 gives 0.
        /// </summary>
        private void CalcHysteresis(int variableIndex, int pointNumber)
        {
          
            double f = Matrix.GetDouble(RheologyVariableConstants.OscForce, pointNumber);
            double d = Matrix.GetDouble(RheologyVariableConstants.OscAxialDisp, pointNumber);
            double del = Matrix.GetDouble(VariableConstants.Delta, pointNumber);

            double ToReg = Math.PI * f * d * Math.Sin(del);
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Mean force divided by oscillatory force amplitude, for example 20 over 5 gives 4. With
        /// an OscForce of zero the double division gives infinity, or NaN when the mean force is
        /// also zero, rather than throwing.
        /// </summary>
        private void CalcPretensionRatio(int variableIndex, int pointNumber)
        {
            double f = Matrix.GetDouble(RheologyVariableConstants.OscForce, pointNumber);
            double fm = Matrix.GetDouble(ElectroForceVariableConstants.MeanForce, pointNumber);

            double ToReg = fm / f;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Desired mean force converted with the linear stress constant, the same scaling the
        /// measured mean stress uses.
        /// </summary>
        private void CalcDesiredMeanExtensionalStress(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.LinearStressConstant, pointNumber);
            double f = Matrix.GetDouble(ElectroForceVariableConstants.DesiredMeanForce, pointNumber);

            double ToReg = lsc * f;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Non-linear desired mean stress: StressConstant times DesiredMeanForce.
        /// </summary>
        private void CalcDesiredMeanStress(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.StressConstant, pointNumber);
            double f = Matrix.GetDouble(ElectroForceVariableConstants.DesiredMeanForce, pointNumber);

            double ToReg = lsc * f;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Desired mean deflection converted to strain with the linear strain constant.
        /// </summary>
        private void CalcDesiredMeanExtensionalStrain(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.LinearStrainConstant, pointNumber);
            double d = Matrix.GetDouble(ElectroForceVariableConstants.DesiredMeanDeflection, pointNumber);

            double ToReg = lsc * d;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Non-linear desired mean strain: StrainConstant times DesiredMeanDeflection.
        /// </summary>
        private void CalcDesiredMeanStrain(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.StrainConstant, pointNumber);
            double d = Matrix.GetDouble(ElectroForceVariableConstants.DesiredMeanDeflection, pointNumber);

            double ToReg = lsc * d;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Desired oscillation force converted with the linear stress constant.
        /// </summary>
        private void CalcDesiredOscillationExtensionalStress(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.LinearStressConstant, pointNumber);
            double f = Matrix.GetDouble(ElectroForceVariableConstants.DesiredOscillationForce, pointNumber);

            double ToReg = lsc * f;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Non-linear desired oscillation stress: StressConstant times DesiredOscillationForce.
        /// </summary>
        private void CalcDesiredOscillationStress(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.StressConstant, pointNumber);
            double f = Matrix.GetDouble(ElectroForceVariableConstants.DesiredOscillationForce, pointNumber);

            double ToReg = lsc * f;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Desired oscillation displacement converted with the linear strain constant.
        /// </summary>
        private void CalcDesiredOscillationExtensionalStrain(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.LinearStrainConstant, pointNumber);
            double d = Matrix.GetDouble(ElectroForceVariableConstants.DesiredOscillationDisplacement, pointNumber);

            double ToReg = lsc * d;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Non-linear desired oscillation strain: StrainConstant times
        /// DesiredOscillationDisplacement.
        /// </summary>
        private void CalcDesiredOscillationStrain(int variableIndex, int pointNumber)
        {
            double lsc = Matrix.GetDouble(RheologyVariableConstants.StrainConstant, pointNumber);
            double d = Matrix.GetDouble(ElectroForceVariableConstants.DesiredOscillationDisplacement, pointNumber);

            double ToReg = lsc * d;
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Storage modulus is stress amplitude over strain amplitude, times cos δ. Example: 1000
        /// over 0.01 gives 100000, and δ = π/3 halves it to 50000. A zero strain gives infinity or
        /// NaN instead of an exception.
        /// </summary>
        private void CalcEPrime(int variableIndex, int pointNumber)
        {
            double d = Matrix.GetDouble(VariableConstants.Delta, pointNumber);
            double sa = Matrix.GetDouble(VariableConstants.ExtensionalOscillatoryStrain, pointNumber);
            double st = Matrix.GetDouble(VariableConstants.ExtensionalOscillatoryStress, pointNumber);

            double ToReg = st / sa * Math.Cos(d);
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Loss modulus uses sin δ in place of cos δ; with the same numbers and δ = π/3 it gives
        /// about 86603, and E'' divided by E' equals tan δ.
        /// </summary>
        private void CalcEDoublePrime(int variableIndex, int pointNumber)
        {
            double d = Matrix.GetDouble(VariableConstants.Delta, pointNumber);
            double sa = Matrix.GetDouble(VariableConstants.ExtensionalOscillatoryStrain, pointNumber);
            double st = Matrix.GetDouble(VariableConstants.ExtensionalOscillatoryStress, pointNumber);

            double ToReg = st / sa * Math.Sin(d);
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Same formula as E' but from OscillatoryStress and OscillatoryStrain.
        /// </summary>
        private void CalcGPrime(int variableIndex, int pointNumber)
        {
            double d = Matrix.GetDouble(VariableConstants.Delta, pointNumber);
            double sa = Matrix.GetDouble(VariableConstants.OscillatoryStrain, pointNumber);
            double st = Matrix.GetDouble(VariableConstants.OscillatoryStress, pointNumber);

            double ToReg = st / sa * Math.Cos(d);
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        /// <summary>
        /// Same formula as E'' but from OscillatoryStress and OscillatoryStrain.
        /// </summary>
        private void CalcGDoublePrime(int variableIndex, int pointNumber)
        {
            double d = Matrix.GetDouble(VariableConstants.Delta, pointNumber);
            double sa = Matrix.GetDouble(VariableConstants.OscillatoryStrain, pointNumber);
            double st = Matrix.GetDouble(VariableConstants.OscillatoryStress, pointNumber);

            double ToReg = st / sa * Math.Sin(d);
            RegisterResult(variableIndex, pointNumber, ToReg);
        }
        #endregion


        #region Other stuff in Umbrella:


        /// <summary>
        /// ProcedureType is set to constant-frequency oscillation before the base call, so it is
        /// already in place while the base method runs. Angular frequency is then removed and the
        /// instrument's force, displacement and set-point variables are added. The extensional and
        /// the plain variants are both added, whatever IsLinear is.
        /// </summary>
        protected override void InitializeStandardVariables()
        {
            ProcedureType = ProcedureType.ConstFreqOscTest;
            base.InitializeStandardVariables();

            StandardVariables.Remove(VariableConstants.AngularFrequency);
            StandardVariables.Add(ElectroForceVariableConstants.StaticDisp);
            StandardVariables.Add(RheologyVariableConstants.OscAxialDisp);
            StandardVariables.Add(ElectroForceVariableConstants.MeanForce);
            StandardVariables.Add(RheologyVariableConstants.OscForce);
            StandardVariables.Add(ElectroForceVariableConstants.DispMean);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredTemp);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredMeanExtensionalStrain);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredMeanStrain);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredMeanForce);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredMeanExtensionalStress);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredMeanStress);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredOscillationDisplacement);
            StandardVariables.Add(ElectroForceVariableConstants.MeanExtensionalStress);
            StandardVariables.Add(ElectroForceVariableConstants.MeanStress);
            StandardVariables.Add(ElectroForceVariableConstants.MeanExtensionalStrain);
            StandardVariables.Add(ElectroForceVariableConstants.MeanStrain);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredMeanDeflection);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredOscillationExtensionalStrain);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredOscillationStrain);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredOscillationForce);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredOscillationExtensionalStress);
            StandardVariables.Add(ElectroForceVariableConstants.DesiredOscillationStress);
            StandardVariables.Add(ElectroForceVariableConstants.Hysteresis);

            // CommandedForceTrackPct, like DesiredTemp and DispMean, is not among the ids
            // CalcValue handles in this class.
            StandardVariables.Add(ElectroForceVariableConstants.CommandedForceTrackPct);

        }

        /// <summary>
        /// CheckProcedureAndRampTypeInitialized runs before ProcedureType and RampType are read.
        /// Only constant-frequency oscillation tests get defaults; any other procedure returns an
        /// empty collection.
        /// </summary>
        protected override GraphAxisDefaultsCollection GetDefaultGraphVariables()
        {
            CheckProcedureAndRampTypeInitialized();

            GraphAxisDefaultsCollection gvars = new GraphAxisDefaultsCollection();

            if (ProcedureType == ProcedureType.ConstFreqOscTest)
            {
                // The x-axis follows the ramp type: Frequency on a logarithmic scale for RampTo,
                // Temperature for RampWith, ExtensionalOscillatoryStrain for ramp type 4, and
                // experiment time otherwise.
                if (RampType == (int)EnvironmentalRampType.GeneralChamberRampTo)
                {
                    gvars.AddVariable(dGraph.XScale, VariableConstants.Frequency);
                    gvars.SetScaleType(dGraph.XScale, AxisScaleTypes.Logarithmic);
                }
                else if (RampType == (int)EnvironmentalRampType.GeneralChamberRampWith)
                {
                    gvars.AddVariable(dGraph.XScale, VariableConstants.Temperature);
                }
                else if (RampType == 4)
                {
                    gvars.AddVariable(dGraph.XScale, VariableConstants.ExtensionalOscillatoryStrain);
                }
                else
                {
                    gvars.AddVariable(dGraph.XScale, VariableConstants.ExperimentTimeSeconds);
                }


                // Both moduli go on the first Y axis with a logarithmic scale: the E pair for a
                // linear geometry, the G pair otherwise. Tan delta goes on the second Y axis.
                gvars.AddVariable(dGraph.Y1Line1, IsLinear? VariableConstants.EPrime:VariableConstants.GPrime);
                gvars.SetScaleType(dGraph.Y1Line1, AxisScaleTypes.Logarithmic);
                gvars.AddVariable(dGraph.Y1Line1, IsLinear ? VariableConstants.EDoublePrime: VariableConstants.GDoublePrime);
                gvars.SetScaleType(dGraph.Y1Line1, AxisScaleTypes.Logarithmic);

                gvars.AddVariable(dGraph.Y2Line1, VariableConstants.TanDelta);
            }

            return gvars;
        }

        /// <summary>
        /// Constant-frequency tests get time, temperature, frequency, the modulus pair that matches
        /// IsLinear, and tan delta; any other procedure gets only time and temperature.
        /// </summary>
        protected override List<Guid> GetDefaultSpreadsheetVariables()
        {
            CheckProcedureAndRampTypeInitialized();
            List<Guid> guids = new List<Guid>();

            if (ProcedureType == ProcedureType.ConstFreqOscTest)
            {
                guids.Add(VariableConstants.ExperimentTimeSeconds);
                guids.Add(VariableConstants.Temperature);
                guids.Add(VariableConstants.Frequency);
                guids.Add(IsLinear ? VariableConstants.EPrime : VariableConstants.GPrime);
                guids.Add(IsLinear ? VariableConstants.EDoublePrime : VariableConstants.GDoublePrime);
                guids.Add(VariableConstants.TanDelta);
            }
            else
            {
                guids.Add(VariableConstants.ExperimentTimeSeconds);
                guids.Add(VariableConstants.Temperature);
                
            }

            return guids;
        }
        /// <summary>
        /// A new one-entry list holding the file-name legend id is built on each read.
        /// </summary>
        public override List<Guid> AvailableGraphLegendIds
        {
            get
            {
                return new List<Guid>
					{
						ScalarIds.GraphLegendFileName
					};
            }
        }
        /// <summary>
        /// Starts from the base class list and adds seven more ids that this calculator reports as
        /// unsuitable.
        /// </summary>
        protected override List<Guid> UnsuitableCalculatedVariables
        {
            get
            {
                List<Guid> vars = base.UnsuitableCalculatedVariables;
                vars.Add(VariableConstants.OneOverK);
                vars.Add(VariableConstants.EtaPrime);
                vars.Add(VariableConstants.EtaDoublePrime);
                vars.Add(VariableConstants.EtaStar);
                vars.Add(VariableConstants.GStarSinDelta);
                vars.Add(VariableConstants.GStarOverSinDelta);
                vars.Add(VariableConstants.OscillatoryStrainRate);
                return vars;
            }
        }

        /// <summary>
        /// Geometry changes reach the base handler only when geom is not inside UpdateFactors;
        /// changes signalled while the constant methods above refresh the factors are not passed
        /// on.
        /// </summary>
        protected override void OnGeometryChanged(object sender, SingleEventArgs e)
        {
            if (!geom.UpdatingFactors) 
            {
                base.OnGeometryChanged(sender, e);
            }
        }

        #endregion

        /// <summary>
        /// Read from the geometry on every access, so graph and spreadsheet defaults follow the
        /// current CalcType, while the dependency maps keep the branch taken when they were built.
        /// </summary>
        private bool IsLinear
        {
            get { return geom.CalcType == GeometryCalcType.Linear; }
        }

        #endregion
    }
}
