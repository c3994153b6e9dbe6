/*
 * Adds file, string and byte-array entry points to any ISerializer<T>, each wrapping its source or
 * target in a stream that is disposed before returning. The file variants resolve paths through
 * IDirectoryService and fall back to DirectoryService.Common.
 */
using System.IO;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization
{
	public static class SerializerExtensions
	{
		/// <summary>
		/// Goes through CreateFile, which with the default service replaces any existing file.
		/// </summary>
		public static void SerializeToFile<T>(this ISerializer<T> serializer, T instanceToSerialize, string filePath, IDirectoryService directoryService = null)
		{
			directoryService = directoryService ?? PRINOZO.Common.Serialization.DirectoryService.Common;
			using (var file = directoryService.CreateFile(filePath))
			{
				serializer.Serialize(instanceToSerialize, file);
			}
		}

		public static T DeserializeFromFile<T>(this ISerializer<T> serializer, string filePath, IDirectoryService directoryService = null)
		{
			directoryService = directoryService ?? PRINOZO.Common.Serialization.DirectoryService.Common;
			using (var file = directoryService.OpenReadFile(filePath))
			{
				return serializer.Deserialize(file);
			}
		}

		/// <summary>
		/// The bytes are decoded as UTF-8, so the result is only meaningful for text formats;
		/// binary output such as protobuf belongs in SerializeToBytes.
		/// </summary>
		public static string SerializeToString<T>(this ISerializer<T> serializer, T instanceToSerialize)
		{
			using (var writer = new MemoryStream())
			{
				serializer.Serialize(instanceToSerialize, writer);
				return writer.ResetPosition().Utf8ToString();
			}			
		}

		public static T DeserializeFromString<T>(this ISerializer<T> serializer, string stringToDeserialize)
		{
			using (var reader = new MemoryStream(stringToDeserialize.GetUtf8Bytes()))
			{
				return serializer.Deserialize(reader);
			}
		}

		public static byte[] SerializeToBytes<T>(this ISerializer<T> serializer, T instanceToSerialize)
		{
			using (var writer = new MemoryStream())
			{
				serializer.Serialize(instanceToSerialize, writer);
				// ToArray copies the whole buffer regardless of the current position, so no rewind
				// is needed here.
				return writer.ToArray();
			}
		}

		public static T DeserializeFromBytes<T>(this ISerializer<T> serializer, byte[] bytesToDeserialize)
		{
			using (var reader = new MemoryStream(bytesToDeserialize))
			{
				return serializer.Deserialize(reader);
			}
		}

		/// <summary>
		/// An already encrypted serializer is returned as is, so calling this twice never encrypts
		/// twice. A new wrapper gets no password and the default mode.
		/// </summary>
		public static ISerializer<T> WithEncryption<T>(this ISerializer<T> serializer)
		{
			return serializer is EncryptedSerializer<T> ? serializer : new EncryptedSerializer<T>(serializer);
		}
	}
}
