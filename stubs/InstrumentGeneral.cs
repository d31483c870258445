// Stand-in for the host application's framework: CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral
// (instruments, procedure and ramp types, geometry types), with the members that the plug-in and
// the example call.
using System;
using System.Collections.Generic;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral
{
	public enum InstrumentType
	{
		Rheometry,
		ElectroForce
	}

	public enum InstrumentRange
	{
		Standard,
		ElectroForce
	}

	public enum ProcedureType
	{
		Advanced,
		ConstFreqOscTest,
		ETensionOscillationTest,
		ETensionTwoStepCreepTest
	}

	public enum AdvancedRampType
	{
		Unknown,
		Time,
		Temperature,
		Frequency
	}

	public enum ETensionRampType
	{
		LogFrequency,
		LogStrainAmplitude
	}

	public enum TwoStepCreepRampType
	{
		Standard,
		HoldStress
	}

	public enum EnvironmentalRampType
	{
		GeneralChamberRampTo,
		GeneralChamberRampWith
	}

	public enum RunState
	{
		LoadingSample
	}

	public enum RunningState
	{
		Stopped,
		Running
	}

	public enum GeometryCalcType
	{
		Constant,
		Linear
	}

	public enum GeometryType
	{
		ElectroForceClamp
	}

	public class NewResultsEventArgs : EventArgs
	{
	}

	public class RunStateEventArgs : EventArgs
	{
	}

	public interface IGeometry
	{
		string Name { get; }
	}

	public interface IProcedureFactory
	{
	}

	public interface IInstrument
	{
		string Name { get; }
		InstrumentType InstrumentType { get; }
		object GetUIRequest();
		ResultsFile CreateExperiment();
	}

	public interface IInstrumentFactory
	{
		IInstrument CreateInstrument(INST_ACCESS instAccess);
	}

	public interface IInstrumentProcedure
	{
	}

	public interface IInstrumentClamps
	{
	}

	public interface IInstrumentDataImportSupport
	{
		List<Guid> AllowedVariablesForImport { get; }
		ResultsFile CreateResultsFileForImport();
		void SetProcedureAndRampTypeForImport(ResultsZone step, List<Guid> variables);
	}
}
