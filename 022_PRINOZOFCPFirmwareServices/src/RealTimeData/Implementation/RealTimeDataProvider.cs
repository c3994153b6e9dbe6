using System;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation
{
    public class RealTimeDataProvider : IRealTimeDataProvider
    {
        /// <summary>
        /// The protocol and logger must not be null. The buffer version is stored unchecked and
        /// only reaches the Roxo reader.
        /// </summary>
        public RealTimeDataProvider(IProtocol firmwareProtocol, int bufferVersion, ICategorizedLogger logger)
        {
            if (null == firmwareProtocol) throw new ArgumentNullException(nameof(firmwareProtocol));
            if (null == logger) throw new ArgumentNullException(nameof(logger));

            _firmwareProtocol = firmwareProtocol;
            _bufferVersion = bufferVersion;
            _logger = logger;
        }

        /// <summary>
        /// Picks the reader from the firmware platform. Roxo firmware gets the fixed-layout Roxo
        /// reader, and every other platform gets the metadata-driven reader. The caller owns the
        /// returned reader and must dispose it.
        /// </summary>
        public IRealTimeDataReader BeginReading()
        {
            _logger.Info("Enabling Real time Data capture.");

            var firmwareConfigurationCommand = _firmwareProtocol.GetComponent<IFirmwareConfigurationCommand>();
            var firmwareConfigurationVersion = firmwareConfigurationCommand.GetFirmwareConfigurationVersion();

            if (Common.Definition.FirmwareStructures.FirmwarePlatform.Roxo == firmwareConfigurationVersion.FirmwarePlatform)
                return new RealTimeDataReaderForRoxo(_firmwareProtocol, _bufferVersion, _logger);
            else
                return new RealTimeDataReader(_firmwareProtocol, _parameterAccess.Configuration.FirmwareMetadataProvider, _logger, _applicationCache);
        }

        private readonly IProtocol _firmwareProtocol;
        private readonly int _bufferVersion;
        private readonly ICategorizedLogger _logger;
        #region needed dependencies

        /// <summary>
        /// Filled in by the component framework, not the constructor. It must be set before
        /// BeginReading takes the non-Roxo branch.
        /// </summary>
        [NeedsDependency]
        private readonly IDigitalParameterAccessAndConfiguration _parameterAccess;

        [NeedsDependency]
        private readonly IApplicationCache _applicationCache;

        #endregion
    }
}
