/*
 * Menu command strings that switch an ElectroForce clamp geometry's equation set.
 */
namespace CalroVex.CommonComponents.InstrumentElectroForce
{
	public class ElectroForceCmdMenu
	{
		// Geometry
		public const string GeomModeElectroForce = "GeomModeElectroForce";
		public const string GeomModeQ800 = "GeomModeQ800";
	}
}
