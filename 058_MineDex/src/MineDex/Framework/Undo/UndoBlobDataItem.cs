using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Discrete undo blob data item i.e. dataBlob plus the uuid.
	/// </summary>
	public readonly struct UndoBlobDataItem
	{
		/// <summary>
		/// The unique object instanced ID of the item.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public Guid UniqueObjectInstanceID
		{
			get;
		}

		/// <summary>
		/// The data blob state for the item.
		/// </summary>
		[Obfuscation(Exclude = true)]
		public byte[] Data
		{
			get;
		}

		/// <summary>
		/// Context aware constructor.
		/// </summary>
		/// <param name="uniqueObjectInstanceID">unique object id</param>
		/// <param name="data">related data</param>
		internal UndoBlobDataItem(Guid uniqueObjectInstanceID, byte[] data)
		{
			UniqueObjectInstanceID = uniqueObjectInstanceID;
			Data = data;
		}

		/// <summary>
		/// Serialise whole blob object into a stream.
		/// </summary>
		/// <param name="stream"><see cref="Stream"/> reference.</param>
		public void Serialize(Stream stream)
		{
			// leaveOpen is true so the caller's stream stays usable for the next item after this
			// writer is disposed.
			using (var writer = new BinaryWriter(stream, Encoding.Default, true))
			{
				// write byte array length
				writer.Write(Data?.Length ?? 0);

				// write the data blob
				if (Data != null)
				{
					writer.Write(Data, 0, Data.Length);
				}

				// write the object unique id
				var id = UniqueObjectInstanceID.ToByteArray();
				// The id carries its own length prefix; a Guid gives 16 bytes, so an item with a
				// 10 byte blob takes 4 + 10 + 4 + 16 = 34 bytes.
				writer.Write(id.Length);
				writer.Write(id, 0, id.Length);
			}
		}

		/// <summary>
		/// Deserialise a blob data item from a stream.
		/// </summary>
		/// <param name="stream"><see cref="Stream"/> reference.</param>
		/// <returns>Newly created instance.</returns>
		public static UndoBlobDataItem Deserialize(Stream stream)
		{
			using (var reader = new BinaryReader(stream, Encoding.Default, true))
			{
				// Fields are read in the same order Serialize writes them: blob length, blob, id
				// length, id.
				int dataLength = reader.ReadInt32();
				var data = reader.ReadBytes(dataLength);
				int idLength = reader.ReadInt32();
				var id = reader.ReadBytes(idLength);
				// The Guid constructor throws unless exactly 16 id bytes were read, so a truncated
				// stream fails here.
				return new UndoBlobDataItem(new Guid(id), data);
			}
		}
	}
}
