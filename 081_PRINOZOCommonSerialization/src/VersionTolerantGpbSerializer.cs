using PRINOZO.Common.Extensions.System;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;

namespace PRINOZO.Common.Serialization
{
    /// <inheritdoc />
    public class VersionTolerantGpbSerializer<T> : VersionTolerantSerializerBase<T>
    {
        /// <summary>
        /// This class models the serialized version of the entity.
        /// </summary>
        [ProtoContract]
        private record VersionedEntity
        {
            /// <summary>
            /// The <see href="https://semver.org/">semantic version</see> (major version number) of the serialized entity.
            /// </summary>
            [ProtoMember(1)]
            public int MajorVersion { get; init; }

            /// <summary>
            /// The minor version number.
            /// </summary>
            [ProtoMember(2)]
            public int MinorVersion { get; init; }

            /// <summary>
            /// The combined major and minor version number.
            /// </summary>
            public Version Version => new Version(MajorVersion, MinorVersion);

            /// <summary>
            /// The serialization of the entity.
            /// </summary>
            [ProtoMember(3)]
            public byte[] ByteSerialization { get; init; }
        }

        /// <inheritdoc cref="VersionTolerantSerializerBase{T}(IEnumerable{Type})" path="/param"/>
        public VersionTolerantGpbSerializer(IEnumerable<Type> supportedTypes)
            : base(supportedTypes)
        {
        }

        /// <inheritdoc />
        public override void Serialize(T instanceToSerialize, Stream target)
        {
            // The version comes from the runtime type's attribute, so a subclass without its own
            // attribute throws ArgumentException.
            var instanceVersion = GetEntityVersion(instanceToSerialize.GetType());
            using var memory = new MemoryStream();
            // The entity is serialized on its own first so its bytes can be embedded as field 3 of
            // the version envelope.
            ProtoBuf.Serializer.Serialize(memory, instanceToSerialize);
            var versionedEntity = new VersionedEntity
            {
                MajorVersion     = instanceVersion,
                MinorVersion     = 0, // There are no minor versions yet.
                ByteSerialization = memory.ResetPosition().ToArray()
            };
            // The envelope is written to the target; Deserialize reads it back the same way to
            // learn the version before choosing a type.
            ProtoBuf.Serializer.Serialize(target, versionedEntity);
        }

        /// <inheritdoc />
        /// <exception cref="InvalidDataException">Cannot deserialize the object because this version of the software does not support the version of the serialized object.</exception>
        /// <exception cref="InvalidDataException">Cannot deserialize the object because the source is not in the correct format.</exception>
        public override T Deserialize(Stream source)
        {

            // Serialize does not take this lock, so only deserialization is serialized across
            // threads here.
            lock (GpbLockObjectProvider.LockObject) /* The protobuf-net is not thread-safe! Object constructors and protobuf-net serialize code must both be executed with thread-safeness enforced via the lock. */
            {
                var versionedEntity = ProtoBuf.Serializer.Deserialize<VersionedEntity>(source);

                // The major version picks the stored type; an unsupported version throws
                // InvalidDataException before the payload is read.
                var entityType = GetTypeAssociatedWithVersion(versionedEntity.MajorVersion);
                using var memory = new MemoryStream(versionedEntity.ByteSerialization);
                var entity = ProtoBuf.Serializer.NonGeneric.Deserialize(entityType, memory);
                // The minor version is ignored; only the major version drives the upgrade chain.
                return UpgradeToLatestEntity(entity, versionedEntity.MajorVersion);
            }
        }
    }
}
