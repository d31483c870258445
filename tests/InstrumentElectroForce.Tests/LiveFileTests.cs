/*
 * Tests how a live ElectroForce export is followed while it is written. LoadLive sets the file's
 * live flag and loads it with a RunDoc, Patch edits the file in place, and the change is picked up
 * on another thread, so tests poll with WaitFor or wait on RunDoc's event. Private members are
 * reached by reflection: Changed raises the change handler directly, and the timeout handler is
 * invoked, or its timer shortened, in the same way. The run ends through RunDoc.EndRun when the
 * flag returns to 0 or the timeout fires.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using CalroVex.CommonComponents.InstrumentElectroForce;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;
using Xunit;

namespace InstrumentElectroForce.Tests
{
	public class LiveFileTests
	{
		private class RunDoc : IResultsDoc
		{
			public ResultsFile Results { get; set; }
			/// <summary>
			/// EndRun may set this from another thread; tests wait on it with a time limit or test
			/// it with WaitOne(0).
			/// </summary>
			public ManualResetEvent Ended { get; } = new ManualResetEvent(false);
			public void EndRun(bool complete) => Ended.Set();
		}

		private static ResultsFileELF LoadLive(string content, out string path, out RunDoc doc)
		{
			// Flag 0 becomes 1 so the file loads as live.
			path = ExportFiles.Write(content.Replace("File Live Flag\n0", "File Live Flag\n1"));
			// Written a minute ago, so that a watcher that compares write times sees each change.
			File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-1));
			var file = (ResultsFileELF)ExportFiles.Load(new CalroVex.Instruments.ResultsFileLoaderFactory().CreateResultsFileLoader(), path);
			doc = new RunDoc { Results = file };
			// The document is attached so that the end of the run reaches RunDoc.
			file.Doc = doc;
			return file;
		}

		/// <summary>
		/// Overwrites text in place, as the instrument does, so the file is never cut short.
		/// </summary>
		private static void Patch(string path, string find, string replacement, string append = "")
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
			{
				// After the whole file is read, the position is at its end, so append is written
				// there before the position moves back to find.
				var bytes = new byte[stream.Length];
				stream.Read(bytes, 0, bytes.Length);
				stream.Write(Encoding.ASCII.GetBytes(append), 0, append.Length);
				// The first occurrence of find is overwritten byte for byte, and text past
				// replacement's length stays; for example, "3\t# points" with "5" becomes "5\t#
				// points". ASCII keeps character and byte counts equal. A find that is absent
				// gives -1, and setting Position then throws.
				stream.Position = Encoding.ASCII.GetString(bytes).IndexOf(find, StringComparison.Ordinal);
				stream.Write(Encoding.ASCII.GetBytes(replacement), 0, replacement.Length);
			}
		}

		/// <summary>
		/// Raises the watcher's change event for the file, as a late or a locked change does.
		/// </summary>
		private static void Changed(ResultsFileELF file, string path)
		{
			// The sender is null, and the args carry the file's folder and name as a watcher's
			// Changed event would.
			typeof(ResultsFileELF).GetMethod("ResultsFileChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(file,
				new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(path), Path.GetFileName(path)) });
		}

		private static void WaitFor(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			// Polls every 50 ms for up to 20 seconds, then asserts the condition one last time so
			// a timeout fails the test.
			while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
			{
				Thread.Sleep(50);
			}
			Assert.True(condition());
		}

		[Fact]
		public void AppendedPointsAreAddedAndTheRunEndsWhenTheFlagTurnsZero()
		{
			ResultsFileELF file = LoadLive(ExportFiles.Tension, out string path, out RunDoc doc);
			Assert.True(file.IsLive);

			// The header count 3 becomes 5 and rows at 2.0 and 2.5 s are appended, so the fifth
			// point, index 4, has time 2.5.
			Patch(path, "3\t# points", "5", "2.0\t1\t0\t0.1\t0.01\t2\t10\n2.5\t1\t0\t0.1\t0.01\t2\t10\n");
			WaitFor(() => file.FilePointCount == 5);

			ResultsMatrix m = file[0].Matrix;
			Assert.Equal(5, m.PointCount);
			Assert.Equal(2.5, m.GetDouble(VariableConstants.ExperimentTimeSeconds, 4));
			ExportFiles.AssertNear(9.848e8, m.GetDouble(VariableConstants.EPrime, 4));
			Assert.False(doc.Ended.WaitOne(0));

			// Turning the flag back to 0 must end the run.
			Patch(path, "File Live Flag\n1", "File Live Flag\n0");
			Assert.True(doc.Ended.WaitOne(20000));
			Assert.False(file.IsLive);

			// A second event of the same write, after the run ended, neither throws nor ends it again.
			doc.Ended.Reset();
			Changed(file, path);
			Assert.False(doc.Ended.WaitOne(0));
			file.Dispose();
		}

		[Fact]
		public void AChangeThatFindsTheFileLockedLeavesTheTimeoutToEndTheRun()
		{
			ResultsFileELF file = LoadLive(ExportFiles.Tension, out string path, out RunDoc doc);
			// The timeout timer is shortened to 2 s so the run ends well within the 20 s wait.
			var timeout = (System.Timers.Timer)typeof(ResultsFileELF).GetField("_timeOutMonitor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(file);
			timeout.Interval = 2000;

			// With no sharing allowed, the change handler finds the file locked, which leaves only
			// the timeout to end the run.
			using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
				Changed(file, path);
			}

			Assert.True(doc.Ended.WaitOne(20000));
			Assert.False(file.IsLive);
		}

		[Fact]
		public void AppendedPointsWithAHigherZoneIdMakeANewZone()
		{
			// Format 0207 has space-separated rows whose last column, Series, is the zone id; both
			// starting rows are in series 1.
			string text = "1\n0207\n2\n7\ntime\nfrequency\nOffset\nOscAxialDisp\nOscForce\nPhaseAngle\nSeries\n# metadata\n5\nLength\n10\nWidth\n4\nThickness\n0.5\n" +
				"Shape type enumeration\nTenRect\nFile Live Flag\n0\n# data\n0.5 1 0 0.01 2 10 1\n1.0 1 0 0.01 2 10 1\n";
			ResultsFileELF file = LoadLive(text, out string path, out RunDoc doc);

			// The count 2 becomes 5. Of the three appended rows, the 1.5 s row stays in series 1
			// and the other two are series 2, so zone 0 ends with 3 points and zone 1 with 2.
			Patch(path, "0207\n2\n", "0207\n5\n", "1.5 1 0 0.01 2 10 1\n2.0 1 0 0.01 2 10 2\n2.5 1 0 0.01 2 10 2\n");
			WaitFor(() => file.FilePointCount == 5);

			Assert.Equal(2, file.Count);
			Assert.Equal(3, file[0].Matrix.PointCount);
			Assert.Equal(2, file[1].Matrix.PointCount);
			Assert.EndsWith(" 2 ", file[1].Name);
			Assert.False(double.IsNaN(file[1].Matrix.GetDouble(VariableConstants.EPrime, 1)));
			file.Dispose();
		}

		[Fact]
		public void TimeoutRewritesTheFileWithFlagZeroAndEndsTheRun()
		{
			ResultsFileELF file = LoadLive(ExportFiles.Tension, out string path, out RunDoc doc);

			// The timeout handler is called directly with a null sender and null args.
			typeof(ResultsFileELF).GetMethod("FileWatcherTimeout", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(file, new object[] { null, null });

			string[] lines = File.ReadAllLines(path);
			Assert.Equal("0", lines[Array.IndexOf(lines, "File Live Flag") + 1]);
			Assert.Equal("1.5\t5\t0.5\t0.1\t0.012\t2.5\t15", lines[lines.Length - 1]);
			// Tension ends with a newline, so Split gives one more entry than ReadAllLines gives
			// lines. The rewrite must keep the line count and the last data row.
			Assert.Equal(ExportFiles.Tension.Split('\n').Length - 1, lines.Length);
			Assert.True(doc.Ended.WaitOne(0));
			Assert.False(file.IsLive);
		}
	}
}
