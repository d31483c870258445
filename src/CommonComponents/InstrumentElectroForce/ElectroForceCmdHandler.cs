using System.Diagnostics;
using CalroVex.Utils;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;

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
			switch(menuCmd)
			{
				case ElectroForceCmdMenu.GeomModeElectroForce:
				case ElectroForceCmdMenu.GeomModeQ800:
					if(IsElectroForceResults &&
						((MainApp.App as IDocViewApp).ActiveDoc as IResultsDoc).Results.Geometry is ElectroForceClampGeometry geometry)
					{
						geometry.ClampEquationSet = menuCmd == ElectroForceCmdMenu.GeomModeQ800
							? ClampEquationSetEnum.Q800 : ClampEquationSetEnum.ElectroForce;
						handled = true;
					}
					break;
			}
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
