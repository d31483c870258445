// Stand-in for the host application's framework: CalroVex.CommonComponents.ResultsHandler (results
// files, zones, matrices and their calculators, samples, procedures, notifications), with the
// members that the plug-in and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.ResultsHandler
{
	public enum FromExperiment
	{
		False,
		True
	}

	public enum ResultsFileMonitorableObjects
	{
		Geometry
	}

	public enum ResultsFileNotificationCodes : ushort
	{
		GeneralFailure = 1,
		LiveFileChanged,
		MetadataCountParseError,
		LiveFlagParseError,
		PointCountParseError,
		PointCountDecreaseError
	}

	public enum dGraph
	{
		XScale,
		Y1Line1,
		Y2Line1
	}

	public enum AxisScaleTypes
	{
		Linear,
		Logarithmic
	}

	public class GraphAxisDefaultsCollection
	{
		public Dictionary<dGraph, List<Guid>> Variables { get; } = new Dictionary<dGraph, List<Guid>>();
		public Dictionary<dGraph, AxisScaleTypes> ScaleTypes { get; } = new Dictionary<dGraph, AxisScaleTypes>();

		public void AddVariable(dGraph axis, Guid variableId)
		{
			if (!Variables.ContainsKey(axis))
			{
				Variables[axis] = new List<Guid>();
			}
			Variables[axis].Add(variableId);
		}

		public void SetScaleType(dGraph axis, AxisScaleTypes scaleType)
		{
			ScaleTypes[axis] = scaleType;
		}
	}

	/// <summary>
	/// Notifications to the user, kept in Notifications.
	/// </summary>
	public static class MainAppNotify
	{
		public static List<string> Notifications { get; } = new List<string>();

		public static void NotifyDialog(NotificationLevel level, int code, string message)
		{
			add(level, code, message, null);
		}

		public static void NotifyNoDialog(NotificationLevel level, ushort code, string message, Exception exception = null)
		{
			add(level, code, message, exception);
		}

		private static void add(NotificationLevel level, int code, string message, Exception exception)
		{
			string text = $"{level} {code}: {message}" + (exception == null ? string.Empty : " " + exception.Message);
			lock (Notifications)
			{
				Notifications.Add(text);
			}
		}
	}

	public interface IParametersChange
	{
		event EventHandler ParametersChanged;
	}

	internal class ScalarPoolMonitor : IParametersChange
	{
		public ScalarPoolMonitor(IHasScalars owner)
		{
			owner.ScalarPool.Events.OnChanged += (s, e) => ParametersChanged?.Invoke(owner, EventArgs.Empty);
		}

		public event EventHandler ParametersChanged;
	}

	public interface IExperimentSampleParameters
	{
		List<IParameterInformation> SampleParameters { get; }
	}

	public interface IExperimentGeometryParameters
	{
		string GeometryTitle { get; }
		List<IParameterInformation> GeometryParameters { get; }
	}

	public interface IResultsDoc : IAppDoc
	{
		ResultsFile Results { get; }
		void EndRun(bool complete);
	}

	public interface IResultsFileLoader
	{
		ResultsFile LoadResultsFile(string filename, IFastSerializationLog log);
		event EventHandler<ProgressChangeEventArgs> LoadProgressChanged;
	}

	public interface IResultsFileSaver
	{
		bool SaveResultsFile(IResultsDoc document, string filename, IFastSerializationLog log);
	}

	public interface IResultsFileLoaderFactory
	{
		IResultsFileLoader CreateResultsFileLoader();
	}

	public interface IResultsFileSaverFactory
	{
		IResultsFileSaver CreateResultsFileSaver();
	}

	public interface IResultsFileFactory
	{
		ResultsFile CreateResultsFile();
		ResultsFile CreateResultsFile(short objectTypeId, out bool requiresInstrumentForResultsLoad, out InstrumentType instrumentType);
	}

	/// <summary>
	/// A procedure; the stand-in keeps only its instrument type.
	/// </summary>
	public class Procedure
	{
		private const short ObjectTypeId = 301;

		public InstrumentType InstrumentType { get; set; }

		public bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
		{
			var helper = new FastSerializationReadHelper2(ObjectTypeId, 1, reader, log, this);
			if (!helper.PreRead(out byte version, out int byteCount))
			{
				return false;
			}
			InstrumentType = (InstrumentType)reader.ReadInt32();
			helper.PostRead();
			return true;
		}

		public void FastWrite(BinaryWriter writer, object o)
		{
			var helper = new FastSerializationWriteHelper2(ObjectTypeId, 1, writer);
			helper.PreWrite();
			writer.Write((int)InstrumentType);
			helper.PostWrite();
		}
	}

	/// <summary>
	/// A sample: its name, operator, project, notes and file name, and the user's own scalars.
	/// </summary>
	public class Sample : IHasScalars, ICloneable
	{
		private static readonly Guid SampleBucket = new Guid("0F6B2C44-7E1A-4D3B-A8C5-19E2F4D6B702");
		private const short ObjectTypeId = 302;

		public object Key { get; } = new object();
		public ScalarPool ScalarPool { get; } = new ScalarPool(SampleBucket);
		public ScalarBucket UserScalars => ScalarPool.AddBucket(SampleScalarIds.UserScalars);

		public string Name
		{
			get { return ScalarPool[ScalarIds.Name].GetString(); }
			set { ScalarPool[ScalarIds.Name].SetValue(value); }
		}

		public string Notes
		{
			get { return ScalarPool[ScalarIds.Notes].GetString(); }
			set { ScalarPool[ScalarIds.Notes].SetValue(value); }
		}

		public string Operator
		{
			get { return ScalarPool[SampleScalarIds.SampleOperator].GetString(); }
			set { ScalarPool[SampleScalarIds.SampleOperator].SetValue(value); }
		}

		public string Project
		{
			get { return ScalarPool[SampleScalarIds.SampleProject].GetString(); }
			set { ScalarPool[SampleScalarIds.SampleProject].SetValue(value); }
		}

		public string FileName
		{
			get { return ScalarPool[SampleScalarIds.SampleFileName].GetString(); }
			set { ScalarPool[SampleScalarIds.SampleFileName].SetValue(value); }
		}

		public virtual bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
		{
			var helper = new FastSerializationReadHelper2(ObjectTypeId, 1, reader, log, this);
			if (!helper.PreRead(out byte version, out int byteCount))
			{
				return false;
			}
			ScalarPool.Clear();
			bool read = ScalarPool.FastRead(reader, log, o);
			helper.PostRead();
			return read;
		}

		public virtual void FastWrite(BinaryWriter writer, object o)
		{
			var helper = new FastSerializationWriteHelper2(ObjectTypeId, 1, writer);
			helper.PreWrite();
			ScalarPool.FastWrite(writer, o);
			helper.PostWrite();
		}

		protected void FastReadContentComplete()
		{
		}

		public virtual object Clone()
		{
			var clone = new Sample();
			clone.CopyFrom(this);
			return clone;
		}

		public virtual void CopyFrom(object o)
		{
			((Sample)o).ScalarPool.CopyScalarsTo(ScalarPool);
		}
	}

	public static class ProcedureFactoryGeneral
	{
		/// <summary>
		/// The ramp type's name under the procedure type, such as "Frequency" or "HoldStress".
		/// </summary>
		public static string GetSubTypeNameStatic(ProcedureType procedureType, int rampType)
		{
			switch (procedureType)
			{
				case ProcedureType.Advanced:
					return ((AdvancedRampType)rampType).ToString();
				case ProcedureType.ETensionOscillationTest:
					return ((ETensionRampType)rampType).ToString();
				case ProcedureType.ETensionTwoStepCreepTest:
					return ((TwoStepCreepRampType)rampType).ToString();
				default:
					return procedureType.ToString();
			}
		}
	}

	public class ResultsColumn
	{
		public enum DefaultValueType
		{
			kRaw,
			kCalculated
		}
	}

	/// <summary>
	/// A results file: zones of points, the geometry, the sample and the procedure.
	/// </summary>
	public class ResultsFile : IEnumerable<ResultsZone>, ICloneable, IDisposable
	{
		private const short ObjectTypeId = 300;
		private readonly List<ResultsZone> zones = new List<ResultsZone>();
		private IGeometry geometry;

		public object Key { get; } = new object();
		public InstrumentType InstrumentType { get; set; }
		public virtual InstrumentRange InstrumentRange => InstrumentRange.Standard;
		public virtual RunningState InferredRunningState => RunningState.Stopped;
		public Procedure Procedure { get; set; }
		public Sample Sample { get; set; }
		public DateTime RunDateTime { get; set; }

		/// <summary>
		/// The document that shows this file; the host sets it when it opens the document.
		/// </summary>
		public IResultsDoc Doc { get; set; }

		/// <summary>
		/// A change to the geometry's scalars is handed to every zone's calculator.
		/// </summary>
		public IGeometry Geometry
		{
			get { return geometry; }
			set
			{
				if (geometry is IHasScalars old)
				{
					old.ScalarPool.Events.OnChanged -= geometryChanged;
				}
				geometry = value;
				if (geometry is IHasScalars hasScalars)
				{
					hasScalars.ScalarPool.Events.OnChanged += geometryChanged;
				}
			}
		}

		private void geometryChanged(object sender, MultipleEventArgs e)
		{
			foreach (ResultsZone zone in zones)
			{
				zone.Matrix.GeometryChanged(sender, new SingleEventArgs());
			}
		}

		public int Count => zones.Count;

		public ResultsZone this[int index] => zones[index];

		public IEnumerator<ResultsZone> GetEnumerator() => zones.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public ResultsZone AddZone()
		{
			return InsertZone(Count, ProcedureType.Advanced);
		}

		public ResultsZone InsertZone(int index, ProcedureType procedureType)
		{
			var zone = new ResultsZone(this, procedureType);
			zones.Insert(index, zone);
			return zone;
		}

		public virtual ResultsMatrixCalculator CreateCalculator(ResultsMatrix matrix)
		{
			return new ResultsMatrixCalculator(matrix);
		}

		public void BackupObjects()
		{
		}

		public void CreateDefaultSample()
		{
			Sample = new RheologySample();
		}

		public virtual void CreateDefaultProcedure()
		{
			Procedure = new Procedure();
		}

		public static IParametersChange GetScalarPoolMonitor(IHasScalars owner)
		{
			return owner == null ? null : new ScalarPoolMonitor(owner);
		}

		#region FastSerialization

		/// <summary>
		/// Writes the run date, the zones (name, procedure and ramp type, columns and values),
		/// then the geometry, the sample and the procedure, each behind a flag that says it is there.
		/// </summary>
		public virtual void FastWrite(BinaryWriter writer, object o)
		{
			var helper = new FastSerializationWriteHelper2(ObjectTypeId, 1, writer);
			helper.PreWrite();
			writer.Write(RunDateTime.ToBinary());
			writer.Write(Count);
			foreach (ResultsZone zone in zones)
			{
				writer.Write(zone.Name ?? string.Empty);
				writer.Write((int)zone.ProcedureType);
				writer.Write(zone.RampType);
				zone.Matrix.FastWrite(writer);
			}
			writer.Write(Geometry is IVeryFastSerializable);
			(Geometry as IVeryFastSerializable)?.FastWrite(writer, o);
			writer.Write(Sample != null);
			Sample?.FastWrite(writer, o);
			writer.Write(Procedure != null);
			Procedure?.FastWrite(writer, o);
			helper.PostWrite();
		}

		public virtual bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
		{
			var helper = new FastSerializationReadHelper2(ObjectTypeId, 1, reader, log, this);
			if (!helper.PreRead(out byte version, out int byteCount))
			{
				return false;
			}
			RunDateTime = DateTime.FromBinary(reader.ReadInt64());
			zones.Clear();
			int zoneCount = reader.ReadInt32();
			for (int i = 0; i < zoneCount; i++)
			{
				string name = reader.ReadString();
				ResultsZone zone = InsertZone(Count, (ProcedureType)reader.ReadInt32());
				zone.Name = name;
				zone.RampType = reader.ReadInt32();
				zone.Matrix.FastRead(reader);
			}
			if (reader.ReadBoolean())
			{
				Geometry = LoadGeometry(peekTypeId(reader), reader, log, o);
			}
			if (reader.ReadBoolean())
			{
				Sample = LoadSample(peekTypeId(reader), reader, log, o);
			}
			if (reader.ReadBoolean())
			{
				LoadProcedure(peekTypeId(reader), reader, log, o);
			}
			helper.PostRead();
			return true;
		}

		private static short peekTypeId(BinaryReader reader)
		{
			short id = reader.ReadInt16();
			reader.BaseStream.Position -= sizeof(short);
			return id;
		}

		protected virtual IGeometry LoadGeometry(short objectTypeId, BinaryReader reader, IFastSerializationLog log, object o)
		{
			return null;
		}

		protected virtual Sample LoadSample(short objectTypeId, BinaryReader reader, IFastSerializationLog log, object o)
		{
			var sample = new Sample();
			sample.FastRead(reader, log, o);
			return sample;
		}

		protected virtual void LoadProcedure(short objectTypeId, BinaryReader reader, IFastSerializationLog log, object o)
		{
			Procedure = new Procedure();
			Procedure.FastRead(reader, log, o);
		}

		#endregion

		public virtual object Clone()
		{
			var clone = new ResultsFile();
			clone.CopyFrom(this);
			return clone;
		}

		/// <summary>
		/// Copies the other file's content through the binary format.
		/// </summary>
		public void CopyFrom(ResultsFile other)
		{
			using (var stream = new MemoryStream())
			{
				other.FastWrite(new BinaryWriter(stream), null);
				stream.Position = 0;
				FastRead(new BinaryReader(stream), null, null);
			}
			InstrumentType = other.InstrumentType;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool isDisposing)
		{
		}
	}

	/// <summary>
	/// A file that holds imported data; it does not load like a normal results file.
	/// </summary>
	public class ResultsFileDataImport : ResultsFile
	{
		private readonly InstrumentRange instrumentRange;

		public ResultsFileDataImport(InstrumentRange instrumentRange, InstrumentType instrumentType, short objectTypeId)
		{
			this.instrumentRange = instrumentRange;
			InstrumentType = instrumentType;
			ImportObjectTypeId = objectTypeId;
		}

		public override InstrumentRange InstrumentRange => instrumentRange;

		public short ImportObjectTypeId { get; }
	}

	public class ResultsZone
	{
		internal ResultsZone(ResultsFile file, ProcedureType procedureType)
		{
			File = file;
			ProcedureType = procedureType;
			Matrix = new ResultsMatrix(this);
		}

		public ResultsFile File { get; }
		public string Name { get; set; }
		public ProcedureType ProcedureType { get; set; }
		public int RampType { get; set; }
		public ResultsMatrix Matrix { get; }

		public void BackupPoints(int start, int count, bool notify)
		{
		}

		public void BackupPoint(int point)
		{
		}
	}
}
