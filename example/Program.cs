/*
 * Loads a results file through the plug-in's loader and prints it to the console, or, with
 * --ribbon, shows the instrument's UI requests in a window. For a file, Main registers ExampleHost
 * as MainApp.App and creates an offline instrument, then loads the file. It links an
 * ExampleDocument to the results both ways and prints the sample and geometry parameters, then a
 * header line and the rows of each zone. If the file is inferred to be still running, it polls
 * every 200 ms and prints only rows it has not yet printed. It stops once the document's EndRun
 * has set RunEnded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Instruments;
using CalroVex.Utils;

namespace CalroVex.Example
{
	/// <summary>
	/// Plays the host application's part: opens an ElectroForce export through the plug-in and
	/// prints what it read and computed, or shows the plug-in's ribbon.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			// Exactly one argument is accepted, either an export path or the --ribbon switch;
			// anything else prints the usage text and exits with 2.
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: ElectroForceExample.exe <export.elf> | --ribbon");
				return 2;
			}

			var host = new ExampleHost();
			MainApp.App = host;
			IInstrument instrument = new InstrumentFactory().CreateInstrument(INST_ACCESS.Offline);

			if (args[0] == "--ribbon")
			{
				return ShowRibbon(instrument);
			}

			IResultsFileLoader loader = new ResultsFileLoaderFactory().CreateResultsFileLoader();
			int lastProgress = -1;
			loader.LoadProgressChanged += (s, e) =>
			{
				// This prints only when the value moves into a new band of 25. With lastProgress
				// at −1, a first value of 10 gives 10/25 = 0 and −1/25 = 0, so it prints nothing;
				// a later 30 gives 1 against 0 and prints.
				if (e.Value / 25 != lastProgress / 25)
				{
					Console.WriteLine($"Loading {e.Value}%");
				}
				lastProgress = e.Value;
			};

			var log = new FastSerializationLog();
			ResultsFile results = loader.LoadResultsFile(System.IO.Path.GetFullPath(args[0]), log);
			// Null means the load failed. Both the loader's log and the host's notifications are
			// printed, and the program exits with 1.
			if (results == null)
			{
				Console.WriteLine("The file could not be read:");
				foreach (string entry in log.Entries.Concat(MainAppNotify.Notifications))
				{
					Console.WriteLine("  " + entry);
				}
				return 1;
			}

			var document = new ExampleDocument(results);
			host.ActiveDoc = document;
			results.Doc = document;

			// If results does not implement the interface, the list is null and only the title is
			// printed.
			PrintParameters("Sample", (results as IExperimentSampleParameters)?.SampleParameters);
			var geometryParameters = results as IExperimentGeometryParameters;
			PrintParameters(geometryParameters?.GeometryTitle + ": " + results.Geometry?.Name, geometryParameters?.GeometryParameters);

			// printed[i] is the number of rows of zone i already written. It is also the row where
			// the next PrintRows call for that zone starts.
			var printed = new List<int>();
			foreach (ResultsZone zone in results)
			{
				Console.WriteLine();
				Console.WriteLine($"Zone \"{zone.Name}\": procedure {zone.ProcedureType}, ramp " +
					ProcedureFactoryGeneral.GetSubTypeNameStatic(zone.ProcedureType, zone.RampType) + $", {zone.Matrix.PointCount} points");
				Console.WriteLine(string.Join("\t", Columns(zone.Matrix).Select(HeaderOf)));
				printed.Add(PrintRows(zone.Matrix, 0));
			}

			if (results.InferredRunningState == RunningState.Running)
			{
				Console.WriteLine();
				Console.WriteLine("Following the live file until its run ends.");
				while (!document.RunEnded.WaitOne(200))
				{
					lock (results.Key)
					{
						for (int i = 0; i < results.Count; i++)
						{
							// An index equal to printed.Count is a zone added since the last pass.
							// It gets a name line with no column header and starts from row 0.
							if (i == printed.Count)
							{
								Console.WriteLine($"Zone \"{results[i].Name}\"");
								printed.Add(0);
							}
							printed[i] = PrintRows(results[i].Matrix, printed[i]);
						}
					}
				}
				Console.WriteLine("The run has ended.");
			}
			return 0;
		}

		private static void PrintParameters(string title, List<IParameterInformation> parameters)
		{
			Console.WriteLine(title);
			// A null list prints the title alone.
			foreach (IParameterInformation parameter in parameters ?? new List<IParameterInformation>())
			{
				// TrimEnd drops the trailing space left when Units is empty.
				Console.WriteLine($"  {parameter.Name}: {parameter.Value} {parameter.Units}".TrimEnd());
			}
		}

		/// <summary>
		/// The zone's default spreadsheet columns that it holds, then the calculated columns that
		/// are not hidden from the user.
		/// </summary>
		private static List<Guid> Columns(ResultsMatrix matrix)
		{
			var columns = matrix.Calculator.DefaultSpreadsheetVariables.Where(matrix.ContainsVariable).ToList();
			for (int i = 0; i < matrix.ColumnCount; i++)
			{
				Guid id = matrix.GetVariable(i);
				// A calculated column that is already among the defaults is skipped, so no column
				// is listed twice.
				if (matrix.IsCalculated(id) && !matrix.IsColumnHiddenFromUser(id) && !columns.Contains(id))
				{
					columns.Add(id);
				}
			}
			return columns;
		}

		private static string HeaderOf(Guid id)
		{
			Variable variable = VariablesManager.Instance.FindVariable(id);
			if (variable == null)
			{
				// A variable unknown to VariablesManager is headed by its GUID text.
				return id.ToString();
			}
			return string.IsNullOrEmpty(variable.Units) ? variable.Name : $"{variable.Name} ({variable.Units})";
		}

		private static int PrintRows(ResultsMatrix matrix, int from)
		{
			// The columns are worked out again on each call, so a live zone's rows follow its
			// current columns, not the header printed earlier.
			List<Guid> columns = Columns(matrix);
			for (int row = from; row < matrix.PointCount; row++)
			{
				// Values use six significant digits and the invariant culture; 1234.5678 prints as
				// 1234.57.
				Console.WriteLine(string.Join("\t", columns.Select(id => matrix.GetDouble(id, row).ToString("G6", CultureInfo.InvariantCulture))));
			}
			// The count returned is the row where the next call for this matrix begins.
			return matrix.PointCount;
		}

		/// <summary>
		/// A window that takes every UI request of the instrument and shows it until closed.
		/// </summary>
		private static int ShowRibbon(IInstrument instrument)
		{
			Application.EnableVisualStyles();
			var window = new Form { Text = "ElectroForce host", Width = 640, Height = 240 };
			object request;
			// Requests are taken until the instrument returns null. Only Control requests are
			// shown; any other object is dropped.
			while ((request = instrument.GetUIRequest()) != null)
			{
				if (request is Control control)
				{
					control.Dock = DockStyle.Top;
					window.Controls.Add(control);
				}
			}
			// Application.Run blocks until the window is closed.
			Application.Run(window);
			return 0;
		}
	}

	internal class ExampleHost : IVariablesApp, IDocViewApp, ICmdConsumer, IVariablesHandler, IVariablePreferences
	{
		/// <summary>
		/// The host serves as its own variables handler and variable preferences.
		/// </summary>
		public IVariablesHandler VariablesHandler => this;
		public IVariablePreferences VariablePreferences => this;
		public IAppDoc ActiveDoc { get; set; }

		public bool TweakMenuItem(MenuItemWrapper mi) => false;

		/// <summary>
		/// The host handles no command: each one is printed and false is returned.
		/// </summary>
		public bool HandleCmd(MenuItemWrapper mi)
		{
			Console.WriteLine("Host: no handler for " + mi.MenuCmd);
			return false;
		}
	}

	internal class ExampleDocument : IResultsDoc
	{
		public ExampleDocument(ResultsFile results)
		{
			Results = results;
		}

		public ResultsFile Results { get; }
		/// <summary>
		/// The event starts unset and is never reset. EndRun sets it whatever complete is, so the
		/// wait in Main ends on any EndRun call.
		/// </summary>
		public ManualResetEvent RunEnded { get; } = new ManualResetEvent(false);

		public void EndRun(bool complete)
		{
			RunEnded.Set();
		}
	}
}
