/*
 * Protobuf-based strategy: every GetSerializer call builds a new VersionTolerantGpbSerializer from
 * the given supported types, and Common shares one strategy instance.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization
{
	public class GpbSerializationStrategy
		: ISerializationStrategy
	{
		private static GpbSerializationStrategy _common;

		public static ISerializationStrategy Common { get { return ThreadSafe.LazyInit(ref _common); } }

		public ISerializer<T> GetSerializer<T>(IEnumerable<Type> supportedTypes) where T : class
		{
			return new VersionTolerantGpbSerializer<T>(supportedTypes);
		}
	}
}
