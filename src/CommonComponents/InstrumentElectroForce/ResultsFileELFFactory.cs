/*
 * Loads results files through ELFResultsLoader and relays that loader's progress events to the
 * factory's own LoadProgressChanged subscribers, passing the original sender through.
 */
using System;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    class ResultsFileELFFactory : IResultsFileLoader, IResultsFileSaver
    {
        #region IResultsFileLoader Members

        public ResultsFile LoadResultsFile(String filename, IFastSerializationLog log)
        {
            ELFResultsLoader elfResultsLoader = new ELFResultsLoader();
            // A new loader is created for each call. The handler is attached before LoadFile so
            // that progress raised during the load is forwarded.
            elfResultsLoader.ProgressChanged += loader_ProgressChanged;
            return elfResultsLoader.LoadFile(filename, log);

        }

        void loader_ProgressChanged(object sender, Utils.ProgressChangeEventArgs e)
        {
            // Copying the event to a local before the null check means the invocation cannot hit
            // null if the last subscriber leaves in between. With no subscribers, progress is
            // dropped.
            EventHandler<Utils.ProgressChangeEventArgs> handle = LoadProgressChanged;
            if (handle != null)
            {
                handle(sender, e);
            }
        }

        public event EventHandler<Utils.ProgressChangeEventArgs> LoadProgressChanged;

        #endregion

        #region IResultsFileSaver Members

        public bool SaveResultsFile(IResultsDoc document, String filename, IFastSerializationLog log)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

}
