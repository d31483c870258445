/*
 * Keeps an ordered list of name/value text pairs of metadata and answers lookups on it.
 * ElectroForceMetaHelper owns the ElectroForceMetaItem list: Add appends a pair unless its name is
 * already present, the TryGetMetaValue overloads read a value as text or as a number, and
 * GetMetaNames and Dump walk the items in the order they were added. Add and HasMetaItem compare
 * names exactly, while TryGetMetaValue ignores case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CalroVex.CommonComponents.General;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    public class ElectroForceMetaItem
    {
        public Guid ScalarId { get; set; }

        private readonly ValueStorageType vst;
        private readonly string _nameStr;
        public string Name =>  _nameStr;

        private readonly string _valueStr;
        public string Value => _valueStr;
        
        /// <summary>
        /// The storage type is fixed to kDouble here and never changed, so BuildScalar always asks
        /// for a double scalar whatever the text value holds.
        /// </summary>
        public ElectroForceMetaItem(string nameStr, string valueStr)
        {
            _nameStr = nameStr;
            _valueStr = valueStr;
            vst = ValueStorageType.kDouble;
        }

        public Scalar BuildScalar()
        {
            return new Scalar(ScalarId, vst);
        }

        public override string ToString()
        {
            return _nameStr + " " + _valueStr;
        }
    }
    public class ElectroForceMetaHelper
    {
        private readonly List<ElectroForceMetaItem> metaList = new List<ElectroForceMetaItem>(); 

        public bool Add(string nameStr, string valueStr )
        {
            // The check is case-sensitive, so "Notes" and "notes" can both be added.
            if (!HasMetaItem(nameStr))
            {
                metaList.Add(new ElectroForceMetaItem(nameStr , valueStr));
                return true;
            }
            return false;
        }

        public int Count => metaList.Count;

        public void Clear()
        {
            metaList.Clear();
        }

        public bool HasMetaItem(string nameStr )
        {
            foreach (ElectroForceMetaItem item in metaList)
            {
                if( item.Name == nameStr)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every item is scanned without stopping, so when several names match regardless of case
        /// the last one's value wins. With no match, valueStr is the empty string.
        /// </summary>
        public bool TryGetMetaValue(string name, out string valueStr)
        {
            bool bFound = false;
            valueStr = string.Empty;

            foreach (var item in metaList)
            {
                if (item.Name.ToLower() == name.ToLower())
                {
                    valueStr = item.Value; 
                    bFound = true;
                }
            }

            return bFound;
        }

        /// <summary>
        /// For a missing name dblValue stays NaN. For text that double.TryParse rejects, dblValue
        /// becomes 0 and false is returned.
        /// </summary>
        public bool TryGetMetaValue(string name, out double dblValue )
        {
            dblValue = double.NaN;
            if (!TryGetMetaValue(name,out string tryStr))
            {
                return false;
            }
            return double.TryParse(tryStr,out dblValue);
        }

        public List<string> GetMetaNames()
        {
            List<string> metaNames = new List<string>();

            foreach (ElectroForceMetaItem item in metaList)
            {
                metaNames.Add(item.Name);
            }

            return metaNames; 
        }


        public void Dump()
        {
            foreach (ElectroForceMetaItem item in metaList)
            {
                Trace.WriteLine(" ElectroForceMetaItem: " + item.Name + " = " + item.Value);
            }
        }
    }
}
