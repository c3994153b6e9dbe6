/*
 * JSON strategy: each GetSerializer call returns a new VersionTolerantJsonSerializer carrying this
 * strategy's prettyPrint choice.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization
{
    public class JsonSerializationStrategy : ISerializationStrategy
    {
        private readonly Boolean _prettyPrint;

		private static JsonSerializationStrategy _common;

		/// <summary>
		/// The shared instance always indents its output; construct a separate strategy with false
		/// for compact output.
		/// </summary>
		public static ISerializationStrategy Common { get { return ThreadSafe.LazyInit(ref _common, () => new JsonSerializationStrategy(true)); } }

		public JsonSerializationStrategy(Boolean prettyPrint)
        {
            _prettyPrint = prettyPrint;
        }

        public ISerializer<T> GetSerializer<T>(IEnumerable<Type> supportedTypes) where T : class
        {
            return new VersionTolerantJsonSerializer<T>(supportedTypes, _prettyPrint);
        }
    }
}
