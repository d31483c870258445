/*
 * Tests that read ElectroForce text exports through ExportFiles and check the results file that
 * comes back. They cover geometry constants, strain, stress and moduli per point, zone splitting
 * by a series column, dropping of malformed lines, refusal of version 0, progress events and where
 * metadata ends up. Each test builds or edits the export text inline, so the metadata count and
 * the number of fields on each data line must agree with the column names listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.InstrumentElectroForce;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Instruments;
using Xunit;

namespace InstrumentElectroForce.Tests
{
	public class LoadTests
	{
		[Fact]
		public void TensionExportGivesConstantsStrainStressAndModuli()
		{
			ResultsFileELF file = ExportFiles.LoadTension();

			Assert.Single(file);
			ResultsMatrix m = file[0].Matrix;
			Assert.Equal(3, m.PointCount);
			// The strain constant is the reciprocal of the specimen length in metres, so 100 means
			// 10 mm. The lower value in the third row shows a different length for that point.
			Assert.Equal(100, m.GetDouble(RheologyVariableConstants.LinearStrainConstant, 0), 6);
			Assert.Equal(100, m.GetDouble(RheologyVariableConstants.LinearStrainConstant, 1), 6);
			Assert.Equal(95.238, m.GetDouble(RheologyVariableConstants.LinearStrainConstant, 2), 3);
			Assert.Equal(500000, m.GetDouble(RheologyVariableConstants.LinearStressConstant, 0), 3);
			Assert.Equal(0.001, m.GetDouble(VariableConstants.ExtensionalOscillatoryStrain, 0), 9);
			Assert.Equal(1e6, m.GetDouble(VariableConstants.ExtensionalOscillatoryStress, 0), 3);
			// Row 0: stress 1e6 Pa over strain 0.001 gives |E*| = 1e9 Pa. This splits into 9.848e8
			// and 1.736e8 by the cosine and sine of a 10° phase angle.
			ExportFiles.AssertNear(9.848e8, m.GetDouble(VariableConstants.EPrime, 0));
			ExportFiles.AssertNear(1.736e8, m.GetDouble(VariableConstants.EDoublePrime, 0));
			ExportFiles.AssertNear(1.0565e9, m.GetDouble(VariableConstants.EPrime, 2));
			ExportFiles.AssertNear(2.831e8, m.GetDouble(VariableConstants.EDoublePrime, 2));
			Assert.Equal("Film A", file.Sample.Name);
			Assert.Equal("Frequency Sweep", file[0].Name);
		}

		[Fact]
		public void ExportWithoutOffsetHasNoChangeOfLength()
		{
			// Length 20 mm gives a strain constant of 1/0.02 m = 50. It is the same in every row
			// because there is no offset column.
			string text = "1\n0200\n1\n5\ntime\nfrequency\nOscAxialDisp\nOscForce\nPhaseAngle\n3\nShape type enumeration\nTenCyl\n" +
				"Length\n20\nDiameter\n2\n0.5 1 0.02 3 30\n";

			ResultsMatrix m = ExportFiles.Load(text)[0].Matrix;

			Assert.Equal(50, m.GetDouble(RheologyVariableConstants.LinearStrainConstant, 0), 6);
			// Strain is 0.02 mm × 50 = 0.001. Stress is 3 N over a 2 mm diameter circle (3.1416e-6
			// m²), which is 9.549e5 Pa. So |E*| = 9.549e8 and E' = cos 30° × 9.549e8 = 8.270e8.
			ExportFiles.AssertNear(8.270e8, m.GetDouble(VariableConstants.EPrime, 0));
		}

		[Fact]
		public void ZoneColumnSplitsRunsIntoZonesNamedWithTheirAverage()
		{
			// The last field of each line is the Series column. Its values 1,1,2,2,1 form three
			// consecutive runs, so the final 1 starts a new zone instead of joining the first.
			string text = "1\n0207\n5\n7\ntime\nfrequency\nOffset\nOscAxialDisp\nOscForce\nPhaseAngle\nSeries\n1\nShape type enumeration\nTenRect\n" +
				"0.5 1 0 0.01 2 10 1\n1.0 2 0 0.01 2 10 1\n1.5 1 0 0.01 2 10 2\n2.0 2 0 0.01 2 10 2\n2.5 1 0 0.01 2 10 1\n";

			ResultsFile file = ExportFiles.Load(text);

			Assert.Equal(new[] { 2, 2, 1 }, file.Select(z => z.Matrix.PointCount));
			// Each zone name ends with its series average padded by spaces, compared here through
			// its last three characters.
			Assert.Equal(new[] { " 1 ", " 2 ", " 1 " }, file.Select(z => z.Name.Substring(z.Name.Length - 3)));
			// The third zone holds only the 2.5 s point, so its first time is 2.5.
			Assert.Equal(2.5, file[2].Matrix.GetDouble(VariableConstants.ExperimentTimeSeconds, 0));
		}

		[Fact]
		public void ShearSandwichGivesShearModuli()
		{
			string text = "1\n0200\n1\n5\ntime\nfrequency\nOscAxialDisp\nOscForce\nPhaseAngle\n4\nShape type enumeration\nShearSand\n" +
				"Length\n10\nWidth\n5\nThickness\n2\n0.5 1 0.01 2 10\n";

			ResultsMatrix m = ExportFiles.Load(text)[0].Matrix;

			// These fit a stress of 2 N spread over two 10 × 5 mm faces (2e4 Pa) and a strain of
			// 0.01 mm over 2 mm thickness (0.005). That gives |G*| = 4e6 Pa, with G' and G'' from
			// the cosine and sine of 10°.
			ExportFiles.AssertNear(3.939e6, m.GetDouble(VariableConstants.GPrime, 0));
			ExportFiles.AssertNear(6.946e5, m.GetDouble(VariableConstants.GDoublePrime, 0));
			// A shear geometry yields only shear moduli, and its strain constant column is kept
			// but hidden from the user.
			Assert.False(m.ContainsVariable(VariableConstants.EPrime));
			Assert.True(m.IsColumnHiddenFromUser(RheologyVariableConstants.StrainConstant));
		}

		[Fact]
		public void LineWithWrongFieldCountIsSkippedWithoutGap()
		{
			// Three columns are declared, and the middle data line has only two fields, so it is
			// dropped.
			string text = "1\n0200\n3\n3\ntime\nfrequency\nOscForce\n1\nLength\n10\n0.5 1 2\n1.0 2\n1.5 5 2.5\n";

			ResultsMatrix m = ExportFiles.Load(text)[0].Matrix;

			Assert.Equal(2, m.PointCount);
			// The remaining points sit at indices 0 and 1, so no empty row stands in for the
			// dropped line.
			Assert.Equal(new[] { 0.5, 1.5 }, m.GetDoubles(VariableConstants.ExperimentTimeSeconds, 0, 2, true));
		}

		[Fact]
		public void VersionZeroFileIsRefusedAndReported()
		{
			var log = new TestLog();

			// The leading 0 is the version field, which the loader rejects.
			ResultsFile file = ExportFiles.Load("0\n0200\n1\n1\ntime\n1\nA\nB\n1\n", log);

			Assert.Null(file);
			Assert.Contains(FastSerializationLogEventType.Error, log.Types);
			// Notifications is read through the type, so it is shared state; the test only looks
			// for one matching entry.
			Assert.Contains(MainAppNotify.Notifications, n => n.StartsWith("Warning") && n.Contains("Version 0"));
		}

		[Fact]
		public void ProgressIsReportedWhilePointsAreRead()
		{
			// The loader is created directly so the progress handler can be attached before
			// loading starts.
			IResultsFileLoader loader = new ResultsFileLoaderFactory().CreateResultsFileLoader();
			var values = new List<int>();
			loader.LoadProgressChanged += (s, e) => values.Add(e.Value);

			ExportFiles.Load(loader, ExportFiles.Write(ExportFiles.Tension));

			// The three tension points give integer percentages 100·1/3 = 33, 66 and 100, one
			// event per point.
			Assert.Equal(new[] { 33, 66, 100 }, values);
		}

		[Fact]
		public void MetadataTheSampleDoesNotTakeBecomesUserScalars()
		{
			// Raising the metadata count from 6 to 8 admits two extra name/value pairs ahead of
			// the shape entry.
			string text = ExportFiles.Tension.Replace("6\nShape type", "8\nOperator\nKim\nRig\nB-12\nShape type");

			Sample sample = ExportFiles.Load(text).Sample;

			Assert.Equal("Kim", sample.Operator);
			List<string> userValues = sample.UserScalars.Ids.Select(id => sample.UserScalars[id].ToString()).ToList();
			Assert.Contains("B-12", userValues);
			Assert.Contains("TenRect", userValues);
			// The operator and the sample name are taken by the sample itself, while the rig value
			// and the shape type stay as user scalars.
			Assert.DoesNotContain("Kim", userValues);
			Assert.DoesNotContain("Film A", userValues);
		}

		/// <summary>
		/// Records only the event type of each log entry and ignores the message and source.
		/// </summary>
		private class TestLog : IFastSerializationLog
		{
			public List<FastSerializationLogEventType> Types { get; } = new List<FastSerializationLogEventType>();

			public void Add(string message, FastSerializationLogEventType eventType, object source) => Types.Add(eventType);
		}
	}
}
