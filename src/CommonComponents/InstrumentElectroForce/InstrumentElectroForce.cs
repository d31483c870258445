/*
 * Presents an ElectroForce DMA as an offline instrument. It is never online, running or busy,
 * cannot run tests, and answers most interface members with fixed values or empty handlers. Its
 * real work is data import: it lists the variable ids an import may carry, builds a results file
 * for import, and picks a procedure and ramp type for each imported step from the variables that
 * step holds. Menu commands go to a shared command handler singleton, and each construction asks
 * the shared variable loader singleton to make sure it has loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    public class InstrumentElectroForce : IInstrument, IInstrumentProcedure, ICmdConsumer, IInstrumentDataImportSupport, IInstrumentClamps
    {
        /// <summary>
        /// Holds the UI request state. GetUIRequest reads it, and nothing else in the class changes
        /// it.
        /// </summary>
        private readonly UIRequest uiRequestHandler = new UIRequest();

        /// <summary>
        /// Each new instance calls the loader. Because the loader is a shared singleton, any one
        /// instance is enough to start the load.
        /// </summary>
        public InstrumentElectroForce()
        {
            // ensure that our Variable handler is loaded
            ElectroForceVariablesLoader.Instance.EnsureLoaded();
        }

        #region IInstrument Members

        /// <summary>
        /// No results are ever exposed or announced. Results is null, and NewResults drops every
        /// handler, so callers must cope with a null results file and no events.
        /// </summary>
        public ResultsFile Results => null;

        public event EventHandler<NewResultsEventArgs> NewResults
        { add { } remove { } }

        public object GetUIRequest() => uiRequestHandler.GetUIRequest();

        public bool CanCreateExperiments => false;

        /// <summary>
        /// Builds a results file with the clamp geometry and an empty procedure. The default sample
        /// is added only after the initializer has set both of these.
        /// </summary>
        public ResultsFile CreateExperiment()
        {
            var newExperiment = new ResultsFile
            {
                Geometry = new ElectroForceClampGeometry(),
                Procedure = new Procedure()
            };
            newExperiment.CreateDefaultSample();

            return newExperiment;
        }

        public InstrumentType InstrumentType => InstrumentType.ElectroForce;

        [Localizable(false)]
        public string InstrumentTypeName => "ElectroForce DMA";

        public string Name => "ElectroForce";

        public string SerialNumber => "ElectroForceOffline";

        /// <summary>
        /// The loopback address and the fixed serial number identify an offline instance, not a
        /// real connection.
        /// </summary>
        public string ConnectionPoint => "127.0.0.1";

        public void CloseConnection()
        { }

        public IAppViewFactory AppViewFactory { get; set; }

        // test control methods (start, abort) 
        public bool CanRun => false;

        /// <summary>
        /// Run control is inert: CanRun is false and both RunTest and StopTest report failure
        /// without doing anything.
        /// </summary>
        public bool RunTest(IAppDoc runDoc) => false;

        public bool StopTest(bool stopOnError = false) => false;

        public bool IsRunning => false;

        public bool IsOnline => false;

        public bool IsMaster => true;

        public UserLevels UserLevel { get; set; }

        #region Fluid/Experimental Handing

        /// <summary>
        /// The run state is fixed at LoadingSample. Because RunStateChanged ignores subscriptions
        /// and the IsBusy setter discards its value, the state never visibly changes.
        /// </summary>
        public RunState RunState => RunState.LoadingSample;

        public bool IsBusy { get { return false; } set { } }

        public event EventHandler<RunStateEventArgs> RunStateChanged
        { add { } remove { } }

        #endregion

        public bool SingleInstanceOnly => false;

        #endregion		// IInstrument Members

        #region IInstrumentProcedure Members

        public void ProcedureGeometryChanged(Procedure procedure)
        {}

        public IProcedureFactory ProcedureFactory => null;

        public void ProcedureCreated(Procedure procedure)
        {}

        #endregion

        #region IInstrumentClamps Members

        public bool UsesClamps => true;

        #endregion

        #region ICmdConsumer Members

        /// <summary>
        /// Both command methods pass the menu item to the same handler singleton and return its
        /// result unchanged.
        /// </summary>
        public bool TweakMenuItem(MenuItemWrapper mi) => ElectroForceCmdHandler.Instance.TweakMenuItem(mi);

        public bool HandleCmd(MenuItemWrapper mi) => ElectroForceCmdHandler.Instance.HandleCmd(mi);

        #endregion

        #region Import Data Support and Methods

        /// <summary>
        /// A new list is built on every get, so a caller can change the returned list without
        /// affecting later reads. It mixes general, rheology and ElectroForce-specific variable
        /// ids.
        /// </summary>
        public List<Guid> AllowedVariablesForImport => new List<Guid>()
        {
            VariableConstants.ExperimentTimeSeconds,
            VariableConstants.Frequency,
            VariableConstants.AngularFrequency,
            ElectroForceVariableConstants.DesiredMeanDeflection,
            ElectroForceVariableConstants.DesiredOscillationForce,
            ElectroForceVariableConstants.DesiredMeanForce,
            ElectroForceVariableConstants.DesiredTemp,
            ElectroForceVariableConstants.DesiredOscillationDisplacement,
            RheologyVariableConstants.OscAxialDisp,
            ElectroForceVariableConstants.DispMean,
            ElectroForceVariableConstants.Offset,
            ElectroForceVariableConstants.StaticDisp,
            RheologyVariableConstants.OscForce,
            ElectroForceVariableConstants.MeanForce,
            ElectroForceVariableConstants.DisplacementTHDN,
            ElectroForceVariableConstants.LoadTHDN,
            ElectroForceVariableConstants.DwellAtMean,
            ElectroForceVariableConstants.PreCycles,
            ElectroForceVariableConstants.DwellAtTemp,
            ElectroForceVariableConstants.LoadHoldValue,
            ElectroForceVariableConstants.DispHoldValue,
            ElectroForceVariableConstants.HoldValueDwell,
            RheologyVariableConstants.ZoneIndex,
            ElectroForceVariableConstants.ControlTemp,
            VariableConstants.Temperature,
            VariableConstants.EPrime, VariableConstants.EDoublePrime, VariableConstants.EStar,
            VariableConstants.GPrime, VariableConstants.GDoublePrime, VariableConstants.GStar, 
            VariableConstants.Delta, VariableConstants.TanDelta,
            VariableConstants.DPrime, VariableConstants.DDoublePrime, VariableConstants.DStar,
            VariableConstants.JPrime, VariableConstants.JDoublePrime, VariableConstants.JStar,
            VariableConstants.ExtensionalOscillatoryStress, VariableConstants.OscillatoryStress,
            VariableConstants.ExtensionalOscillatoryStrain, VariableConstants.OscillatoryStrain, 
            ElectroForceVariableConstants.MeanExtensionalStrain,
            ElectroForceVariableConstants.MeanStrain,
            ElectroForceVariableConstants.MeanExtensionalStress,
            ElectroForceVariableConstants.MeanStress,
            ElectroForceVariableConstants.Hysteresis,
            ElectroForceVariableConstants.PretensionRatio,
            ElectroForceVariableConstants.DesiredMeanExtensionalStrain,
            ElectroForceVariableConstants.DesiredMeanStrain,
            ElectroForceVariableConstants.DesiredMeanExtensionalStress,
            ElectroForceVariableConstants.DesiredMeanStress,
            ElectroForceVariableConstants.DesiredOscillationExtensionalStrain,
            ElectroForceVariableConstants.DesiredOscillationStrain,
            ElectroForceVariableConstants.DesiredOscillationExtensionalStress,
            ElectroForceVariableConstants.DesiredOscillationStress,
            RheologyVariableConstants.LinearStrainConstant,
            RheologyVariableConstants.LinearStressConstant
        };

        /// <summary>
        /// Tags the import file with the ElectroForce range, this instrument's type and its object
        /// type id. The id is narrowed to short to fit the constructor.
        /// </summary>
        public ResultsFile CreateResultsFileForImport() =>
            new ResultsFileDataImport(InstrumentRange.ElectroForce, InstrumentType,
                (short)ObjectTypeIds.ResultsFileELFImport);

        /// <summary>
        /// Sets the procedure and ramp type of one imported step in place. The moduli check runs
        /// first, so a step holding both moduli and creep variables is treated as an oscillation
        /// test. For example, a step with {EPrime, Temperature} becomes an oscillation test with
        /// LogStrainAmplitude, because Frequency is absent. A step with {Compliance} becomes a
        /// two-step creep with Standard. A step that matches neither check keeps the
        /// oscillation/LogFrequency defaults.
        /// </summary>
        public void SetProcedureAndRampTypeForImport(ResultsZone step, List<Guid> variables)
        {
            // first set default procedure and ramp type
            var procType = ProcedureType.ETensionOscillationTest;
            // The ramp type is held as an int so that ramp enums from different procedure types
            // can share one variable.
            var rampType = (int)ETensionRampType.LogFrequency;

            // If the variable list includes moduli we can assume
            //  this is an oscillation test.
            if (variables.Contains(VariableConstants.GPrime) ||
                variables.Contains(VariableConstants.EPrime) ||
                variables.Contains(VariableConstants.GDoublePrime) ||
                variables.Contains(VariableConstants.EDoublePrime) ||
                variables.Contains(VariableConstants.TanDelta))
            {
                procType = ProcedureType.ETensionOscillationTest;
                // If the step has frequency data, it reads as a frequency sweep; without it, it is
                // treated as a strain-amplitude sweep.
                rampType = variables.Contains(VariableConstants.Frequency)
                    ? (int)ETensionRampType.LogFrequency
                    : (int)ETensionRampType.LogStrainAmplitude;
            }
            else if (variables.Contains(VariableConstants.Compliance) ||
                     variables.Contains(VariableConstants.RecoverableCompliance) ||
                     variables.Contains(VariableConstants.Modulus) ||
                     variables.Contains(VariableConstants.ExtensionalCompliance) ||
                     variables.Contains(VariableConstants.RecoverableExtensionalCompliance) ||
                     variables.Contains(VariableConstants.ExtensionalModulus))
            {
                procType = ProcedureType.ETensionTwoStepCreepTest;
                // Any modulus variable, shear or extensional, selects HoldStress. Compliance
                // variables on their own, such as {RecoverableCompliance}, select Standard.
                rampType = variables.Contains(VariableConstants.Modulus) ||
                           variables.Contains(VariableConstants.ExtensionalModulus)
                    ? (int)TwoStepCreepRampType.HoldStress
                    : (int)TwoStepCreepRampType.Standard;
            }

            // The choice is only written to the step here; the method returns nothing.
            step.ProcedureType = procType;
            step.RampType = rampType;
        }

        #endregion

        public void BeforeSaveDocument(IAppDoc document)
        { }

        public void AfterSaveDocument(IAppDoc document)
        { }
    }

    /// <summary>
    /// Stores a property name and value pair and starts with Found set to false. Callers can set
    /// Found directly.
    /// </summary>
    internal class PropertyParser
    {
        private string _propName;
        private string _propValue;

        public PropertyParser(string propName, string propValue)
        {
            _propName = propName;
            _propValue = propValue;
            Found = false;
        }

        public bool Found { get; set; }
    }
}
