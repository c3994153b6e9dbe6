/*
 * Holds the single object that GpbSerializer.Deserialize locks on, so protobuf deserializations in
 * this program run one at a time.
 */
using System;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization
{
	internal static class GpbLockObjectProvider
	{
		#region Singleton

		private static Object _lockObject;
		public static Object LockObject { get { return ThreadSafe.LazyInit(ref _lockObject); } }

		#endregion Singleton
	}
}
