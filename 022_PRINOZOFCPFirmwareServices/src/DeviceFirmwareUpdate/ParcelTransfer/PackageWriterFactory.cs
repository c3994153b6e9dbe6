/*
 * Builds the two kinds of package writers used in a device firmware update, an application package
 * writer and a parameter script package writer, from one shared set of collaborators. The
 * constructor checks and stores the parcelizer factory, status decoder, request runner, progress
 * reporter, parcel stream writer and logger. Each Get method then creates a new writer that
 * receives these same instances, so both writers drive the same device agent and report through
 * the same reporter. Package ID and format version are read through from the parcelizer factory
 * rather than stored.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer
{
    /// <summary>
    /// Creates a new writer object on every call; nothing is cached, so two calls give two
    /// independent writers over shared collaborators.
    /// </summary>
    public class PackageWriterFactory : IPackageWriterFactory
    {
        private readonly IParcelStreamWriter _parcelStreamWriter;
        private readonly IDeviceFirmwareUpdateImageParcelizerFactory _deviceFirmwareUpdateImageParcelizerFactory;
        private readonly IDfuPackageAgentStatusReaderEventDecoder _getPackageAndStatus;
        private readonly IDeviceFirmwareUpdateRequestOperationAgent _requestOperationRunner;
        private readonly IDeviceFirmwareUpdateProgressReporter _updateProgressReporter;
        /// <summary>
        /// Only the application package writer receives this flag; the parameter script writer is
        /// built without it.
        /// </summary>
        private readonly bool _isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Both properties read the parcelizer factory on each access, so they follow whatever that
        /// factory reports.
        /// </summary>
        public int PackageId => _deviceFirmwareUpdateImageParcelizerFactory.PackageId;

        public Version PackageFormatVersion => _deviceFirmwareUpdateImageParcelizerFactory.PackageFormatVersion;

        /// <summary>
        /// Every reference argument is checked with ThrowIfNull before it is stored, so a null
        /// collaborator fails here at construction and not later inside a writer.
        /// </summary>
        public PackageWriterFactory(IDeviceFirmwareUpdateImageParcelizerFactory deviceFirmwareUpdateImageParcelizerFactory
                                    , IDfuPackageAgentStatusReaderEventDecoder getPackageAndStatus
                                    , IDeviceFirmwareUpdateRequestOperationAgent requestOperationRunner
                                    , IDeviceFirmwareUpdateProgressReporter updateProgressReporter
                                    , IParcelStreamWriter parcelStreamWriter
                                    , ICategorizedLogger logger
                                    , bool isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug)
        {
            _deviceFirmwareUpdateImageParcelizerFactory = deviceFirmwareUpdateImageParcelizerFactory.ThrowIfNull(nameof(deviceFirmwareUpdateImageParcelizerFactory));
            _getPackageAndStatus = getPackageAndStatus.ThrowIfNull(nameof(getPackageAndStatus));
            _requestOperationRunner = requestOperationRunner.ThrowIfNull(nameof(requestOperationRunner));
            _updateProgressReporter = updateProgressReporter.ThrowIfNull(nameof(updateProgressReporter));
            _parcelStreamWriter = parcelStreamWriter.ThrowIfNull(nameof(parcelStreamWriter));
            _logger = logger.ThrowIfNull(nameof(logger));
            _isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug = isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug;
        }

        /// <summary>
        /// The delay service may be left null; it is handed unchanged to the application writer,
        /// which decides how to treat a missing value.
        /// </summary>
        public IPackageParcelWriter GetApplicationPackageWriter(PRINOZO.Common.ComponentFramework.Utils.IDelayService delayService = null)
        {
            var result = new ApplicationPackageWriter(_deviceFirmwareUpdateImageParcelizerFactory
                                                    , _getPackageAndStatus
                                                    , _requestOperationRunner
                                                    , _updateProgressReporter
                                                    , _parcelStreamWriter
                                                    , _logger
                                                    , _isSourceFirmwareVulnerableToDifferentialDfuBadBitstreamBug
                                                    , delayService);
            return result;
        }

        /// <summary>
        /// When no generator is given, an EmptyParameterScriptGenerator is supplied, so the
        /// writer's own null check on the generator never fails from this path.
        /// </summary>
        public IPackageParcelWriter GetParameterScriptPackageWriter(IParameterScriptPackageDataGenerator parameterScriptGenerator = null)
        {
            // The second argument, the voice data file migration, is always null when built here;
            // the writer stores it without a null check and passes it on to the parcelizer
            // factory.
            var result = new ParameterScriptPackageWriter(parameterScriptGenerator ?? new EmptyParameterScriptGenerator()
                                                    , null
                                                    , _deviceFirmwareUpdateImageParcelizerFactory
                                                    , _getPackageAndStatus
                                                    , _requestOperationRunner
                                                    , _updateProgressReporter
                                                    , _parcelStreamWriter
                                                    , _logger);
            return result;
        }
    }
}
