// Stand-in for the host application's framework: the results matrix of a zone and the calculator
// that fills its calculated columns (CalroVex.CommonComponents.ResultsHandler).
using System;
using System.Collections.Generic;
using System.IO;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.ResultsHandler
{
	/// <summary>
	/// Columns of values by variable id, one row a point. Calculated columns are filled by the
	/// zone's calculator, and again for a row whenever a raw value of that row is set.
	/// </summary>
	public class ResultsMatrix
	{
		private class Column
		{
			public Guid Id;
			public bool Calculated;
			public bool Hidden;
			public List<double> Values = new List<double>();
		}

		private readonly List<Column> columns = new List<Column>();
		private int pointCount;
		private ResultsMatrixCalculator calculator;

		internal ResultsMatrix(ResultsZone zone)
		{
			Zone = zone;
		}

		public ResultsZone Zone { get; }

		public ResultsMatrixCalculator Calculator => calculator ??= Zone.File.CreateCalculator(this);

		public int ColumnCount => columns.Count;

		public int PointCount
		{
			get { return pointCount; }
			set
			{
				foreach (Column column in columns)
				{
					resize(column, value);
				}
				pointCount = value;
			}
		}

		private static void resize(Column column, int count)
		{
			if (column.Values.Count > count)
			{
				column.Values.RemoveRange(count, column.Values.Count - count);
			}
			while (column.Values.Count < count)
			{
				column.Values.Add(double.NaN);
			}
		}

		public void AddPoint(int count = 1)
		{
			PointCount = pointCount + count;
		}

		public int AddVariable(Guid variableId)
		{
			return AddVariable(variableId, ResultsColumn.DefaultValueType.kRaw);
		}

		public int AddVariable(Guid variableId, ResultsColumn.DefaultValueType valueType)
		{
			int index = GetVariableIndex(variableId);
			if (index < 0)
			{
				var column = new Column { Id = variableId, Calculated = valueType == ResultsColumn.DefaultValueType.kCalculated };
				resize(column, pointCount);
				columns.Add(column);
				index = columns.Count - 1;
			}
			return index;
		}

		public int GetVariableIndex(Guid variableId) => columns.FindIndex(c => c.Id == variableId);

		public Guid GetVariable(int index) => columns[index].Id;

		public bool ContainsVariable(Guid variableId) => GetVariableIndex(variableId) >= 0;

		public bool IsCalculated(Guid variableId) => columns.Exists(c => c.Id == variableId && c.Calculated);

		public void SetColumnHiddenFromUser(Guid variableId, bool hidden)
		{
			columns[GetVariableIndex(variableId)].Hidden = hidden;
		}

		public bool IsColumnHiddenFromUser(Guid variableId) => columns.Exists(c => c.Id == variableId && c.Hidden);

		public void SetValue(int variableIndex, int point, double value, FromExperiment fromExperiment)
		{
			columns[variableIndex].Values[point] = value;
			if (columns.Exists(c => c.Calculated))
			{
				Calculator.CalculateRow(point);
			}
		}

		/// <summary>
		/// Sets a value of an existing column; a variable the matrix does not hold is ignored.
		/// </summary>
		public void SetValue(Guid variableId, int point, double value)
		{
			int index = GetVariableIndex(variableId);
			if (index >= 0)
			{
				columns[index].Values[point] = value;
			}
		}

		internal void SetCalculatedValue(int variableIndex, int point, double value)
		{
			columns[variableIndex].Values[point] = value;
		}

		/// <summary>
		/// 0 where the matrix holds no such variable: a channel the export lacks, such as the
		/// offset, reads as none.
		/// </summary>
		public double GetDouble(Guid variableId, int point)
		{
			int index = GetVariableIndex(variableId);
			return index < 0 ? 0 : columns[index].Values[point];
		}

		public double[] GetDoubles(Guid variableId, int start, int count, bool includeHidden)
		{
			int index = GetVariableIndex(variableId);
			return index < 0 ? new double[0] : columns[index].Values.GetRange(start, count).ToArray();
		}

		/// <summary>
		/// Adds each column that the calculator can work out from the columns here and the
		/// geometry, and fills it for every point.
		/// </summary>
		public void AddAvailableCalculatedVariables()
		{
			foreach (Guid variableId in Calculator.AvailableCalculatedVariables())
			{
				AddVariable(variableId, ResultsColumn.DefaultValueType.kCalculated);
			}
			Recalculate();
		}

		public void Recalculate()
		{
			for (int point = 0; point < pointCount; point++)
			{
				Calculator.CalculateRow(point);
			}
		}

		internal IEnumerable<int> CalculatedColumnIndices(IList<Guid> order)
		{
			foreach (Guid variableId in order)
			{
				int index = GetVariableIndex(variableId);
				if (index >= 0 && columns[index].Calculated)
				{
					yield return index;
				}
			}
		}

		internal void GeometryChanged(object sender, SingleEventArgs e)
		{
			if (columns.Exists(c => c.Calculated))
			{
				Calculator.GeometryChanged(sender, e);
			}
		}

		internal void FastWrite(BinaryWriter writer)
		{
			writer.Write(columns.Count);
			writer.Write(pointCount);
			foreach (Column column in columns)
			{
				writer.Write(column.Id.ToByteArray());
				writer.Write(column.Calculated);
				writer.Write(column.Hidden);
				foreach (double value in column.Values)
				{
					writer.Write(value);
				}
			}
		}

		internal void FastRead(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			pointCount = reader.ReadInt32();
			columns.Clear();
			for (int i = 0; i < count; i++)
			{
				var column = new Column { Id = new Guid(reader.ReadBytes(16)), Calculated = reader.ReadBoolean(), Hidden = reader.ReadBoolean() };
				for (int j = 0; j < pointCount; j++)
				{
					column.Values.Add(reader.ReadDouble());
				}
				columns.Add(column);
			}
		}
	}

	public delegate void ForwardCalculation(int variableIndex, int pointNumber);

	/// <summary>
	/// Works out calculated variables of one matrix. PopulateVariableMaps says which variables
	/// each result needs; CalcValue works out one value.
	/// </summary>
	public class ResultsMatrixCalculator
	{
		private readonly Dictionary<Guid, List<Guid>> requiredVariables = new Dictionary<Guid, List<Guid>>();
		private readonly HashSet<Guid> geometryDependent = new HashSet<Guid>();
		private List<Guid> calculationOrder;
		private bool initialized;

		public ResultsMatrixCalculator(ResultsMatrix matrix)
		{
			Matrix = matrix;
		}

		protected ResultsMatrix Matrix { get; }
		protected Dictionary<Guid, ForwardCalculation> ForwardCalculations { get; } = new Dictionary<Guid, ForwardCalculation>();
		protected List<Guid> StandardVariables { get; private set; } = new List<Guid>();
		protected ProcedureType ProcedureType { get; set; }
		protected int RampType { get; set; }

		public List<Guid> DefaultSpreadsheetVariables => GetDefaultSpreadsheetVariables();

		public void InitializeCalculations()
		{
			if (!initialized)
			{
				initialized = true;
				DoInitializeCalculations();
			}
		}

		/// <summary>
		/// Takes the zone's procedure and ramp type, then the standard variables.
		/// </summary>
		protected virtual void DoInitializeCalculations()
		{
			ProcedureType = Matrix.Zone.ProcedureType;
			RampType = Matrix.Zone.RampType;
			StandardVariables = new List<Guid>();
			InitializeStandardVariables();
		}

		protected virtual void InitializeStandardVariables()
		{
			StandardVariables.Add(VariableConstants.ExperimentTimeSeconds);
			StandardVariables.Add(VariableConstants.Temperature);
			StandardVariables.Add(VariableConstants.Frequency);
			StandardVariables.Add(VariableConstants.AngularFrequency);
			StandardVariables.Add(VariableConstants.Delta);
			StandardVariables.Add(VariableConstants.TanDelta);
		}

		protected void CheckProcedureAndRampTypeInitialized()
		{
			InitializeCalculations();
		}

		/// <summary>
		/// The host's own mapping: tan delta from the phase angle.
		/// </summary>
		protected virtual void PopulateVariableMaps()
		{
			PopulateVariablesRequiredBy(VariableConstants.TanDelta, VariableConstants.Delta);
		}

		protected void PopulateVariablesRequiredBy(Guid result, params Guid[] required)
		{
			requiredVariables[result] = new List<Guid>(required);
		}

		protected void PopulateVariablesRequiredBy(Guid result, ResultsFileMonitorableObjects monitored)
		{
			requiredVariables[result] = new List<Guid>();
			geometryDependent.Add(result);
		}

		protected virtual List<Guid> UnsuitableCalculatedVariables => new List<Guid>();

		protected virtual GraphAxisDefaultsCollection GetDefaultGraphVariables() => new GraphAxisDefaultsCollection();

		protected virtual List<Guid> GetDefaultSpreadsheetVariables() => new List<Guid>();

		public virtual List<Guid> AvailableGraphLegendIds => new List<Guid>();

		protected virtual void CalcValue(int variableIndex, int pointNumber)
		{
			double value = double.NaN;
			if (Matrix.GetVariable(variableIndex) == VariableConstants.TanDelta)
			{
				value = Math.Tan(Matrix.GetDouble(VariableConstants.Delta, pointNumber));
			}
			RegisterResult(variableIndex, pointNumber, value);
		}

		protected void RegisterResult(int variableIndex, int pointNumber, double value)
		{
			Matrix.SetCalculatedValue(variableIndex, pointNumber, value);
		}

		/// <summary>
		/// Every mapped variable that is not a raw column here, is not unsuitable, and whose
		/// inputs are raw columns, other such variables or the geometry; inputs come first.
		/// </summary>
		internal List<Guid> AvailableCalculatedVariables()
		{
			InitializeCalculations();
			List<Guid> unsuitable = UnsuitableCalculatedVariables;
			var order = new List<Guid>();
			bool added = true;
			while (added)
			{
				added = false;
				foreach (KeyValuePair<Guid, List<Guid>> map in requiredVariables)
				{
					Guid result = map.Key;
					if (order.Contains(result) || unsuitable.Contains(result)
						|| (Matrix.ContainsVariable(result) && !Matrix.IsCalculated(result))
						|| (geometryDependent.Contains(result) && Matrix.Zone.File.Geometry == null))
					{
						continue;
					}
					if (map.Value.TrueForAll(v => order.Contains(v) || (Matrix.ContainsVariable(v) && !Matrix.IsCalculated(v))))
					{
						order.Add(result);
						added = true;
					}
				}
			}
			calculationOrder = order;
			return order;
		}

		internal void CalculateRow(int point)
		{
			foreach (int index in Matrix.CalculatedColumnIndices(calculationOrder ?? AvailableCalculatedVariables()))
			{
				CalcValue(index, point);
			}
		}

		internal void GeometryChanged(object sender, SingleEventArgs e)
		{
			OnGeometryChanged(sender, e);
		}

		/// <summary>
		/// Works out every calculated column again.
		/// </summary>
		protected virtual void OnGeometryChanged(object sender, SingleEventArgs e)
		{
			Matrix.Recalculate();
		}
	}
}
