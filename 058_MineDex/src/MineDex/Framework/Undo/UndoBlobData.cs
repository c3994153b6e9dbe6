using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Base class for the blob item module this stores serialization data for each tracked
	/// <see cref="IUndoItem"/>.
	/// </summary>
	public class UndoBlobData : CollectionBase
	{
		/// <summary>
		/// Add an item ot the data collection.
		/// </summary>
		/// <param name="item"><see cref="UndoBlobDataItem"/></param>
		public void Add(UndoBlobDataItem item)
		{
			((IList)this).Add(item);
		}

		/// <summary>
		/// Serialize the the blob data items into a byte array.
		/// </summary>
		public byte[] SerializeToBytes()
		{
			// The blob layout is an Int32 item count followed by each item written one after
			// another on the same stream, and Deserialize reads it back in that order.
			using (var stream = new MemoryStream())
			{
				using (var binaryWriter = new BinaryWriter(stream))
				{
					// write how many items are in the list
					binaryWriter.Write(Count);			// number of items

					// serialize each item one after the other
					foreach (UndoBlobDataItem item in this)
					{
						item.Serialize(stream);
					}
				}
				// GetBuffer returns the whole internal buffer, so the array can be longer than the
				// bytes written; readers rely on the leading count, and byte comparisons see the
				// padding as well.
				return stream.GetBuffer();
			}
		}

		/// <summary>
		/// Deserialize a the blob data items from a stream
		/// </summary>
		/// <param name="stream">The stream to deserialize from</param>
		/// <returns>UndoBlobData</returns>
		public static UndoBlobData Deserialize(Stream stream)
		{
			// Disposing this reader also disposes the stream it wraps.
			using (var binaryReader = new BinaryReader(stream))
			{
				var result = new UndoBlobData();

				// get how many items are in the list
				int numberOfItems = binaryReader.ReadInt32();

				for (int i = 0; i < numberOfItems; i++)
				{
					// Each item reads from the same stream directly, so the count above has to
					// agree with the number of items that were written.
					result.Add(UndoBlobDataItem.Deserialize(stream));
				}

				return result;
			}
		}
	}
}
