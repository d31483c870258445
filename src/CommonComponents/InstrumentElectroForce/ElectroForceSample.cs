/*
 * Defines the sample record for ElectroForce data, built either empty or from a metadata helper.
 * The metadata constructor copies a fixed set of known entries into sample properties and records
 * each name it took in foundList. It then turns every entry it did not take into a user scalar:
 * numeric when the text parses as a double, text otherwise. Serialization wraps the base sample's
 * content between the helpers' framing calls under the Key lock, and Clone and CopyFrom also run
 * under that lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    public class ElectroForceSample : RheologySample, ICloneable
    {
        /// <summary>
        /// Names of metadata entries already copied into sample properties; addAdditionalScalar
        /// skips these so no entry is kept both as a property and as a scalar.
        /// </summary>
        private readonly List<string> foundList    = new List<string>();

        public ElectroForceSample()
        {
            ShowSampleDensity = false;
            ShowPoissonsRatio = true;

            ScalarPool[ScalarIds.HideSampleMergeZones].SetValue(true);
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one, so it repeats the display
        /// flags and the merge-zone setting itself.
        /// </summary>
        public ElectroForceSample(ElectroForceMetaHelper metaHelp)
        {
            metaHelp.Dump();
            if (TryGetMetaValue(metaHelp, "Operator", out var tryStr))
            {
                Operator = tryStr;
            }
            if (TryGetMetaValue(metaHelp, "Sample name", out tryStr))
            {
                Name = tryStr;
            }
            if (TryGetMetaValue(metaHelp, "Project", out tryStr))
            {
                Project = tryStr;
            }
            if (TryGetMetaValue(metaHelp, "Notes", out tryStr))
            {
                Notes = tryStr;
            }
            if (TryGetMetaValue(metaHelp, "File Name", out tryStr))
            {
                FileName = tryStr;
            }
            // If the text does not parse, double.TryParse leaves dblTry at 0 and the ratio is set
            // to 0 while still shown. With no entry at all the ratio is hidden.
            if (TryGetMetaValue(metaHelp, "Poisson's Ratio", out tryStr))
            {
                ShowPoissonsRatio = true;
                double.TryParse(tryStr, out double dblTry);
                PoissonsRatio = dblTry;
            }
            else
            {
                ShowPoissonsRatio = false;
            }
            ShowSampleDensity = false;
            ScalarPool[ScalarIds.HideSampleMergeZones].SetValue(true);

            // Must run last, after every known name has been looked up, because it depends on
            // foundList being complete.
            addAdditionalScalar(metaHelp);
        }

        /// <summary>
        /// Wraps the helper's lookup so each successful read is recorded under the name as asked.
        /// addAdditionalScalar later compares those names without regard to case.
        /// </summary>
        private bool TryGetMetaValue(ElectroForceMetaHelper metaHelp, string metaName, out string metaStr)
        {
            if(metaHelp.TryGetMetaValue(metaName, out metaStr))
            {
                foundList.Add(metaName);
                return true;
            }

            return false;
        }

        private void addAdditionalScalar(ElectroForceMetaHelper metaHelp)
        {
            // Every metadata item the sample did not take becomes a user scalar. Names are
            // compared without regard to case, as the helper finds them.
            foreach (string metaName in metaHelp.GetMetaNames())
            {
                if (!foundList.Exists(found => string.Equals(found, metaName, StringComparison.OrdinalIgnoreCase)))
                {
                    AddSampleScalar(metaHelp, Guid.Empty, metaName);
                }
            }
        }
        
        private void AddSampleScalar(ElectroForceMetaHelper metaHelp, Guid id, string scalarName)
        {
            // Names reach here from GetMetaNames, so this exact-case check holds for them.
            if (metaHelp.HasMetaItem(scalarName))
            {
                Guid generatedId = Guid.Empty;
                Scalar newScalar = null;
                // The numeric reading is tried first. A value of "12.5" gives a double scalar,
                // while "abc" fails to parse and falls to the text branch, which then always finds
                // the name.
                if (metaHelp.TryGetMetaValue(scalarName, out double dblTry))
                {
                    // id is Guid.Empty on the call from addAdditionalScalar, and generatedId is
                    // the id used from here on. When this call returns false, no scalar is made
                    // and nothing is stored.
                    if(ScalarManager2.Instance.FindOrAppendDisplayable(scalarName, "", 
                        ValueStorageType.kDouble, id, out generatedId, out string _))
                    {
                        newScalar = ScalarManager2.Instance.Create(generatedId);;
                        newScalar.SetNumericValue(dblTry);
                   }
                }
                else if (metaHelp.TryGetMetaValue(scalarName, out string strTry))
                {
                    if (ScalarManager2.Instance.FindOrAppendDisplayable(scalarName, "",
                        ValueStorageType.kString, id, out generatedId, out string _))
                    {
                        newScalar = ScalarManager2.Instance.Create(generatedId);
                        newScalar.SetValue(strTry);
                    }
                }

                if (newScalar != null)
                {
                    // A variable is added only when none exists yet for generatedId, and this
                    // happens before the value is copied into this sample's user scalars.
                    if (VariablesManager.Instance.FindVariable(generatedId) == null)
                    {
                        VariablesManager.Instance.AddVariableFromScalar(generatedId);
                    }
                    UserScalars[generatedId].CopyFrom(newScalar);
                }
            }
        }


        #region Fast Serialization

        /// <summary>
        /// The content is read only when PreRead succeeds. The method returns false when either
        /// PreRead or the content read fails.
        /// </summary>
        public override bool FastRead(BinaryReader reader, IFastSerializationLog log, Object o)
        {
            lock (Key)
            {
                var rh = new FastSerializationReadHelper2(ObjectTypeId, Version, reader, log, this);
                var ret = rh.PreRead(out var objVersion, out var objByteLen);
                if (ret)
                {
                    ret = FastReadContent(reader, log, objVersion, objByteLen, o);
                    rh.PostRead();
                }
                return ret;
            }
        }

        public override void FastWrite(BinaryWriter writer, object o)
        {
            lock (Key)
            {
                FastSerializationWriteHelper2 wh = new FastSerializationWriteHelper2(ObjectTypeId, Version, writer);
                // PreWrite and PostWrite bracket the content, matching PreRead and PostRead in
                // FastRead.
                wh.PreWrite();
                FastWriteContent(writer, o);  
                wh.PostWrite();
            }
        }

        /// <summary>
        /// The content is entirely the base sample's. FastReadContentComplete runs after the base
        /// read whether that read succeeded or not.
        /// </summary>
        private bool FastReadContent(BinaryReader reader, IFastSerializationLog log, byte thisVersion, int thisByteCount, object o)
        {
            var ret = base.FastRead(reader, log, o);
            FastReadContentComplete();
            return ret;
        }

        private void FastWriteContent(BinaryWriter writer, object o)
        {
            base.FastWrite(writer, o);
        }

        #endregion
        #region IFastSerializable members

        /// <summary>
        /// The sample is written under the shared Sample type id with version 1.
        /// </summary>
        private Int16 ObjectTypeId => (short)ObjectTypeIds.Sample;
        private byte Version => 1;

        #endregion
        #region ICloneable members

        public override object Clone()
        {
            lock (Key)
            {
               // The clone starts from the parameterless constructor's settings; CopyFrom then
               // brings in this sample's state.
               ElectroForceSample objClone = new ElectroForceSample();
                objClone.CopyFrom(this);
                return objClone;
            }
        }        
      
        public override void CopyFrom(object o)
        {
            lock (Key)
            {
                // o must be non-null and an ElectroForceSample. The as-cast yields null for any
                // other type, which ForAsFailure checks before the base copy.
                CheckParameter.ForNull(o, null);
                ElectroForceSample objOther = o as ElectroForceSample;
                CheckParameter.ForAsFailure(objOther, null);
                base.CopyFrom(o);
            }
        }
        #endregion
    }
}
