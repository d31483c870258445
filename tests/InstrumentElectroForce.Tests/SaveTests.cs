/*
 * Tests that an ElectroForce results file keeps its content and clamp equation set through binary
 * FastWrite/FastRead and through Clone. Further tests check that a stream holding another object
 * type is refused and that the results file factory maps stored type ids to files. A shared loader
 * builds a single cantilever file from the tension export and switches it to the Q800 equations. A
 * shared check then edits the thickness and expects constants and moduli to be recomputed under
 * those equations.
 */
using System;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.InstrumentElectroForce;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Instruments;
using Xunit;

namespace InstrumentElectroForce.Tests
{
	public class SaveTests
	{
		/// <summary>
		/// The tension example as a single cantilever (spacer 2 mm, Poisson's ratio 0.35) run on
		/// 2 November 2026, under the Q800 equations: stress constant 3e7 /m², strain constant 14.354 /m.
		/// </summary>
		private static ResultsFileELF LoadWithEquationSet()
		{
			// The tension metadata gains three pairs (spacer, Poisson's ratio, start time), so its
			// count goes from 6 to 9, and the shape becomes single cantilever.
			var file = (ResultsFileELF)ExportFiles.Load(ExportFiles.Tension.Replace("6\nShape type enumeration\nTenRect",
				"9\nSpacer\n2\nPoisson's Ratio\n0.35\nTime of test initiation\n2026-11-02 14:30\nShape type enumeration\nSingleCant"));
			((ElectroForceClampGeometry)file.Geometry).ClampEquationSet = ClampEquationSetEnum.Q800;
			return file;
		}

		/// <summary>
		/// Q800 single cantilever at 1 mm: 12·L/(4·W·T²) and the moduli of row 1 that follow.
		/// </summary>
		private static void AssertThicknessEditRecalculatesWithQ800(ResultsFileELF file)
		{
			((ElectroForceClampGeometry)file.Geometry).Thickness = 0.001;

			// The matrix is read after the edit, so these values only hold if changing the
			// thickness recalculates the constant columns and the moduli.
			ResultsMatrix m = file[0].Matrix;
			ExportFiles.AssertNear(7.5e6, m.GetDouble(RheologyVariableConstants.LinearStressConstant, 0));
			ExportFiles.AssertNear(26.884, m.GetDouble(RheologyVariableConstants.LinearStrainConstant, 0));
			ExportFiles.AssertNear(5.4947e10, m.GetDouble(VariableConstants.EPrime, 0));
			ExportFiles.AssertNear(9.6886e9, m.GetDouble(VariableConstants.EDoublePrime, 0));
		}

		private static void AssertSameContent(ResultsFileELF expected, ResultsFileELF actual)
		{
			Assert.Equal(expected.Count, actual.Count);
			// The run time comes from the Time of test initiation metadata and must survive the
			// round trip.
			Assert.Equal(new DateTime(2026, 11, 2, 14, 30, 0), actual.RunDateTime);
			ResultsMatrix m = expected[0].Matrix, n = actual[0].Matrix;
			Assert.Equal(expected[0].Name, actual[0].Name);
			Assert.Equal(expected[0].RampType, actual[0].RampType);
			Assert.Equal(m.PointCount, n.PointCount);
			Assert.Equal(m.ColumnCount, n.ColumnCount);
			for (int i = 0; i < m.ColumnCount; i++)
			{
				// Columns are fetched by the expected matrix's variables, so the actual matrix
				// must hold each one whatever its column order.
				Assert.Equal(m.GetDoubles(m.GetVariable(i), 0, m.PointCount, true), n.GetDoubles(m.GetVariable(i), 0, n.PointCount, true));
			}
			var g = (ElectroForceClampGeometry)expected.Geometry;
			var h = (ElectroForceClampGeometry)actual.Geometry;
			Assert.Equal(new[] { g.Length, g.Width, g.Thickness, g.LinearStrainConstant, g.LinearStressConstant },
				new[] { h.Length, h.Width, h.Thickness, h.LinearStrainConstant, h.LinearStressConstant });
			Assert.Equal(ShapeTypeEnum.SingleCant, h.ShapeType);
			Assert.Equal(ClampEquationSetEnum.Q800, h.ClampEquationSet);
			Assert.IsType<ElectroForceSample>(actual.Sample);
			Assert.Equal("Film A", actual.Sample.Name);
			// Poisson's ratio 0.35 came from the metadata into the sample, which must still be a
			// rheology sample after reading.
			Assert.Equal(0.35, ((RheologySample)actual.Sample).PoissonsRatio);
		}

		[Fact]
		public void WrittenFileReadsBackWithSameContent()
		{
			ResultsFileELF file = LoadWithEquationSet();
			var stream = new MemoryStream();
			file.FastWrite(new BinaryWriter(stream), null);
			// Rewinding is needed because reading starts at the stream's current position, which
			// is at the end after writing.
			stream.Position = 0;

			var read = new ResultsFileELF();
			Assert.True(read.FastRead(new BinaryReader(stream), new FastSerializationLog(), null));

			AssertSameContent(file, read);
			// Editing the read file checks that the Q800 equation set itself was restored, not
			// only the stored values.
			AssertThicknessEditRecalculatesWithQ800(read);
		}

		[Fact]
		public void CloneIsAnElectroForceFileThatRecalculatesWithItsEquationSet()
		{
			object clone = LoadWithEquationSet().Clone();

			// IsType requires exactly ResultsFileELF, so a plain base results file would fail
			// here.
			AssertThicknessEditRecalculatesWithQ800(Assert.IsType<ResultsFileELF>(clone));
		}

		[Fact]
		public void StreamOfAnotherTypeIsRefusedAndLogged()
		{
			var file = new ResultsFileELF();
			var stream = new MemoryStream();
			// The stream holds a sample rather than a results file, so its stored type does not
			// match.
			new ElectroForceSample().FastWrite(new BinaryWriter(stream), null);
			stream.Position = 0;
			var log = new FastSerializationLog();

			Assert.False(file.FastRead(new BinaryReader(stream), log, null));
			// The logged error must start with Error and carry the number 11395.
			Assert.Contains(log.Entries, e => e.StartsWith("Error") && e.Contains("11395"));
		}

		[Fact]
		public void FactoryCreatesTheFileOfAStoredTypeId()
		{
			var factory = new ResultsFileFactory();

			ResultsFile elf = factory.CreateResultsFile((short)ObjectTypeIds.ResultsFileELF, out bool requiresInstrument, out InstrumentType type);
			var import = factory.CreateResultsFile((short)ObjectTypeIds.ResultsFileELFImport, out _, out _) as ResultsFileDataImport;

			Assert.IsType<ResultsFileELF>(elf);
			Assert.False(requiresInstrument);
			Assert.Equal(InstrumentType.ElectroForce, type);
			// The import file reports the ElectroForce range and keeps the import type id it was
			// created for.
			Assert.Equal(InstrumentRange.ElectroForce, import.InstrumentRange);
			Assert.Equal((short)ObjectTypeIds.ResultsFileELFImport, import.ImportObjectTypeId);
			// A type id that does not name a results file yields null.
			Assert.Null(factory.CreateResultsFile((short)ObjectTypeIds.Sample, out _, out _));
		}
	}
}
