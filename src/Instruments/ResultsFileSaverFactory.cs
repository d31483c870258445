/*
 * Supplies results-file saving through a new ResultsFileELFFactory, so one type serves both
 * loading and saving.
 */
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.InstrumentElectroForce;

namespace CalroVex.Instruments
{
	public class ResultsFileSaverFactory : IResultsFileSaverFactory
	{
		#region IResultsFileSaverFactory Members

		public IResultsFileSaver CreateResultsFileSaver()
		{
			return new ResultsFileELFFactory();
		}

		#endregion
	}
}
