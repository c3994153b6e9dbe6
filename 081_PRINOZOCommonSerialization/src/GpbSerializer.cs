/*
 * Reads and writes T with the static protobuf-net Serializer; only Deserialize takes the shared
 * lock from GpbLockObjectProvider.
 */
using System.IO;

using ProtoBuf;

namespace PRINOZO.Common.Serialization
{
	public class GpbSerializer<T> : ISerializer<T>
	{
		public void Serialize(T instanceToSerialize, Stream target)
		{
			Serializer.Serialize(target, instanceToSerialize);
		}

		public T Deserialize(Stream source)
		{
			lock (GpbLockObjectProvider.LockObject)
			{
				return Serializer.Deserialize<T>(source);
			}
		}
	}
}
