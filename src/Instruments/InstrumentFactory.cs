/*
 * Creates a new InstrumentElectroForce on every call, whatever INST_ACCESS value is passed in.
 */
using CalroVex.Utils;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.InstrumentElectroForce;

namespace CalroVex.Instruments
{
	public class InstrumentFactory : IInstrumentFactory
	{
		#region IInstrumentFactory Members

		public IInstrument CreateInstrument(INST_ACCESS instAccess)
		{
			return new InstrumentElectroForce();
		}

		#endregion
	}
}
