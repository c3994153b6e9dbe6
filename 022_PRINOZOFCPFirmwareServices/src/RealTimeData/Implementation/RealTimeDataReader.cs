/*
 * Reads real-time data for firmware that describes its buffer through metadata. On the first read
 * it looks up the firmware configuration version, loads the matching metadata and builds a
 * parameter definition storage that lists every available parameter, and it keeps both for later
 * reads. Each read opens the data connection if none is open, decodes the raw bytes with that
 * storage and returns values keyed by parameter name. Dispose closes the connection, and a later
 * read opens a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.RealTimeData;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation
{
    public class RealTimeDataReader : IRealTimeDataReader
    {
        private readonly IProtocol _firmwareProtocol;
        private readonly IFirmwareMetadataProvider _firmwareMetadataProvider;
        private readonly ICategorizedLogger _logger;
        private readonly IApplicationCache _applicationCache;

        /// <summary>
        /// Opened on the first read and reused by later reads; set back to null on dispose.
        /// </summary>
        private IRealTimeDataConnection _realTimeDataConnection;
        /// <summary>
        /// Stays null until metadata has been loaded; PopulateMetadata treats a non-null value as
        /// the sign that loading is done.
        /// </summary>
        private IEnumerable<ParameterKey> _availableParameters;
        private ParameterDefinitionStorage _parameterDefinitionStorage;

        /// <summary>
        /// Uses the shared application cache when the caller supplies none.
        /// </summary>
        public RealTimeDataReader(IProtocol firmwareProtocol, IFirmwareMetadataProvider firmwareMetadataProvider, ICategorizedLogger logger)
            : this(firmwareProtocol, firmwareMetadataProvider, logger, ApplicationCache.Common)
        {
        }

        public RealTimeDataReader(
            IProtocol firmwareProtocol,
            IFirmwareMetadataProvider firmwareMetadataProvider,
            ICategorizedLogger logger,
            IApplicationCache applicationCache)
        {
            if (null == firmwareProtocol) throw new ArgumentNullException(nameof(firmwareProtocol));
            if (null == firmwareMetadataProvider) throw new ArgumentNullException(nameof(firmwareMetadataProvider));
            if (null == logger) throw new ArgumentNullException(nameof(logger));
            if (null == applicationCache) throw new ArgumentNullException(nameof(applicationCache));

            _firmwareProtocol = firmwareProtocol;
            _firmwareMetadataProvider = firmwareMetadataProvider;
            _logger = logger;
            _applicationCache = applicationCache;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This message is logged even when no connection was ever opened.
                _logger.Info("Disabling Real Time Data capture.");

                if (null != _realTimeDataConnection)
                {
                    _realTimeDataConnection.Dispose();
                    _realTimeDataConnection = null;
                }
            }
        }

        private void PopulateMetadata()
        {
            // Metadata is loaded only once per reader. Because this field is assigned last, a
            // failure partway through leaves it null, and the next read tries again.
            if (_availableParameters != null)
                return;

            var firmwareConfigurationCommand = _firmwareProtocol.GetComponent<IFirmwareConfigurationCommand>();
            var firmwareConfigurationVersion = firmwareConfigurationCommand.GetFirmwareConfigurationVersion();
            var firmwareMetadata = _firmwareMetadataProvider.GetFirmwareMetadata(firmwareConfigurationVersion, _logger);

            _parameterDefinitionStorage = new ParameterDefinitionStorage(
                        firmwareMetadata.RealTimeDataBlock.RealTimeDataFirmwareMetadata,
                        _logger,
                        _applicationCache,
                        "RTD",
                        true);

            _availableParameters = _parameterDefinitionStorage.AvailableParameters();

            _logger.Debug(() => "RTD Parameters:" + Environment.NewLine + string.Join(Environment.NewLine, _availableParameters.Select(pk => pk.Name)));
        }

        public DigitalInstrumentValues ReadRealTimeData()
        {
            PopulateMetadata();

            DigitalInstrumentValues rtdResults = new DigitalInstrumentValues();
            // The timer covers opening the connection, reading and decoding, but not metadata
            // loading.
            Stopwatch sw = Stopwatch.StartNew();

            if (null == _realTimeDataConnection)
                _realTimeDataConnection = _firmwareProtocol.GetComponent<RealTimeDataAccess>().OpenConnection();

            byte[] rtdRaw = _realTimeDataConnection.ReadRealTimeData();

            // Decodes only the parameters listed in the metadata. Each key's name becomes the
            // identifier, so callers such as RealTimeSoundClassDataValues look values up by those
            // names.
            var decodedParameters =
                _parameterDefinitionStorage.DecodeParameters(
                    new ArrayBackedRandomAccessBuffer(rtdRaw), _availableParameters);

            // convert pk/value pairs into pid/value pairs.
            foreach (var kvp in decodedParameters)
                rtdResults.Add(new ParameterIdentifier(kvp.Key.Name), kvp.Value);

            _logger.Info("RTD Read - {0}ms", sw.ElapsedMilliseconds);

            return rtdResults;
        }

        /// <summary>
        /// Builds on ReadRealTimeData, so it fails unless the decoded data holds the parameters
        /// RealTimeSoundClassDataValues requires.
        /// </summary>
        public IRealTimeSoundClassDataValues ReadSoundClassDataValues()
        {
            var rtdParameters = ReadRealTimeData();
            var soundClassDataValues = new RealTimeSoundClassDataValues(rtdParameters);

            return soundClassDataValues;
        }
    }
}
