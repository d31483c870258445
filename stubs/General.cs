// Stand-in for the host application's framework: CalroVex.CommonComponents.General (scalars,
// scalar pools and buckets, transactions and change events), with the members that the plug-in
// and the example call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using CalroVex.CommonComponents.General.FastSerialization;

namespace CalroVex.CommonComponents.General
{
	/// <summary>
	/// Argument checks that throw when they fail.
	/// </summary>
	public static class CheckParameter
	{
		public static void ForNull(object value, string message = null)
		{
			if (value == null)
			{
				throw new ArgumentNullException(message ?? "parameter");
			}
		}

		public static void ForEquality(int value, int expected, string message)
		{
			if (value != expected)
			{
				throw new ArgumentException(message ?? $"Expected {expected}, got {value}.");
			}
		}

		public static void ForAsFailure(object value, string message)
		{
			if (value == null)
			{
				throw new InvalidCastException(message ?? "Object is not of the expected type.");
			}
		}
	}

	public enum ValueStorageType
	{
		kDouble,
		kString,
		kShort,
		kInt,
		kBool
	}

	public class MultipleEventArgs : EventArgs
	{
	}

	public class SingleEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A typed value: short, int, double, bool or string. Changing it raises Changed.
	/// </summary>
	public class SuperValue
	{
		private object value;

		public SuperValue(ValueStorageType storageType)
		{
			StorageType = storageType;
			value = Convert(null);
		}

		public ValueStorageType StorageType { get; }

		internal event EventHandler Changed;

		public short GetShort() => (short)value;
		public int GetInt() => (int)value;
		public double GetDouble() => (double)value;
		public bool GetBool() => (bool)value;
		public string GetString() => (string)value;

		public void SetValue(short v) => Assign(v);
		public void SetValue(int v) => Assign(v);
		public void SetValue(double v) => Assign(v);
		public void SetValue(bool v) => Assign(v);
		public void SetValue(string v) => Assign(v);
		public void SetNumericValue(double v) => Assign(v);

		internal object RawValue
		{
			get { return value; }
			set { Assign(value); }
		}

		private void Assign(object v)
		{
			object converted = Convert(v);
			if (!Equals(converted, value))
			{
				value = converted;
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}

		private object Convert(object v)
		{
			switch (StorageType)
			{
				case ValueStorageType.kString:
					return v == null ? string.Empty : System.Convert.ToString(v, CultureInfo.InvariantCulture);
				case ValueStorageType.kShort:
					return System.Convert.ToInt16(v ?? 0, CultureInfo.InvariantCulture);
				case ValueStorageType.kInt:
					return System.Convert.ToInt32(v ?? 0, CultureInfo.InvariantCulture);
				case ValueStorageType.kBool:
					return System.Convert.ToBoolean(v ?? false, CultureInfo.InvariantCulture);
				default:
					return v == null ? double.NaN : System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
			}
		}

		public override string ToString()
		{
			return System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}

	public class Scalar : SuperValue
	{
		public Scalar(Guid id, ValueStorageType storageType)
			: base(storageType)
		{
			Id = id;
		}

		public Guid Id { get; }

		public void CopyFrom(Scalar other)
		{
			RawValue = other.RawValue;
		}
	}

	/// <summary>
	/// The definitions of the scalars the application knows: id, name, units and storage type.
	/// </summary>
	public class ScalarManager2
	{
		private readonly Dictionary<Guid, ScalarDefinition> definitions = new Dictionary<Guid, ScalarDefinition>();

		public static ScalarManager2 Instance { get; } = new ScalarManager2();

		internal class ScalarDefinition
		{
			public Guid Id;
			public string Name;
			public string Units;
			public ValueStorageType StorageType;
		}

		/// <summary>
		/// Reads &lt;Scalar Id="..." Name="..." Units="..." StorageType="kDouble"/&gt; elements.
		/// </summary>
		public void LoadFromResources(Stream stream)
		{
			var doc = new XmlDocument();
			doc.Load(stream);
			foreach (XmlElement e in doc.GetElementsByTagName("Scalar"))
			{
				Register(new Guid(e.GetAttribute("Id")), e.GetAttribute("Name"), e.GetAttribute("Units"),
					(ValueStorageType)Enum.Parse(typeof(ValueStorageType), e.GetAttribute("StorageType")));
			}
		}

		internal void Register(Guid id, string name, string units, ValueStorageType storageType)
		{
			definitions[id] = new ScalarDefinition { Id = id, Name = name, Units = units, StorageType = storageType };
		}

		internal ScalarDefinition Find(Guid id)
		{
			definitions.TryGetValue(id, out ScalarDefinition definition);
			return definition;
		}

		/// <summary>
		/// Gives the id of the displayable scalar of this name and units, defining it under id
		/// (or a new id) when there is none. Fails when it is defined with another storage type.
		/// </summary>
		public bool FindOrAppendDisplayable(string name, string units, ValueStorageType storageType, Guid id,
			out Guid generatedId, out string error)
		{
			error = string.Empty;
			foreach (ScalarDefinition definition in definitions.Values)
			{
				if (definition.Name == name && definition.Units == units)
				{
					generatedId = definition.Id;
					if (definition.StorageType != storageType)
					{
						error = $"Scalar {name} is already defined as {definition.StorageType}.";
						return false;
					}
					return true;
				}
			}

			generatedId = id == Guid.Empty ? Guid.NewGuid() : id;
			Register(generatedId, name, units, storageType);
			return true;
		}

		public Scalar Create(Guid id)
		{
			ScalarDefinition definition = Find(id);
			if (definition == null)
			{
				throw new KeyNotFoundException("No scalar is defined with id " + id);
			}
			return new Scalar(id, definition.StorageType);
		}
	}

	public static class ScalarBucketIdsInstrument
	{
		public static readonly Guid Geometry = new Guid("6a1e0f3c-1b7d-4a55-9a51-3c0d6e2b7a01");
		public static readonly Guid GeometryFactors = new Guid("6a1e0f3c-1b7d-4a55-9a51-3c0d6e2b7a02");
		public static readonly Guid GeometryDimensions = new Guid("6a1e0f3c-1b7d-4a55-9a51-3c0d6e2b7a03");
		public static readonly Guid GeometryMiscellaneous = new Guid("6a1e0f3c-1b7d-4a55-9a51-3c0d6e2b7a04");
	}

	/// <summary>
	/// Holds scalars by id. A scalar is created from its definition on first use, and a change to
	/// any of its values raises Events.OnChanged here and in the owning pool.
	/// </summary>
	public class ScalarBucket : IDisposable
	{
		private readonly Dictionary<Guid, Scalar> scalars = new Dictionary<Guid, Scalar>();
		private readonly ScalarPool pool;

		internal ScalarBucket(Guid id, ScalarBucket parent, ScalarPool pool)
		{
			Id = id;
			Parent = parent;
			this.pool = pool;
			Events = new TransactedEventsManager(this);
		}

		public Guid Id { get; }
		internal ScalarBucket Parent { get; }
		public List<Guid> Ids { get; } = new List<Guid>();
		public TransactedEventsManager Events { get; }

		public Scalar this[Guid id]
		{
			get
			{
				if (!scalars.TryGetValue(id, out Scalar scalar))
				{
					scalar = ScalarManager2.Instance.Create(id);
					Add(scalar);
				}
				return scalar;
			}
		}

		internal void Add(Scalar scalar)
		{
			scalars[scalar.Id] = scalar;
			Ids.Add(scalar.Id);
			scalar.Changed += (s, e) =>
			{
				var args = new MultipleEventArgs();
				Events.OnChanged?.Invoke(this, args);
				pool.RaiseChanged(this, args);
			};
		}

		internal Scalar Find(Guid id)
		{
			scalars.TryGetValue(id, out Scalar scalar);
			return scalar;
		}

		internal void Clear()
		{
			scalars.Clear();
			Ids.Clear();
		}

		public void Dispose()
		{
		}
	}

	public class ScalarBucketLocation
	{
		private readonly List<Guid> ids;

		internal ScalarBucketLocation(List<Guid> ids)
		{
			this.ids = ids;
		}

		public int Count => ids.Count;

		public Guid GetId(int index) => ids[index];
	}

	public class ScalarPool : IDisposable
	{
		private readonly List<ScalarBucket> children = new List<ScalarBucket>();

		public ScalarPool(Guid mainBucketId)
		{
			MainBucket = new ScalarBucket(mainBucketId, null, this);
			Events = new TransactedEventsManager(this);
		}

		public ScalarBucket MainBucket { get; }
		public TransactedEventsManager Events { get; }
		public ITransactionManager TransactionManager { get; set; }

		public Scalar this[Guid id] => MainBucket[id];

		internal void RaiseChanged(ScalarBucket bucket, MultipleEventArgs e)
		{
			Events.OnChanged?.Invoke(bucket, e);
		}

		public ScalarBucket AddBucket(Guid id)
		{
			return GetChildBucket(id) ?? AddChild(id, MainBucket);
		}

		private ScalarBucket AddChild(Guid id, ScalarBucket parent)
		{
			var bucket = new ScalarBucket(id, parent, this);
			children.Add(bucket);
			return bucket;
		}

		/// <summary>
		/// The scalar of this id in the main bucket or a child bucket, or null; nothing is created.
		/// </summary>
		internal Scalar Find(Guid id)
		{
			Scalar scalar = MainBucket.Find(id);
			foreach (ScalarBucket child in children)
			{
				scalar = scalar ?? child.Find(id);
			}
			return scalar;
		}

		public ScalarBucket GetChildBucket(Guid id)
		{
			return children.Find(b => b.Id == id);
		}

		public List<ScalarBucket> GetChildBuckets(ScalarBucket parent)
		{
			return children.FindAll(b => b.Parent == parent);
		}

		/// <summary>
		/// The ids of the buckets from the main bucket down to this one.
		/// </summary>
		public ScalarBucketLocation GetLocation(ScalarBucket bucket)
		{
			var ids = new List<Guid>();
			for (ScalarBucket b = bucket; b != null; b = b.Parent)
			{
				ids.Insert(0, b.Id);
			}
			return new ScalarBucketLocation(ids);
		}

		/// <summary>
		/// Removes every child bucket and every scalar of the main bucket.
		/// </summary>
		public void Clear()
		{
			children.Clear();
			MainBucket.Clear();
		}

		/// <summary>
		/// Sets each scalar of this pool into the bucket of the same id in target, so the target
		/// raises its change events.
		/// </summary>
		public void CopyScalarsTo(ScalarPool target)
		{
			copyBucket(MainBucket, target.MainBucket);
			foreach (ScalarBucket child in children)
			{
				copyBucket(child, target.AddBucket(child.Id));
			}
		}

		private static void copyBucket(ScalarBucket source, ScalarBucket target)
		{
			foreach (Guid id in source.Ids)
			{
				target[id].CopyFrom(source[id]);
			}
		}

		public void FastWrite(BinaryWriter writer, object o)
		{
			var helper = new FastSerializationWriteHelper2(ObjectTypeId, Version, writer);
			helper.PreWrite();
			writer.Write(children.Count);
			writeBucket(writer, MainBucket);
			foreach (ScalarBucket child in children)
			{
				writeBucket(writer, child);
			}
			helper.PostWrite();
		}

		private static void writeBucket(BinaryWriter writer, ScalarBucket bucket)
		{
			writer.Write(bucket.Id.ToByteArray());
			writer.Write(bucket.Ids.Count);
			foreach (Guid id in bucket.Ids)
			{
				Scalar scalar = bucket[id];
				ScalarManager2.ScalarDefinition definition = ScalarManager2.Instance.Find(id);
				writer.Write(id.ToByteArray());
				writer.Write(definition.Name);
				writer.Write(definition.Units);
				writer.Write((byte)scalar.StorageType);
				switch (scalar.StorageType)
				{
					case ValueStorageType.kString:
						writer.Write(scalar.GetString());
						break;
					case ValueStorageType.kBool:
						writer.Write(scalar.GetBool());
						break;
					default:
						writer.Write(System.Convert.ToDouble(scalar.RawValue));
						break;
				}
			}
		}

		/// <summary>
		/// Adds the stored buckets and scalars to this pool. A scalar whose id has no definition
		/// is defined from the stored name, units and storage type.
		/// </summary>
		public bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
		{
			var helper = new FastSerializationReadHelper2(ObjectTypeId, Version, reader, log, this);
			if (!helper.PreRead(out byte version, out int byteCount))
			{
				return false;
			}
			int childCount = reader.ReadInt32();
			readBucket(reader, MainBucket);
			for (int i = 0; i < childCount; i++)
			{
				readBucket(reader, null);
			}
			helper.PostRead();
			return true;
		}

		private void readBucket(BinaryReader reader, ScalarBucket bucket)
		{
			Guid bucketId = new Guid(reader.ReadBytes(16));
			bucket = bucket ?? AddBucket(bucketId);
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				Guid id = new Guid(reader.ReadBytes(16));
				string name = reader.ReadString();
				string units = reader.ReadString();
				var storageType = (ValueStorageType)reader.ReadByte();
				object value = storageType == ValueStorageType.kString ? reader.ReadString()
					: storageType == ValueStorageType.kBool ? (object)reader.ReadBoolean() : reader.ReadDouble();
				if (ScalarManager2.Instance.Find(id) == null)
				{
					ScalarManager2.Instance.Register(id, name, units, storageType);
				}
				bucket[id].RawValue = value;
			}
		}

		private const short ObjectTypeId = 100;
		private const byte Version = 1;

		public void Dispose()
		{
		}
	}

	public interface IHasScalars
	{
		ScalarPool ScalarPool { get; }
	}

	public interface IVersionable
	{
		byte Version { get; }
	}

	public interface IVeryFastSerializable
	{
		bool FastRead(BinaryReader reader, IFastSerializationLog log, object o);
		void FastWrite(BinaryWriter writer, object o);
	}

	public interface ITransactionable
	{
	}

	public interface ITransactionManager
	{
		object Key { get; }
		bool TransactionActive { get; }
		event EventHandler OnStartTransaction;
		event EventHandler OnEndTransaction;
		int StartTransaction();
		int StartTransaction(bool exceptionOnTimeOut, int milliSeconds);
		int EndTransaction();
	}

	/// <summary>
	/// Counts nested transactions and raises OnStartTransaction and OnEndTransaction at the
	/// outermost ones.
	/// </summary>
	public class TransactionManager : ITransactionManager
	{
		private int depth;

		public object Key { get; } = new object();
		public bool TransactionActive => depth > 0;
		public event EventHandler OnStartTransaction;
		public event EventHandler OnEndTransaction;

		public int StartTransaction()
		{
			if (depth++ == 0)
			{
				OnStartTransaction?.Invoke(this, EventArgs.Empty);
			}
			return depth;
		}

		public int StartTransaction(bool exceptionOnTimeOut, int milliSeconds)
		{
			return StartTransaction();
		}

		public int EndTransaction()
		{
			if (depth > 0 && --depth == 0)
			{
				OnEndTransaction?.Invoke(this, EventArgs.Empty);
			}
			return depth;
		}
	}

	/// <summary>
	/// Change events of one object. Events are raised at once, also inside a transaction.
	/// </summary>
	public class TransactedEventsManager
	{
		public EventHandler<MultipleEventArgs> OnChanged;

		public TransactedEventsManager(object owner)
		{
		}

		public bool TransactionActive { get; private set; }

		public void StartTransaction()
		{
			TransactionActive = true;
		}

		public void EndTransaction()
		{
			TransactionActive = false;
		}
	}

	/// <summary>
	/// A transaction on an object of the results; plain, it groups nothing.
	/// </summary>
	public sealed class Transaction : IDisposable
	{
		public static Transaction On(object target)
		{
			return new Transaction();
		}

		public void Dispose()
		{
		}
	}
}

namespace CalroVex.CommonComponents.General.FileExport
{
	public enum FileExportDetails
	{
		Minimal,
		Excluded
	}

	public enum TextColumnSeparator
	{
		Tab,
		Comma
	}
}
