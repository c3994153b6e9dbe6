using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// A base type for a classes that can serialize and deserialize version-tolerant entities.
    /// </summary>
    /// <typeparam name="T">The target type.</typeparam>
    public abstract class VersionTolerantSerializerBase<T> : ISerializer<T>
    {
        /// <summary>
        /// Implementations write a version marker with the entity so Deserialize can choose the
        /// matching type.
        /// </summary>
        public abstract void Serialize(T instanceToSerialize, Stream target);

        public abstract T Deserialize(Stream source);

        /// <summary>
        /// All entity types supported by the serializer.
        /// </summary>
        public IReadOnlyCollection<Type> SupportedTypes { get; }

        /// <param name="supportedTypes">
        /// A sequence of the entity types supported by this serializer,
        /// in any order. Each entity type must be labelled with a
        /// <see cref="SerializableEntityVersionAttribute"/>. Additionally, each
        /// version number in the sequence must be distinct. 
        /// </param>
        /// <typeparam name="T"><inheritdoc cref="VersionTolerantSerializerBase{T}" path="/typeparam"/></typeparam>
        /// <exception cref="ArgumentException">The entitiy is not labelled with a <see cref="SerializableEntityVersionAttribute"/>.</exception>
        /// <exception cref="ArgumentException">Some entity types are version-number conflicts.</exception>
        protected VersionTolerantSerializerBase(IEnumerable<Type> supportedTypes)
        {
            /* Map entity to version */
            var entityIdentificationCollection = supportedTypes.ThrowIfNullOrEmpty(nameof(supportedTypes)).Select(t => (t, GetEntityVersion(t))).ToArray();

            /* Check for duplicate version numbers. */
            var distinctVersionCount = entityIdentificationCollection.Select(x => x.Item2).Distinct().Count();
            // Versions must be unique because each version maps to exactly one type on
            // deserialization.
            if (distinctVersionCount != entityIdentificationCollection.Length)
            {
                // For example, three types labelled 1, 2, 2 give 3 entities but 2 distinct
                // versions.
                throw new ArgumentException($"Some entity types conflict because they are labeled with the same version. There are {entityIdentificationCollection.Length} entities but only {distinctVersionCount} distinct version(s).", nameof(supportedTypes));
            }

            /* Sort types in ascending order by version*/
            var entityTypes = entityIdentificationCollection.OrderBy(x => x.Item2).Select(x => x.Item1);

            /* Register the supported types */
            SupportedTypes = entityTypes.AsReadOnlyCollection();
        }

        /// <summary>
        /// Returns the version number of the given serializable entity.
        /// </summary>
        /// <param name="entityType">The entity.</param>
        /// <returns>The version of the entity, expressed as an integer.</returns>
        /// <exception cref="ArgumentException">The entitiy is not labelled with a <see cref="SerializableEntityVersionAttribute"/>.</exception>
        protected static int GetEntityVersion(Type entityType) => entityType.GetCustomAttribute<SerializableEntityVersionAttribute>(false)?.Version ?? throw new ArgumentException($"The {entityType} type requires a {nameof(SerializableEntityVersionAttribute)} for compatibility with a version-tolerant serializer.", nameof(entityType));

        /// <summary>
        /// Returns the major version number of the given version string.
        /// </summary>
        /// <param name="versionString">The version string, in the form 'major.minor' (e.g. 2.1).</param>
        /// <returns>The major version number.</returns>
        protected static int GetMajorVersionNumber(string versionString) => int.Parse(versionString.Split('.').First(), CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns the <see cref="Type"/> for the given version.
        /// </summary>
        /// <param name="version">Version number identifying an entity type.</param>
        /// <returns>The entity type associated with the given version.</returns>
        /// <exception cref="InvalidDataException">Cannot deserialize the object because this version of the software does not support the version of the serialized object.</exception>
        protected Type GetTypeAssociatedWithVersion(int version)
        {
            // The message lists the supported types so an unreadable save shows which versions
            // this build accepts.
            return SupportedTypes.FirstOrDefault(entityType => GetEntityVersion(entityType) == version) ?? throw new InvalidDataException($"Cannot deserialize {typeof(T)} from serialization version {version}. The version is not one of the types supported by this version of the software:\r\n{string.Join(Environment.NewLine, SupportedTypes)}"); 
        }

        /// <summary>
        /// Upgrades the given entity to the latest version by sequentially applying
        /// <see cref="IUpgradableEntity.GetNextVersionEntity"/>.
        /// </summary>
        /// <param name="sourceEntity">The object to upgrade.</param>
        /// <param name="sourceVersion">The version number of <paramref name="sourceEntity"/>.</param>
        [Pure]
        protected T UpgradeToLatestEntity(object sourceEntity, int sourceVersion)
        {
            // SupportedTypes is sorted ascending by version, so upgrades run oldest to newest, one
            // step per newer type.
            foreach (var entityType in SupportedTypes)
            {
                /* Because we've sorted the list of types in ascending order by version,
                 * and we start with the exact version if it exists,
                 * this loop will start with the given version of the entity and move
                 * sequentially to the latest version, upgrading each time we encounter
                 * a new version number. */

                var versionOfType = GetEntityVersion(entityType);
                // Every type newer than the source must implement IUpgradableEntity, and each
                // GetNextVersionEntity must return the next version's type, or the cast throws.
                if (sourceVersion < versionOfType)
                {
                    // Example: saved as version 1 with types 1, 2, 4 registered, this runs twice,
                    // giving the type for 2 and then the type for 4.
                    sourceEntity = ((IUpgradableEntity)sourceEntity).GetNextVersionEntity();
                    sourceVersion = versionOfType;
                }
            }

            // The newest registered type must be assignable to T, or this cast throws
            // InvalidCastException.
            return (T)sourceEntity;
        }

        /// <summary>
        /// Throws only when the predicate is true, so callers pass the failure condition and not
        /// the success condition.
        /// </summary>
        protected static void ThrowInvalidFormatException(bool predicate)
        {
            if (predicate) throw new InvalidDataException($"Cannot deserialize object of type {typeof(T)} because the source is not in the correct format.");
        }
    }
}
