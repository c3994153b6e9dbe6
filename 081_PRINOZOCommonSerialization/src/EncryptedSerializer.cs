/*
 * Adds encryption to any other serializer. Serialize lets the wrapped serializer write to memory,
 * then writes those bytes through the stream DataEncryptor.Encrypt opens on the target.
 * Deserialize hands the wrapped serializer the stream returned by DataEncryptor.Decrypt.
 */
using System;
using System.IO;

using PRINOZO.Common.Encryption;

namespace PRINOZO.Common.Serialization
{
	public class EncryptedSerializer<T> : ISerializer<T>
	{
		private const EncryptionType DefaultEncryptionType = EncryptionType.Aes256;

		private readonly EncryptionType _encryptionMode;

		protected readonly string Password;
		protected readonly ISerializer<T> WrappedSerializer;

		public EncryptedSerializer(ISerializer<T> wrappedSerializer, string password = null, EncryptionType? encryptionMode = null)
		{
			// A null mode falls back to Aes256; only Serialize passes the mode on, since Decrypt
			// receives just the password.
			_encryptionMode = encryptionMode ?? DefaultEncryptionType;
			Password = password;
			WrappedSerializer = wrappedSerializer;
		}

		public void Serialize(T instanceToSerialize, Stream target)
		{
			using (var innerSerialization = new MemoryStream())
			{
				WrappedSerializer.Serialize(instanceToSerialize, innerSerialization);
				// The rewind is required: after Serialize the position sits at the end, and Read
				// would return zero bytes.
				innerSerialization.Seek(0, SeekOrigin.Begin);
				using (var encryptedStream = DataEncryptor.Encrypt(target, _encryptionMode, Password))
				{
					var bytes = new Byte[innerSerialization.Length];
					var bytesRead = innerSerialization.Read(bytes, 0, (int)innerSerialization.Length);
					encryptedStream.Write(bytes, 0, bytesRead);
				}
			}
		}

		public T Deserialize(Stream source)
		{
			using (var decryptedStream = DataEncryptor.Decrypt(source, Password))
			{
				return WrappedSerializer.Deserialize(decryptedStream);
			}
		}
	}
}
