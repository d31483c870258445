// Stand-in for the host application's framework: CalroVex.CommonComponents.General.FastSerialization,
// the framing of the host's binary results format, with the members that the plug-in and the
// example call.
using System;
using System.Collections.Generic;
using System.IO;

namespace CalroVex.CommonComponents.General.FastSerialization
{
	public enum FastSerializationLogEventType
	{
		Error
	}

	public interface IFastSerializationLog
	{
		void Add(string message, FastSerializationLogEventType eventType, object source);
	}

	/// <summary>
	/// A log that keeps its entries in memory.
	/// </summary>
	public class FastSerializationLog : IFastSerializationLog
	{
		public List<string> Entries { get; } = new List<string>();

		public void Add(string message, FastSerializationLogEventType eventType, object source)
		{
			Entries.Add(eventType + ": " + message);
		}
	}

	public delegate bool FastReadContentHandler(BinaryReader reader, IFastSerializationLog log, byte version,
		int byteCount, object o);

	/// <summary>
	/// Writes the type id, the version and the byte length of the content before the content.
	/// </summary>
	public class FastSerializationWriteHelper2
	{
		private readonly short objectTypeId;
		private readonly byte version;
		private readonly BinaryWriter writer;
		private long lengthPosition;

		public FastSerializationWriteHelper2(short objectTypeId, byte version, BinaryWriter writer)
		{
			this.objectTypeId = objectTypeId;
			this.version = version;
			this.writer = writer;
		}

		public void PreWrite()
		{
			writer.Write(objectTypeId);
			writer.Write(version);
			writer.Flush();
			lengthPosition = writer.BaseStream.Position;
			writer.Write(0);
		}

		public void PostWrite()
		{
			writer.Flush();
			long end = writer.BaseStream.Position;
			writer.BaseStream.Position = lengthPosition;
			writer.Write((int)(end - lengthPosition - sizeof(int)));
			writer.Flush();
			writer.BaseStream.Position = end;
		}
	}

	/// <summary>
	/// Reads and checks the header that FastSerializationWriteHelper2 writes. Content of another
	/// type id or of a newer version is skipped and logged.
	/// </summary>
	public class FastSerializationReadHelper2
	{
		private readonly short objectTypeId;
		private readonly byte version;
		private readonly BinaryReader reader;
		private readonly IFastSerializationLog log;
		private readonly object owner;
		private long end;

		public FastSerializationReadHelper2(short objectTypeId, byte version, BinaryReader reader,
			IFastSerializationLog log, object owner)
		{
			this.objectTypeId = objectTypeId;
			this.version = version;
			this.reader = reader;
			this.log = log;
			this.owner = owner;
		}

		public bool PreRead(out byte storedVersion, out int byteCount)
		{
			short storedId = reader.ReadInt16();
			storedVersion = reader.ReadByte();
			byteCount = reader.ReadInt32();
			end = reader.BaseStream.Position + byteCount;

			string error = null;
			if (storedId != objectTypeId)
			{
				error = $"Expected object type {objectTypeId}, found {storedId}; {byteCount} bytes skipped.";
			}
			else if (storedVersion > version)
			{
				error = $"Object type {objectTypeId} has version {storedVersion}, newer than {version}; {byteCount} bytes skipped.";
			}

			if (error != null)
			{
				log?.Add(error, FastSerializationLogEventType.Error, owner);
				reader.BaseStream.Position = Math.Min(end, reader.BaseStream.Length);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Moves past any content that was not read.
		/// </summary>
		public void PostRead()
		{
			reader.BaseStream.Position = end;
		}
	}

	public class FastSerializationReadHelper
	{
		private readonly short objectTypeId;
		private readonly byte version;
		private readonly FastReadContentHandler handler;

		public FastSerializationReadHelper(short objectTypeId, byte version, FastReadContentHandler handler)
		{
			this.objectTypeId = objectTypeId;
			this.version = version;
			this.handler = handler;
		}

		public bool Read(BinaryReader reader, IFastSerializationLog log, object o)
		{
			var helper = new FastSerializationReadHelper2(objectTypeId, version, reader, log, o);
			if (!helper.PreRead(out byte storedVersion, out int byteCount))
			{
				return false;
			}
			bool result = handler(reader, log, storedVersion, byteCount, o);
			helper.PostRead();
			return result;
		}
	}
}
