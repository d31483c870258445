using System.Diagnostics;
using CalroVex.Utils;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
	public class ElectroForceCmdHandler : ICmdConsumer
	{
		#region initialization (singleton pattern)
		private static readonly ElectroForceCmdHandler _instance = new ElectroForceCmdHandler();
		
		public static ElectroForceCmdHandler Instance
		{
			get {return _instance;}
		}
		#endregion

		#region ICmdConsumer Members

		public bool TweakMenuItem(MenuItemWrapper mi)
		{
			bool tweaked = true;
			switch(mi.MenuCmd)
			{

				case("GeometryChunk"):
				case("HomeTabProcedureChunk"):
					//not supported in SDT right now
					mi.Enabled = false;
					mi.Visible = false;
					break;
				default:
					tweaked = false;
					break;
			}
			return tweaked;
		}

		public bool HandleCmd(MenuItemWrapper mi)
		{
			string menuCmd = mi.MenuCmd;
			bool handled = false;
#if (TRACE)
			if (handled)
				Trace.WriteLine("handled:" + mi.MenuCmd);
#endif
			return handled;
		}

		#endregion

		private static bool IsElectroForceResults
		{
			get
			{
				// are we Electroforce Results?
				IResultsDoc d = (MainApp.App as IDocViewApp).ActiveDoc as IResultsDoc;

				if(d == null)
				{
					return false;
				}

				if(d.Results is ResultsFileELF)
				{
					return true;
				}

				return false;
			}
		}
	}
}
