/*
 * Holds parameter values in memory and mirrors them to one file through a serializer chosen by the
 * injected strategy. The constructor loads an existing file and deletes one it cannot read, so the
 * cache starts empty rather than failing. Reads come only from memory, while Update and Clear keep
 * the file in step with the in-memory values.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using Newtonsoft.Json;
using ProtoBuf;

namespace PRINOZO.FCP.Parameters
{


    /// <summary>
    /// Carries both protobuf and JSON attributes, so either kind of serializer the strategy
    /// provides can persist it.
    /// </summary>
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    [SerializableEntityVersion(1)]
    public class ParameterCacheEntityV1
    {
        [ProtoMember(1)]
        [JsonProperty]
        public DigitalInstrumentValues ParameterValues { get; init; } = null!;
    }

    public class ParameterCacheFile : IPersistentParameterCache
    {
        private readonly string _filePath;
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<ParameterCacheEntityV1> _parameterSerializer;
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly DigitalInstrumentValues _parameterValues;

        public ParameterCacheFile(string filePath, ISerializationStrategy serializationStrategy, ICategorizedLogger categorizedLogger, IDirectoryService? directoryService = null)
        {
            _filePath = filePath.ThrowIfNullOrWhiteSpace(nameof(filePath));
            serializationStrategy.ThrowIfNull(nameof(serializationStrategy));
            _categorizedLogger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));

            _directoryService = directoryService ?? DirectoryService.Common;
            _parameterSerializer = serializationStrategy.GetSerializer<ParameterCacheEntityV1>(new[] { typeof(ParameterCacheEntityV1) });

            if (_directoryService.FileExists(filePath))
            {
                _categorizedLogger.Debug("" + filePath + " exists. Deserializing file.");
                try
                {
                    // Only the contained values are kept; the wrapper entity is rebuilt on each
                    // write.
                    _parameterValues = _parameterSerializer.DeserializeFromFile(_filePath, _directoryService).ParameterValues;
                }
                catch (Exception exception)
                {
                    // After a failed read the field stays null and the damaged file is removed, so
                    // the next Update writes a fresh file.
                    _categorizedLogger.Error("The persistent parameter cache file exists, but cannot be deserialized. All cached values are lost. This may be due to file corruption, so the file will now be deleted", exception);
                    _directoryService.DeleteFile(filePath);
                }
            }
            else
            {
                _categorizedLogger.Debug("" + filePath + " does not yet exist. It will be created when parameter values change.");
            }

            // Covers both a missing file and a failed read, so the field is never null after
            // construction.
            _parameterValues = _parameterValues ?? new DigitalInstrumentValues();
        }

        public bool TryGetParameterValue(ParameterIdentifier parameter, out object? value) => _parameterValues.TryGetValue(parameter, out value);

        public void Update(DigitalInstrumentValues newParameterValues)
        {
            // Merges into the existing values and then rewrites the whole set, so the file always
            // holds the union of all updates since the last Clear.
            _parameterValues.AddRange(newParameterValues);
            var cacheEntity = new ParameterCacheEntityV1 { ParameterValues = _parameterValues };
            _parameterSerializer.SerializeToFile(cacheEntity, _filePath, _directoryService);
        }

        public void Clear()
        {
            // The file is removed before memory is emptied; if deletion throws, the in-memory
            // values remain.
            _directoryService.DeleteFile(_filePath);
            _parameterValues.Clear();
        }

        /// <summary>
        /// Returns a clone, so callers cannot change the cached values without going through
        /// Update.
        /// </summary>
        public DigitalInstrumentValues GetAllParameterValues() => _parameterValues.Clone();
    }
}
