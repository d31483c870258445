/*
 * Tests the ElectroForce instrument created offline through InstrumentFactory. It covers the
 * variables that can be found once the instrument exists, the experiment and import files it
 * creates, how imported variables pick a procedure and ramp type, the menu items it hides, the
 * geometry-mode commands it handles and the ribbon it hands out. The geometry-mode test reaches
 * the active document through the static MainApp.App. Test parallelization is turned off for the
 * assembly, so no two tests run at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CalroVex.CommonComponents.InstrumentElectroForce;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Instruments;
using CalroVex.Utils;
using Divelements.SandRibbon;
using Xunit;

namespace InstrumentElectroForce.Tests
{
	public class InstrumentTests
	{
		/// <summary>
		/// Host supplies the active document that the instrument's commands act on; its own command
		/// hooks decline every item.
		/// </summary>
		private class Host : IDocViewApp, ICmdConsumer
		{
			public IAppDoc ActiveDoc { get; set; }
			public bool TweakMenuItem(MenuItemWrapper mi) => false;
			public bool HandleCmd(MenuItemWrapper mi) => false;
		}

		/// <summary>
		/// Doc only carries the results, and its EndRun does nothing.
		/// </summary>
		private class Doc : IResultsDoc
		{
			public ResultsFile Results { get; set; }
			public void EndRun(bool complete)
			{
			}
		}

		/// <summary>
		/// Each call builds a new offline instrument, so no instrument state carries from one
		/// assertion to the next.
		/// </summary>
		private static CalroVex.CommonComponents.InstrumentElectroForce.InstrumentElectroForce Create() =>
			(CalroVex.CommonComponents.InstrumentElectroForce.InstrumentElectroForce)new InstrumentFactory().CreateInstrument(INST_ACCESS.Offline);

		[Fact]
		public void FactoryGivesTheOfflineInstrumentWithItsVariables()
		{
			var instrument = Create();

			Assert.False(instrument.IsOnline);
			Assert.Equal(InstrumentType.ElectroForce, instrument.InstrumentType);
			Assert.Equal("Offset", VariablesManager.Instance.FindVariable(ElectroForceVariableConstants.Offset).Name);
		}

		[Fact]
		public void ExperimentHasClampGeometryProcedureAndDefaultSample()
		{
			ResultsFile experiment = Create().CreateExperiment();

			Assert.IsType<ElectroForceClampGeometry>(experiment.Geometry);
			Assert.NotNull(experiment.Procedure);
			Assert.IsAssignableFrom<RheologySample>(experiment.Sample);
		}

		[Fact]
		public void ImportFileIsTaggedAsElectroForce()
		{
			IInstrumentDataImportSupport import = Create();

			var file = (ResultsFileDataImport)import.CreateResultsFileForImport();

			Assert.Contains(RheologyVariableConstants.OscForce, import.AllowedVariablesForImport);
			Assert.Equal(InstrumentRange.ElectroForce, file.InstrumentRange);
			Assert.Equal(InstrumentType.ElectroForce, file.InstrumentType);
			Assert.Equal((short)ObjectTypeIds.ResultsFileELFImport, file.ImportObjectTypeId);
		}

		/// <summary>
		/// The cases expect log frequency when Frequency is present, log strain amplitude for
		/// EPrime with Compliance, and the standard creep ramp for Compliance alone.
		/// ExtensionalCompliance with Modulus gives hold stress. The last case passes no variables
		/// and expects the oscillation test with the log-frequency ramp.
		/// </summary>
		[Theory]
		[InlineData(ProcedureType.ETensionOscillationTest, (int)ETensionRampType.LogFrequency, "GPrime", "Frequency")]
		[InlineData(ProcedureType.ETensionOscillationTest, (int)ETensionRampType.LogStrainAmplitude, "EPrime", "Compliance")]
		[InlineData(ProcedureType.ETensionTwoStepCreepTest, (int)TwoStepCreepRampType.Standard, "Compliance")]
		[InlineData(ProcedureType.ETensionTwoStepCreepTest, (int)TwoStepCreepRampType.HoldStress, "ExtensionalCompliance", "Modulus")]
		[InlineData(ProcedureType.ETensionOscillationTest, (int)ETensionRampType.LogFrequency)]
		public void ImportedVariablesChooseProcedureAndRampType(ProcedureType procedure, int ramp, params string[] variables)
		{
			ResultsZone zone = new ResultsFile().AddZone();
			// Each name is read as a public static field of VariableConstants. A misspelt name
			// gives a null field, and the test then throws instead of failing an assert.
			List<Guid> ids = variables.Select(v => (Guid)typeof(VariableConstants).GetField(v).GetValue(null)).ToList();

			Create().SetProcedureAndRampTypeForImport(zone, ids);

			Assert.Equal(procedure, zone.ProcedureType);
			Assert.Equal(ramp, zone.RampType);
		}

		[Fact]
		public void MenuTweakHidesTheUnsupportedChunks()
		{
			// The instrument must disable and hide GeometryChunk and return true. Open must be
			// left enabled and visible, with false returned. Each call uses a new instrument.
			var chunk = new MenuItemWrapper("GeometryChunk");
			var other = new MenuItemWrapper("Open");

			Assert.True(Create().TweakMenuItem(chunk));
			Assert.False(Create().TweakMenuItem(other));

			Assert.False(chunk.Enabled || chunk.Visible);
			Assert.True(other.Enabled && other.Visible);
		}

		[Fact]
		public void GeometryModeCommandsSetTheEquationSetOfElectroForceResults()
		{
			ResultsFileELF file = ExportFiles.LoadTension();
			var host = new Host { ActiveDoc = new Doc { Results = file } };
			// The instrument finds the active document through MainApp.App, so the host is set
			// before any command is sent.
			MainApp.App = host;
			var instrument = Create();

			Assert.True(instrument.HandleCmd(new MenuItemWrapper(ElectroForceCmdMenu.GeomModeQ800)));
			Assert.Equal(ClampEquationSetEnum.Q800, ((ElectroForceClampGeometry)file.Geometry).ClampEquationSet);
			Assert.True(instrument.HandleCmd(new MenuItemWrapper(ElectroForceCmdMenu.GeomModeElectroForce)));
			Assert.Equal(ClampEquationSetEnum.ElectroForce, ((ElectroForceClampGeometry)file.Geometry).ClampEquationSet);

			// Both an unknown command and a known one with no active document are declined with
			// false.
			Assert.False(instrument.HandleCmd(new MenuItemWrapper("Open")));
			host.ActiveDoc = null;
			Assert.False(instrument.HandleCmd(new MenuItemWrapper(ElectroForceCmdMenu.GeomModeQ800)));
		}

		[Fact]
		public void UiRequestHandsOverTheRibbonOnceThenNull()
		{
			var instrument = Create();
			var window = new Form();

			// The ribbon is added to the test's own form, so disposing that window at the end
			// disposes the ribbon with it.
			var ribbon = instrument.GetUIRequest() as Ribbon;
			window.Controls.Add(ribbon);

			Assert.Equal("&Home", ribbon.Controls.OfType<RibbonTab>().Single().Text);
			// A second request returns null. The first ribbon must stay undisposed, and no
			// ElectroforceRibbon form may be left open.
			Assert.Null(instrument.GetUIRequest());
			Assert.False(ribbon.IsDisposed);
			Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is ElectroforceRibbon);
			window.Dispose();
		}
	}
}
