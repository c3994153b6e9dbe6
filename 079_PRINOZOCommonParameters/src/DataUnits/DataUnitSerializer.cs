/*
 * Serialization first runs the type serializer into memory. It then writes one protobuf envelope
 * holding the definition's name, major, minor and the payload bytes. Reading parses the envelope
 * under a shared lock and checks its name and major against the definition. Only then does it hand
 * the payload to the type serializer.
 */
using System;
using System.IO;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using ProtoBuf;

namespace PRINOZO.Common.DataAccess.DataUnits
{
    /// <summary>
    /// Writes a data unit as an envelope that carries the unit's format version ahead of the
    /// payload the type serializer produces, so a reader can check the version before it decodes
    /// the rest.
    /// </summary>
    public class DataUnitSerializer<T> : IVersionReportingSerializer<T>
    {
        /// <summary>
        /// Field numbers 1 to 4 are the stored format; renumbering them makes existing files
        /// unreadable.
        /// </summary>
        [ProtoContract]
        private sealed class DataUnitEnvelope
        {
            [ProtoMember(1)]
            public string Name { get; set; }

            [ProtoMember(2)]
            public int Major { get; set; }

            [ProtoMember(3)]
            public int Minor { get; set; }

            [ProtoMember(4)]
            public byte[] Payload { get; set; }
        }

        private readonly IDataUnitDefinition _dataUnitDefinition;
        private readonly ISerializer<T> _typeSerializer;
        private readonly ICategorizedLogger _logger;

        public DataUnitSerializer(IDataUnitDefinition dataUnitDefinition, ISerializer<T> typeSerializer, ICategorizedLogger logger)
        {
            _dataUnitDefinition = dataUnitDefinition.ThrowIfNull(nameof(dataUnitDefinition));
            _typeSerializer = typeSerializer.ThrowIfNull(nameof(typeSerializer));
            // The logger may be null. It is only used to note a minor version difference.
            _logger = logger;
        }

        public void Serialize(T instanceToSerialize, Stream target)
        {
            // The payload is buffered in full so its bytes can be embedded in the envelope.
            using var payload = new MemoryStream();
            _typeSerializer.Serialize(instanceToSerialize, payload);
            var envelope = new DataUnitEnvelope
            {
                Name = _dataUnitDefinition.Name,
                Major = _dataUnitDefinition.Major,
                Minor = _dataUnitDefinition.Minor,
                Payload = payload.ToArray(),
            };
            ProtoBuf.Serializer.Serialize(target, envelope);
        }

        /// <summary>
        /// A file of another data unit, or of another major version, throws InvalidDataException.
        /// </summary>
        public T Deserialize(Stream source)
        {
            var envelope = ReadEnvelope(source);
            // Names compare case-sensitively. E.g. with a definition at 2.1, a file at 2.0 is read
            // with a log entry, while a file at 3.0 throws.
            if (envelope.Name != _dataUnitDefinition.Name || envelope.Major != _dataUnitDefinition.Major)
            {
                throw new InvalidDataException(FormattableString.Invariant(
                    $"The data unit {envelope.Name} {envelope.Major}.{envelope.Minor} cannot be read as {_dataUnitDefinition.Name} {_dataUnitDefinition.Major}.{_dataUnitDefinition.Minor}."));
            }

            if (envelope.Minor != _dataUnitDefinition.Minor)
            {
                _logger?.Info(FormattableString.Invariant($"Reading data unit {envelope.Name} of version {envelope.Major}.{envelope.Minor} as {_dataUnitDefinition.Major}.{_dataUnitDefinition.Minor}."));
            }

            // A null payload is read as an empty stream instead of failing here.
            using var payload = new MemoryStream(envelope.Payload ?? new byte[0]);
            return _typeSerializer.Deserialize(payload);
        }

        public Version GetVersion(Stream serialization)
        {
            // The whole envelope is read, leaving the stream past it, so deserializing the same
            // stream afterwards needs its position reset first.
            var envelope = ReadEnvelope(serialization);
            return new Version(envelope.Major, envelope.Minor);
        }

        private static DataUnitEnvelope ReadEnvelope(Stream source)
        {
            // The lock object comes from GpbLockObjectProvider, so this read never runs while
            // other code holds that same object.
            lock (GpbLockObjectProvider.LockObject)
            {
                return ProtoBuf.Serializer.Deserialize<DataUnitEnvelope>(source);
            }
        }
    }
}
