using CalroVex.Utils;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.InstrumentElectroForce;

namespace CalroVex.Instruments
{
	public class ResultsFileFactory : IResultsFileFactory
	{
		#region IResultsFileFactory Members

		public ResultsFile CreateResultsFile()
		{
			return new ResultsFileELF();
		}

		public ResultsFile CreateResultsFile(short objectTypeId, out bool requiresInstrumentForResultsLoad, 
			out InstrumentType instrumentType)
		{
			ResultsFile resultsFile = null;
			// Both result kinds load without an instrument, so the flag is false for every type
			// id.
			requiresInstrumentForResultsLoad = false;//does not need the instrument to load, therefore, can View results 
														//with no instrument attached.
			instrumentType = InstrumentType.ElectroForce;

			switch(objectTypeId)
			{
				case (short)ObjectTypeIds.ResultsFileELF:
					resultsFile = new ResultsFileELF();
					break;
				// Data-import files get their instrument range, type and own type id passed in,
				// since they do not load like normal results files.
				case (short)ObjectTypeIds.ResultsFileELFImport:
					//this is an external results file that will not open like a normal
					//results file.
					resultsFile = new ResultsFileDataImport(
						InstrumentRange.ElectroForce, InstrumentType.ElectroForce, (short)ObjectTypeIds.ResultsFileELFImport);
					break;

			}
			// Returns null when objectTypeId matches neither case, so callers must check before
			// using the result.
			return resultsFile;
		}

		#endregion
	}
}
