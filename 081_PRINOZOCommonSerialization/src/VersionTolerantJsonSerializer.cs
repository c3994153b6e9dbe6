using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace PRINOZO.Common.Serialization
{
    /// <inheritdoc />
    public class VersionTolerantJsonSerializer<T> : VersionTolerantSerializerBase<T>
    {
        /// <summary>
        /// Controls whether the output has been formatted for human readability.
        /// </summary>
        public bool PrettyPrint { get; }

        /// <inheritdoc cref="VersionTolerantSerializerBase{T}(IEnumerable{Type})" />
        /// <param name="prettyPrint"><inheritdoc cref="PrettyPrint" path="/summary"/></param>
        public VersionTolerantJsonSerializer(IEnumerable<Type> supportedTypes, bool prettyPrint = true)
            : base(supportedTypes)
        {
            PrettyPrint = prettyPrint;
        }

        /// <summary>
        /// Deserialize looks this name up with an ordinal, case-sensitive match.
        /// </summary>
        private const string VersionPropertyName = "Version";

        /// <inheritdoc />
        public override void Serialize(T instanceToSerialize, Stream target)
        {
            // The property holding the entity is named after the runtime type, so renaming a
            // versioned type makes older saves unreadable.
            var entityType = instanceToSerialize.GetType();
            var entityVersion = GetEntityVersion(entityType);

            /* Embed the entity into an object that contains the version number. */
            var versionedEntity = new JObject
            {
                new JProperty(                                        VersionPropertyName, FormattableString.Invariant($"{entityVersion}.0")),
                new JProperty(entityType. Name, JObject.FromObject(instanceToSerialize))
            };

            // The caller keeps ownership of the stream, so it is left open after the writers are
            // disposed.
            using var streamWriter = target.CreateStreamWriter(leaveOpen: true);
            using var jsonTextWriter = new JsonTextWriter(streamWriter);
            jsonTextWriter.Formatting = PrettyPrint ? Formatting.Indented : Formatting.None;
            versionedEntity.WriteTo(jsonTextWriter);
        }

        /// <inheritdoc />
        /// <exception cref="InvalidDataException">Cannot deserialize the object because this version of the software does not support the version of the serialized object.</exception>
        /// <exception cref="InvalidDataException">Cannot deserialize the object because the source is not in the correct format.</exception>
        public override T Deserialize(Stream source)
        {
            JObject versionedEntity;
            using (var streamReader = source.CreateStreamReader(leaveOpen: true))
            using (var jsonTextReader = new JsonTextReader(streamReader))
            {
                // A top-level value that is not a JSON object makes this cast throw
                // InvalidCastException rather than InvalidDataException.
                versionedEntity = (JObject)JToken.ReadFrom(jsonTextReader);
            }

            var versionProperty = versionedEntity.Property(VersionPropertyName, StringComparison.Ordinal);
            ThrowInvalidFormatException(versionProperty == null);

            // Only the part before the first dot is parsed, so "2.1" yields 2; a missing or
            // non-numeric value throws from int.Parse.
            var majorVersionNumber = GetMajorVersionNumber(versionProperty!.Value.Value<string>());
            var entityType = GetTypeAssociatedWithVersion(majorVersionNumber);
            // The entity property must carry the simple name of the type registered for that
            // version.
            var entityProperty = versionedEntity.Property(entityType.Name, StringComparison.Ordinal);
            ThrowInvalidFormatException(entityProperty == null);

            var entity = entityProperty!.Value.ToObject(entityType);

            return UpgradeToLatestEntity(entity, majorVersionNumber);
        }
    }
}
