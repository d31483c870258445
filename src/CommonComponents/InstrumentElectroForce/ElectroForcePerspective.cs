/*
 * Holds two small helpers. UIRequest hands out queued UI objects one per call. VariableParser
 * resolves a named variable to its id and applies a linear scaling to values. UIRequest fills its
 * queue lazily on the first call with the ribbon tab taken from a hidden ribbon form. Once the
 * queue is drained, the next call closes and disposes that form and returns null. VariableParser
 * looks up its id in ElectroForceOscDictionary at construction and records whether the name was
 * found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using CalroVex.CommonComponents.RheologyGeneral.Geometries;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{

    public class UIRequest
    {
        List<object> uiRequest = null;
        ElectroforceRibbon ribbonForm = null;

        /// <summary>
        /// Call sequence: the first call builds the queue and returns the ribbon tab. The second
        /// call finds the queue empty, closes and disposes the form, and returns null. Every later
        /// call also returns null.
        /// </summary>
        public object GetUIRequest()
        {
            object request = null;

            // The queue is created only once. After it empties, it stays empty and is not rebuilt.
            if ( uiRequest == null )
            {
                uiRequest = new List<object>();

                uiRequest.Add( ribbonAdditions() );
            }

            //Keep querying until we are out of requests.
            if ( uiRequest.Count == 0 )
            {
                // Setting ribbonForm to null afterwards makes this cleanup run at most once.
                if ( ribbonForm != null )
                {
                    ribbonForm.Close();
                    ribbonForm.Dispose();
                    ribbonForm = null;
                }
            }
            if ( uiRequest.Count > 0 )
            {
                request = uiRequest[0];
                uiRequest.RemoveAt( 0 );
            }

            return request;
        }

        /// <summary>
        /// Keeps the form in ribbonForm so GetUIRequest can dispose it after the tab has been
        /// handed out.
        /// </summary>
        private object ribbonAdditions()
        {
            //We make a ribbon here JUST to get a hold of the tab.
            //Another way to fix this issue would be to have Description drive the UI instead of an actual variables value.

            ribbonForm = new ElectroforceRibbon();

            //Setting visible to false, will cause the ribbon to attempt to load maximized.
            ribbonForm.Opacity = 0;
            // Showing the form at zero opacity and hiding it straight away lets it load its ribbon
            // without being seen.
            ribbonForm.Show();
            ribbonForm.Hide();

            return ribbonForm.ribbonElectroForce;
        }
    }


    class VariableParser
    {
        readonly string _varName;
        private readonly double _scaleFactor;
        private readonly double _offsetFactor;

        /// <summary>
        /// Scale is fixed at 1 and offset at 0, and both fields are readonly.
        /// </summary>
        public VariableParser( string varName )
        {
            _varName = varName;
            _scaleFactor = 1;
            _offsetFactor = 0;

            VarId = ElectroForceOscDictionary.Instance.GetId( _varName );
            // Guid.Empty from the dictionary means the name is unknown. A missing name is only
            // traced; no exception is thrown.
            Found = ( VarId != Guid.Empty );
            checkFound();
        }

        public bool Found { get; set; }

        public Guid VarId { get; set; }

        public Guid UnitsId { get; set; }


        /// <summary>
        /// With the fixed factors this returns its input unchanged, e.g. 2.5 gives 1 * 2.5 + 0 =
        /// 2.5.
        /// </summary>
        public double ScaleValue( double x )
        {
            return _scaleFactor * x + _offsetFactor;
        }

        public override string ToString()
        {
            return _varName;
        }

        void dump()
        {
            Trace.WriteLine( "Variable <" + _varName + "> id: " + VarId.ToString() );
            if ( Found )
            {
                Variable var = VariablesManager.Instance.FindVariable( VarId );
                if ( var != null )
                {
                    Trace.WriteLine( "   Name: " + var.Name + " TypeId : " + var.TypeId );
                }
                else
                {
                    Trace.WriteLine( "  null variable" );
                }
            }
        }

        void checkFound()
        {
            if ( !Found )
            {
                Trace.WriteLine( "Missing variable <" + _varName + ">" );
            }
        }
    }

}
