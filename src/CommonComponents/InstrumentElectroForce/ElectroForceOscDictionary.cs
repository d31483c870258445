/*
 * Maps the column names of ElectroForce oscillation data to variable ids and holds a unit scale
 * factor for each id. One shared instance is built once by a static initializer, and its private
 * constructor fills both dictionaries through add; afterwards they are only read. GetId looks a
 * name up without regard to case and yields Guid.Empty for an unknown name. GetScaleFactor yields
 * the registered factor, or 1.
 */
using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    internal class ElectroForceOscDictionary
    {
        public static ElectroForceOscDictionary Instance => LocalInstance;
        private static readonly ElectroForceOscDictionary LocalInstance = new ElectroForceOscDictionary();
        private readonly Dictionary<string, Guid> varDict;
        private readonly Dictionary<Guid, double> scalingDict;

        /// <summary>
        /// Multiplies by 0.001, so a displacement of 2.5 becomes 0.0025; toRadians turns 180 into
        /// π.
        /// </summary>
        private const double toMeters = .001;
        private const double toRadians = (Math.PI / 180);
        private ElectroForceOscDictionary()
        {
            varDict = new Dictionary<string, Guid>();
            scalingDict = new Dictionary<Guid, double>();
            // Each lower-cased name and each id may be registered only once. Dictionary.Add throws
            // on a repeated key, and the shared instance could then not be built.
            add("time", VariableConstants.ExperimentTimeSeconds);
            add("frequency", VariableConstants.Frequency);
            add("DesiredTemp", ElectroForceVariableConstants.DesiredTemp);
            add("OscAxialDispCmd", ElectroForceVariableConstants.DesiredOscillationDisplacement, toMeters);
            add("DesiredMeanDisp", ElectroForceVariableConstants.DesiredMeanDeflection, toMeters);
            add("OscAxialForceCmd", ElectroForceVariableConstants.DesiredOscillationForce);
            add("DesiredNormalForce", ElectroForceVariableConstants.DesiredMeanForce);
            add("OscAxialDisp", RheologyVariableConstants.OscAxialDisp, toMeters);
            add("DispMean", ElectroForceVariableConstants.DispMean, toMeters);
            add("Offset", ElectroForceVariableConstants.Offset, toMeters);
            add("StaticDisp", ElectroForceVariableConstants.StaticDisp, toMeters);
            add("OscForce", RheologyVariableConstants.OscForce);
            add("NormalForce", ElectroForceVariableConstants.MeanForce);
            add("Temperature", VariableConstants.Temperature);
            add("PhaseAngle", VariableConstants.Delta, toRadians);
            add("DisplacementTHDN", ElectroForceVariableConstants.DisplacementTHDN);
            add("LoadTHDN", ElectroForceVariableConstants.LoadTHDN);
            add("DwellatMean", ElectroForceVariableConstants.DwellAtMean);
            add("PreCycles", ElectroForceVariableConstants.PreCycles);
            add("DwellatTemp", ElectroForceVariableConstants.DwellAtTemp);
            add("LoadHoldValue", ElectroForceVariableConstants.LoadHoldValue);
            add("DispHoldValue", ElectroForceVariableConstants.DispHoldValue);
            add("HoldValueDwell", ElectroForceVariableConstants.HoldValueDwell);
            add("Series", RheologyVariableConstants.ZoneIndex);

            add("ControlTemp", ElectroForceVariableConstants.ControlTemp);
            add("DesiredFrcTrkPct", ElectroForceVariableConstants.CommandedForceTrackPct);

            add("AuxTemp", ElectroForceVariableConstants.AuxTemp);
        }

        /// <summary>
        /// Names are stored lower-cased so GetId matches "dwellattemp" and "DwellAtTemp" alike. An
        /// entry given no scaleFactor gets 1.
        /// </summary>
        private void add(string name, Guid id, double scaleFactor = 1)
        {
            varDict.Add(name.ToLower(), id);
            scalingDict.Add(id, scaleFactor);
        }

        public Guid GetId(string varStr)
        {
            // A null varStr throws here, but a name not in the table maps to Guid.Empty rather
            // than throwing.
            varStr = varStr.ToLower();
            if (!varDict.ContainsKey(varStr))
            {
                return Guid.Empty;
            }

            return varDict[varStr];
        }

        public double GetScaleFactor(Guid id)
        {
            // Ids that were never registered, Guid.Empty among them, get a factor of 1.
            return !scalingDict.ContainsKey(id) ? 1 : scalingDict[id];
        }
    }
}
