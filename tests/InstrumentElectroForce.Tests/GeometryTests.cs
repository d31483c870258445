/*
 * Tests the ElectroForce clamp geometry. Each test builds a geometry from a metadata helper with
 * fixed dimensions, or loads the tension export through ExportFiles. It then checks the linear
 * strain and stress constants that UpdateFactors or a dimension setter produces, the parameter
 * lists shown for a shape, what export leaves out, and cloning. Expected factors are compared to
 * about four significant figures by ExportFiles.AssertNear, except NaN, which AssertFactors checks
 * on its own.
 */
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.InstrumentElectroForce;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.General.FileExport;
using Xunit;

namespace InstrumentElectroForce.Tests
{
	public class GeometryTests
	{
		/// <summary>
		/// A geometry from export metadata: length 20, width 4, thickness 0.5, diameter 2 and
		/// spacer 4 mm, Poisson's ratio 0.4, less the keys named in missing.
		/// </summary>
		private static ElectroForceClampGeometry FromMetadata(string shape, params string[] missing)
		{
			// The variables are loaded each time a geometry is built here, so each test has them
			// whichever test runs first.
			ElectroForceVariablesLoader.Instance.EnsureLoaded();
			var meta = new ElectroForceMetaHelper();
			var pairs = new[] { "Shape type enumeration", shape, "Length", "20", "Width", "4", "Thickness", "0.5", "Diameter", "2",
				"Spacer", "4", "Poisson's Ratio", "0.4", "Stress constant (linear)", "7", "Strain constant (linear)", "3" };
			// pairs alternates key and value, so the loop steps by two. A key named in missing is
			// skipped together with its value; for example, missing "Width" drops both "Width" and
			// "4".
			for (int i = 0; i < pairs.Length; i += 2)
			{
				if (!missing.Contains(pairs[i]))
				{
					meta.Add(pairs[i], pairs[i + 1]);
				}
			}
			return new ElectroForceClampGeometry(meta);
		}

		private static void AssertFactors(IElectroForceGeometry geometry, double strain, double stress)
		{
			// NaN needs its own check because AssertNear builds its range from expected, and a
			// range from NaN to NaN holds no value, not even NaN.
			if (double.IsNaN(strain))
			{
				Assert.True(double.IsNaN(geometry.LinearStrainConstant));
				Assert.True(double.IsNaN(geometry.LinearStressConstant));
				return;
			}
			ExportFiles.AssertNear(strain, geometry.LinearStrainConstant);
			ExportFiles.AssertNear(stress, geometry.LinearStressConstant);
		}

		[Fact]
		public void TensionRectangleGetsItsNameAndDimensionMask()
		{
			ElectroForceClampGeometry geometry = FromMetadata("TenRect");

			Assert.Equal("Linear Tension Rectangular", geometry.Name);
			Assert.Equal(GeomMaskDef.Length | GeomMaskDef.Width | GeomMaskDef.Thickness, geometry.GeomMaskBits);
		}

		/// <summary>
		/// Every case uses the same dimensions and only the shape key changes. TenRect is the only
		/// case with a nonzero length change, 0.001. SingleMixed expects NaN for both factors and
		/// FourPtBend a negative strain factor. SpecialGeom expects exactly the metadata's linear
		/// strain constant 3 and stress constant 7.
		/// </summary>
		[Theory]
		[InlineData("TenRect", 0.001, 47.619, 500000)]
		[InlineData("CompCyl", 0, 50, 318309.9)]
		[InlineData("ShearSand", 0, 2000, 6250)]
		[InlineData("LapShear", 0, 2000, 12500)]
		[InlineData("ThreePtBend", 0, 7.5, 3e7)]
		[InlineData("SingleCant", 0, 23.4375, 6e6)]
		[InlineData("DualCant", 0, 23.4375, 1.2e7)]
		[InlineData("SingleMixed", 0, double.NaN, double.NaN)]
		[InlineData("DualMixed", 0, 15, 1.5e7)]
		[InlineData("FourPtBend", 0, -23.4375, 4.8e7)]
		[InlineData("SpecialGeom", 0, 3, 7)]
		public void ElectroForceEquationsGiveFactorsForEachShape(string shape, double deltaLength, double strain, double stress)
		{
			ElectroForceClampGeometry geometry = FromMetadata(shape);

			geometry.UpdateFactors(deltaLength);

			AssertFactors(geometry, strain, stress);
		}

		[Fact]
		public void MissingDimensionGivesNaN()
		{
			// Width is dropped from the metadata, and TenRect's factors must then come out as NaN
			// without an exception.
			ElectroForceClampGeometry geometry = FromMetadata("TenRect", "Width");

			geometry.UpdateFactors(0);

			AssertFactors(geometry, double.NaN, double.NaN);
		}

		/// <summary>
		/// The same shape and dimensions give other factors under each equation set. For DualCant,
		/// the set a new geometry has (the theory above) gives 23.4375 and 1.2e7, Q800 gives
		/// 14.35009 and 1.5e7, and RSAG2 gives 23.18393 and 1.2e7.
		/// </summary>
		[Theory]
		[InlineData(ClampEquationSetEnum.Q800, "DualCant", 14.35009, 1.5e7)]
		[InlineData(ClampEquationSetEnum.Q800, "SingleCant", 3.70293, 6e7)]
		[InlineData(ClampEquationSetEnum.RSAG2, "DualCant", 23.18393, 1.2e7)]
		public void ChangingTheEquationSetChangesTheCalculator(ClampEquationSetEnum equationSet, string shape, double strain, double stress)
		{
			ElectroForceClampGeometry geometry = FromMetadata(shape);

			geometry.ClampEquationSet = equationSet;
			geometry.UpdateFactors(0);

			AssertFactors(geometry, strain, stress);
		}

		[Fact]
		public void ThicknessEditAfterChoosingRsaG2ChangesItsFactors()
		{
			ElectroForceClampGeometry geometry = FromMetadata("ThreePtBend");
			geometry.ClampEquationSet = ClampEquationSetEnum.RSAG2;

			// Thickness is edited after the set is chosen. ThreePtBend's strain factor goes from
			// 7.5 (new geometry's set, thickness 0.5) to 14.87505, while the stress factor stays
			// 3e7.
			geometry.Thickness = 0.001;
			geometry.UpdateFactors(0);

			AssertFactors(geometry, 14.87505, 3e7);
		}

		[Fact]
		public void ThicknessEditOnLoadedFileRecalculatesModuli()
		{
			ResultsFileELF file = ExportFiles.LoadTension();
			var geometry = (IElectroForceGeometry)file.Geometry;

			// There is no UpdateFactors call, so the Thickness setter alone must refresh the
			// stored stress constant and E' of point 0 in the first zone's matrix.
			geometry.Thickness = 0.001;

			ExportFiles.AssertNear(250000, file[0].Matrix.GetDouble(RheologyVariableConstants.LinearStressConstant, 0));
			ExportFiles.AssertNear(9.848e8 / 2, file[0].Matrix.GetDouble(VariableConstants.EPrime, 0));
		}

		[Fact]
		public void ParameterListsShowTheShapesDimensionsAndTheSample()
		{
			ResultsFileELF file = ExportFiles.LoadTension();
			// The tension file's TenRect shape must list Length, Width and Thickness but not
			// Diameter or Spacer. It must also show the linear strain constant instead of the
			// plain one.
			List<string> names = file.GeometryParameters.Select(p => p.Name).ToList();

			Assert.Equal("Clamp", file.GeometryTitle);
			Assert.Contains(file.SampleParameters, p => p.Name == "Name" && p.Value == "Film A");

			Assert.Contains("Length", names);
			Assert.Contains("Width", names);
			Assert.Contains("Thickness", names);
			Assert.DoesNotContain("Diameter", names);
			Assert.DoesNotContain("Spacer", names);
			Assert.DoesNotContain("Strain constant", names);
			Assert.Contains("Linear strain constant", names);
		}

		[Fact]
		public void ExportLeavesOutWhatTheShapeDoesNotUse()
		{
			ElectroForceClampGeometry geometry = FromMetadata("TenCyl");

			// For TenCyl, Width and the spacer thickness are among the scalars not to print, while
			// Diameter is not. The plain stress constant is excluded and the linear one is kept.
			List<System.Guid> mustNotPrint = geometry.ScalarsMustNotPrint;

			Assert.Contains(RheologyScalarIds.Width, mustNotPrint);
			Assert.Contains(RheologyScalarIds.ClampSpacerThickness, mustNotPrint);
			Assert.DoesNotContain(RheologyScalarIds.Diameter, mustNotPrint);
			Assert.Contains(RheologyScalarIds.StressConstant, mustNotPrint);
			Assert.DoesNotContain(RheologyScalarIds.LinearStressConstant, mustNotPrint);
			// The Minimal Comma format writes only the shape name line, and the Excluded export
			// detail writes nothing.
			Assert.Equal("Name,Linear Tension Cylindrical\r\n", geometry.ToString("Minimal Comma", null));
			Assert.Equal(string.Empty, geometry.ToString(FileExportDetails.Excluded.ToString(), null));
		}

		[Fact]
		public void CloneKeepsDimensionsAndEquationSet()
		{
			ElectroForceClampGeometry geometry = FromMetadata("ThreePtBend");
			geometry.ClampEquationSet = ClampEquationSetEnum.Q800;

			// The clone must keep Q800: its ThreePtBend strain factor of 7.48428 differs from the
			// 7.5 that a new geometry's set gives.
			var clone = (ElectroForceClampGeometry)geometry.Clone();
			clone.UpdateFactors(0);

			Assert.Equal(ClampEquationSetEnum.Q800, clone.ClampEquationSet);
			Assert.Equal(geometry.Length, clone.Length);
			AssertFactors(clone, 7.48428, 3e7);
		}
	}
}
