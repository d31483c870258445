using System;
using System.IO;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.InstrumentElectroForce;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.Instruments;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstrumentElectroForce.Tests
{
	/// <summary>
	/// Writes export texts to files and loads them the way the host does.
	/// </summary>
	internal static class ExportFiles
	{
		/// <summary>
		/// The tension example: 3 points, the third with an offset of 0.5 mm.
		/// </summary>
		public const string Tension = "1\n0200\n3\t# points\n7\ntime\nfrequency\nOffset\nStaticDisp\nOscAxialDisp\nOscForce\nPhaseAngle\n# metadata\n6\n" +
			"Shape type enumeration\nTenRect\nLength\n10\nWidth\n4\nThickness\n0.5\nSample name\nFilm A\nFile Live Flag\n0\n# data\n" +
			"0.5\t1\t0\t0.1\t0.01\t2\t10\n1.0\t2\t0\t0.1\t0.01\t2.2\t12\n1.5\t5\t0.5\t0.1\t0.012\t2.5\t15\n";

		public static string Write(string content)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, content);
			return path;
		}

		public static ResultsFile Load(string content, IFastSerializationLog log = null)
		{
			return Load(new ResultsFileLoaderFactory().CreateResultsFileLoader(), Write(content), log);
		}

		public static ResultsFile Load(IResultsFileLoader loader, string path, IFastSerializationLog log = null)
		{
			return loader.LoadResultsFile(path, log ?? new FastSerializationLog());
		}

		/// <summary>
		/// Equal to the four or five significant digits that expected is written with.
		/// </summary>
		public static void AssertNear(double expected, double actual)
		{
			Assert.InRange(actual, expected - Math.Abs(expected) * 5e-4, expected + Math.Abs(expected) * 5e-4);
		}

		public static ResultsFileELF LoadTension() => (ResultsFileELF)Load(Tension);
	}
}
