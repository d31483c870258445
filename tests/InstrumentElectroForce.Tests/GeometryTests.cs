using CalroVex.CommonComponents.InstrumentElectroForce;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;
using Xunit;

namespace InstrumentElectroForce.Tests
{
	public class GeometryTests
	{
		private static ElectroForceClampGeometry FromMetadata(params string[] pairs)
		{
			var meta = new ElectroForceMetaHelper();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				meta.Add(pairs[i], pairs[i + 1]);
			}
			return new ElectroForceClampGeometry(meta);
		}

		[Fact]
		public void TensionRectangleGivesStrainAndStressConstants()
		{
			ElectroForceVariablesLoader.Instance.EnsureLoaded();
			var geometry = FromMetadata("Shape type enumeration", "TenRect", "Length", "10", "Width", "4", "Thickness", "0.5");

			geometry.UpdateFactors(0);

			Assert.Equal(100, geometry.LinearStrainConstant, 6);
			Assert.Equal(500000, geometry.LinearStressConstant, 3);
		}
	}
}
