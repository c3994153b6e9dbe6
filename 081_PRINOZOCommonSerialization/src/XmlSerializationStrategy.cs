using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// Methods for choosing and creating version-tolerant XML (YAXLib) serializers.
    /// </summary>
    public class XmlSerializationStrategy : ISerializationStrategy
    {
        /// <summary>
        /// Created on first use through ThreadSafe.LazyInit and shared by all callers afterwards.
        /// </summary>
        private static XmlSerializationStrategy _common;

        /// <summary>
        /// Gets the common <see cref="ISerializationStrategy"/>.
        /// </summary>
        /// <remarks>No need for locks on the singleton because is an immutable class.</remarks>
        [Pure]
        public static ISerializationStrategy Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// Passes the given parameters to the constructor of a <see cref="VersionTolerantYaxSerializer{T}"/>.
        /// </summary>
        /// <inheritdoc />
        public ISerializer<T> GetSerializer<T>(IEnumerable<Type> supportedTypes) where T: class => new VersionTolerantYaxSerializer<T>(supportedTypes);
    }
}
