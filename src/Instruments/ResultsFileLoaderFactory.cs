/*
 * Supplies results-file loading by returning a new ResultsFileELFFactory, the same type the saver
 * factory returns.
 */
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.InstrumentElectroForce;

namespace CalroVex.Instruments
{
	public class ResultsFileLoaderFactory : IResultsFileLoaderFactory
	{
		#region IResultsFileLoaderFactory Members

		public IResultsFileLoader CreateResultsFileLoader()
		{
			return new ResultsFileELFFactory();
		}

		#endregion
	}
}
