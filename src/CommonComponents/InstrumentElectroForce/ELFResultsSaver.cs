/*
 * Declares ELFResultsSaver as a public class with no members.
 */
namespace CalroVex.CommonComponents.InstrumentElectroForce
{
	public class ELFResultsSaver
	{
	}
}
