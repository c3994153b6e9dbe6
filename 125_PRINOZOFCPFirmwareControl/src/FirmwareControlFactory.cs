using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wireless.Commands;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Parameters.ParameterMapping;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using System.Linq;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Parameters.FirmwareMetadataProvider.Fixes;
using IO = System.IO;

namespace PRINOZO.FCP.FirmwareControl
{
    /// <summary>
    /// Builds firmware controls for SSI and Piccolo devices; each create method fills in defaults
    /// for every optional argument before touching the device.
    /// </summary>
    public class FirmwareControlFactory : IFirmwareControlFactory
    {
        private static FirmwareControlFactory _common;
        public static IFirmwareControlFactory Common
        {
            // One shared instance, created on first access through ThreadSafe.LazyInit.
            get { return ThreadSafe.LazyInit(ref _common); }
        }

        /// <summary>
        /// Creates a device-specific firmware control based on a SSI Protocol.
        /// </summary>
        /// <param name="protocol">Device protocol used to access device.</param>
        /// <param name="ssiFirmwareMetadataProvider">Metadata provider used to retrieve firmware specific metadata.</param>
        /// <param name="serializationMode">The serialization mode for writing parameter files.</param>
        /// <param name="enableHighSpeedModeIfAvailable">Determines if high speed communication should be used.</param>
        /// <param name="fittingSessionType">Parameter response mode. Only supported on some devices.</param>
        /// <param name="parameterAccessFactory">Creator of the parameter access that will be created and returned.</param>
        /// <param name="writableDataPath">Directory for data storage and retrieval.</param>
        /// <param name="logger">Where to record log entries.</param>
        /// <param name="commandProvider">The command mechanism to use.</param>
        /// <param name="dataAccess">The data access container for reaching online services.</param>
        /// <param name="assemblyDirectory">Where to search for .dll's containing things which will be loaded to satisfy <paramref name="commandProvider"/>.</param>
        /// <param name="translatorFactoryDiscoveryMechanism">How to resolve custom translator factories.</param>
        /// <param name="structureTranslatorFactoryDiscoveryMechanism">How to resolve custom structure translator factories.</param>
        /// <param name="isUsedForManufacturing">Whether or not this firmware control instance is being used for manufacturing</param>
        /// <param name="parameterNameConflictResolver">Optional custom logic for resolving parameters of the same name but different images.</param>
        /// <param name="parameterDefinitionTransformFunc">Optional function to transform the definition storage.</param>
        /// <param name="directoryService">How file paths are made concrete.</param>
        public async Task<IFirmwareControl> CreateFirmwareControlForSsiAsync(
            IProtocol protocol,
            IFirmwareMetadataProvider ssiFirmwareMetadataProvider,
            ParameterSerializerFactory serializationMode,
            bool enableHighSpeedModeIfAvailable,
            FittingSessionType? fittingSessionType,
            IParameterAccessFactory parameterAccessFactory,
            IWritableDataPath writableDataPath,
            Logger? logger = null,
            CommandDiscoveryMechanism? commandProvider = null,
            RepositoryContainer? dataAccess = null,
            string? assemblyDirectory = null,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>? translatorFactoryDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>? structureTranslatorFactoryDiscoveryMechanism = null,
            bool isUsedForManufacturing = false,
            IParameterNameConflictResolver? parameterNameConflictResolver = null,
            Func<IParameterDefinitionStorage, IParameterDefinitionStorage>? parameterDefinitionTransformFunc = null,
            IDirectoryService? directoryService = null)
        {
            // Restore defaults
            logger = logger ?? Logger.Common();
            // Categorized logger shared by the fitting-session step; the parent logger itself goes
            // to the firmware control.
            var boundLogger = logger.BindCategory(typeof(DigitalParameterAccess));
            // Default command discovery scans assemblyDirectory and all its subdirectories for
            // files matching "*FCP.FirmwareServices*.dll".
            commandProvider = commandProvider ?? new ReflectionCommandDiscoveryMechanism(false, assemblyDirectory,
                "*FCP.FirmwareServices*.dll", IO.SearchOption.AllDirectories);

            // With no data access given, the container starts with no repositories, so online
            // lookups have nothing bound.
            dataAccess = dataAccess ?? new RepositoryContainer(Enumerable.Empty<object>(),
                 logger.BindCategory(typeof(RepositoryBindingContext)));

            directoryService = directoryService ?? DirectoryService.Common;

            var valueTranslatorFactory = new InstrumentValueTranslatorFactory(
                assemblyDirectory,
                translatorFactoryDiscoveryMechanism,
                structureTranslatorFactoryDiscoveryMechanism);

            // The unwrapped provider is kept for the creation data, so anything rebuilt from that
            // data applies the voice-notification and pairing wrappers again instead of stacking
            // them twice.
            var originalMetadataProvider = ssiFirmwareMetadataProvider;
            // Each wrapper takes the previous provider, so Bluetooth pairing ends up as the
            // outermost layer.
            ssiFirmwareMetadataProvider = new VoiceNotificationMetadataProvider(ssiFirmwareMetadataProvider);
            ssiFirmwareMetadataProvider = new BluetoothPairingMetadataProvider(ssiFirmwareMetadataProvider);

            // Start retrieval of information for the device to create firmware control.
            await protocol.GetComponent<IFirmwareVersionCommand>().GetFirmwareVersionAsync().ConfigureAwait(false);
            // The firmware version call is awaited but its result is dropped; only the
            // configuration version is passed on to the definitions, parameter access and firmware
            // control.
            var configurationVersion = await protocol.GetComponent<IFirmwareConfigurationCommand>().GetFirmwareConfigurationVersionAsync().ConfigureAwait(false);

            var mapFactory = new ParameterMapFactory();
            var parameterNameResolver = DefaultParameterNameResolver.Common;
            var stateFactory = new ParameterStateFactory(ssiFirmwareMetadataProvider, logger);
            // Definitions are bound to the configuration version read from the device, so they
            // must be built after that read.
            IParameterDefinitionStorage definitions = new ParameterDefinitionStorage(stateFactory, configurationVersion, logger, "DPA");

            if (parameterDefinitionTransformFunc != null)
            {
                // The transform may swap the storage, and everything below (conflict resolvers,
                // map, parameter access) uses the transformed one.
                definitions = parameterDefinitionTransformFunc(definitions);
            }

            // Without a custom resolver, the two dual-image resolvers are tried before the fully
            // qualified fallback; both need the final definitions, which is why this comes after
            // the transform.
            parameterNameConflictResolver = parameterNameConflictResolver
                ?? new CompositeParameterNameConflictResolver(new MorseDualImageConflictResolver(protocol, definitions), new FaradayDualImageConflictResolver(protocol, definitions), FullyQualifiedParameterNameConflictResolver.Common);

            var parameterMapCreationContext = new ParameterMapCreationContext(definitions, parameterNameResolver, logger, parameterNameConflictResolver);
            var parameterMap = (IParameterMap)mapFactory.CreateComponent(parameterMapCreationContext);
            var configuration = new DigitalParameterAccessConfiguration(protocol, ssiFirmwareMetadataProvider, parameterNameResolver, valueTranslatorFactory, mapFactory, parameterNameConflictResolver);

            // Parameter access is created before any fitting session or high-speed switch is
            // requested.
            var parameterAccess = parameterAccessFactory.Create(protocol, parameterMap, definitions, configuration, configurationVersion);

            // Runs after parameter access exists; an unsupported session type throws here and no
            // firmware control is returned.
            await ActivateFittingSessionStatusIfDesiredForSsiAsync(protocol, fittingSessionType, boundLogger).ConfigureAwait(false);

            if (enableHighSpeedModeIfAvailable)
            {
                // Does nothing when the protocol has no high-speed reset command.
                StartBleHighSpeedModeIfAvailable(protocol);
            }

            if (isUsedForManufacturing)
            {
                // Only manufacturing use puts the image converter in front of the normal command
                // discovery; it reads through the parameter access created above.
                commandProvider = GetDiscoveryWithDeviceImageConverter(protocol, parameterMap, parameterAccess, definitions, commandProvider);
            }

            // Records the original arguments, using the unwrapped metadata provider, so an
            // equivalent control can be built again later.
            var fwControlCreationData = new FirmwareControlCreationData(logger, assemblyDirectory, isUsedForManufacturing, dataAccess, fittingSessionType, writableDataPath, parameterAccessFactory,
                enableHighSpeedModeIfAvailable, commandProvider, originalMetadataProvider, serializationMode,
                parameterNameConflictResolver, parameterDefinitionTransformFunc, translatorFactoryDiscoveryMechanism, structureTranslatorFactoryDiscoveryMechanism,
                directoryService);

            return new FirmwareControl(protocol, commandProvider, parameterAccess, serializationMode,
                ssiFirmwareMetadataProvider, writableDataPath, configurationVersion,  fwControlCreationData,
                dataAccess, logger, directoryService: directoryService);
        }

        /// <summary>
        /// Creates an application control with the given arguments.
        /// </summary>
        /// <param name="protocol">Protocol communicating with the aid.</param>
        /// <param name="serializationMode">Mode for serializing parameters.</param>
        /// <param name="enableHighSpeedModeIfAvailable">Determines if high speed communication should be used.</param>
        /// <param name="fittingSessionType">Parameter response mode supported by the device.</param>
        /// <param name="piccoloParameterAccessFactory">Creator for parameter accesses.</param>
        /// <param name="writableDataPath">Location of storage area.</param>
        /// <param name="commonDataPath">Location of shared container.</param>
        /// <param name="piccoloFirmwareMetadataProvider">Metadata about the firmware on the device.</param>
        /// <param name="logger">Destination of log records.</param>
        /// <param name="commandProvider">Mechanism for instantiating commands.</param>
        /// <param name="dataAccess">COnfiguration of access to online resources.</param>
        /// <param name="assemblyDirectory">Where to look for assemblies to satisfy <paramref name="commandProvider"/>.</param>
        /// <param name="translatorFactoryDiscoveryMechanism">How ot resolve custom translator factories.</param>
        /// <param name="structureTranslatorFactoryDiscoveryMechanism">How to resolve custom structure translator factories.</param>
        /// <param name="isUsedForManufacturing">Whether or not this firmware control instance is being used for manufacturing.</param>
        /// <param name="parameterNameConflictResolver">Optional custom logic for resolving parameters of the same name but different images.</param>
        /// <param name="parameterDefinitionTransformFunc">Optional function to transform the definition storage.</param>
        /// <param name="directoryService">How file paths are made concrete.</param>
        /// <param name="enableCompressedCommunication">
        /// Indicates if compressed read/writes should be used when the version of firmware and offline data is supported.
        /// If this value is false, full length read/writes will always be requested from offline parameter data services.
        /// </param>
        public async Task<IFirmwareControl> CreateFirmwareControlAsync(IProtocol protocol, ParameterSerializerFactory serializationMode,
            bool enableHighSpeedModeIfAvailable, FittingSessionType? fittingSessionType,
            ILogicalParameterAccessFactory piccoloParameterAccessFactory, IWritableDataPath writableDataPath, ICommonDataPath commonDataPath,
            ILogicalFirmwareMetadataProvider? piccoloFirmwareMetadataProvider = null, Logger? logger = null, CommandDiscoveryMechanism? commandProvider = null,
            RepositoryContainer? dataAccess = null, string? assemblyDirectory = null,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>? translatorFactoryDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>? structureTranslatorFactoryDiscoveryMechanism = null,
            bool isUsedForManufacturing = false,
            IParameterNameConflictResolver? parameterNameConflictResolver = null,
            Func<IParameterDefinitionStorage, IParameterDefinitionStorage>? parameterDefinitionTransformFunc = null,
            IDirectoryService? directoryService = null,
            bool enableCompressedCommunication = true)
        {
            // Restore defaults
            logger = logger ?? Logger.Common();
            // Categorized logger handed to the metadata provider and parameter access; the
            // firmware control gets the parent logger.
            var boundLogger = logger.BindCategory(typeof(DigitalParameterAccess));

            commandProvider = commandProvider ?? new ReflectionCommandDiscoveryMechanism(false, assemblyDirectory,
                "*FCP.FirmwareServices*.dll", IO.SearchOption.AllDirectories);

            dataAccess = dataAccess ?? new RepositoryContainer(Enumerable.Empty<object>(),
                 logger.BindCategory(typeof(RepositoryBindingContext)));

            directoryService = directoryService ?? DirectoryService.Common;

            // This path needs a Piccolo protocol; any other IProtocol makes the cast throw
            // InvalidCastException.
            var piccolo = (IPiccoloProtocol)protocol;

            var programmingService = piccolo.Services.Programming;
            // Programming mode is entered only for a real fitting session; both null and None skip
            // it.
            if (fittingSessionType != null && fittingSessionType != FittingSessionType.None)
            {
                if (!await programmingService.Device.EnterProgrammingModeAsync(false).ConfigureAwait(false))
                {
                    // False means another connection already holds programming mode, so this
                    // control is not created.
                    throw new InvalidOperationException("The aid cannot be programmed because it is already being programmed via another connection.");
                }
            }

            var firmwareVersionCommand = programmingService.Device.GetFirmwareVersionV1.CreateCommand();
            var lpiVersionCommand = programmingService.Lpi.GetVersionV1.CreateCommand();
            var firmwareConfigurationCommand = programmingService.Device.GetFittingCompatibilityV1.CreateCommand();

            // The three version queries are sent as one batch through the command processor.
            var (firmwareVersion, lpiVersionResponse, configurationVersion) = await piccolo.CommandProcessor.ExecuteCommandsAsync(
                firmwareVersionCommand, lpiVersionCommand, firmwareConfigurationCommand).ConfigureAwait(false);

            // With no provider given, metadata is fetched from the web and cached in the common
            // and writable data paths.
            piccoloFirmwareMetadataProvider = piccoloFirmwareMetadataProvider ?? new WebLogicalFirmwareMetadataProvider(commonDataPath, writableDataPath, boundLogger);

            var parameterAccess = await piccoloParameterAccessFactory.CreateParameterAccessAsync(protocol, piccoloFirmwareMetadataProvider,
                lpiVersionResponse.ToLpiVersion(), boundLogger, false, configurationVersion,
                assemblyDirectory, enableCompressedCommunication, translatorFactoryDiscoveryMechanism, structureTranslatorFactoryDiscoveryMechanism).ConfigureAwait(false);

            var fwControlCreationData = new FirmwareControlCreationData(logger, assemblyDirectory, isUsedForManufacturing, dataAccess, fittingSessionType, writableDataPath, commonDataPath,
                piccoloParameterAccessFactory, enableHighSpeedModeIfAvailable, commandProvider, piccoloFirmwareMetadataProvider,
                serializationMode, parameterNameConflictResolver, parameterDefinitionTransformFunc, translatorFactoryDiscoveryMechanism, structureTranslatorFactoryDiscoveryMechanism, directoryService);

            // The firmware platform from the version reply takes the place that the SSI path fills
            // with the configuration version.
            return new FirmwareControl(protocol, commandProvider, parameterAccess, serializationMode, piccoloFirmwareMetadataProvider,
                writableDataPath, firmwareVersion.FirmwarePlatform, fwControlCreationData, dataAccess, logger, directoryService: directoryService);
        }

        /// <summary>
        /// Sets the requested fitting session over SSI. A null type does nothing, and a device
        /// without the command only logs a warning. An unsupported type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static async Task ActivateFittingSessionStatusIfDesiredForSsiAsync(
            IProtocol protocol,
            FittingSessionType? fittingSessionType,
            ICategorizedLogger logger)
        {
            if (!fittingSessionType.HasValue)
            {
                return;
            }

            var fittingSessionCommand = protocol.GetComponent<ISetFittingSessionStatusCommand>();

            if (fittingSessionCommand == null)
            {
                logger.Warn("Fitting session command does not exist.  This is probably a lizard brain.");
                return;
            }

            if (!fittingSessionCommand.IsFittingSessionTypeSupported(fittingSessionType.Value))
            {
                throw new ArgumentOutOfRangeException(nameof(fittingSessionType), fittingSessionType, "Type of fitting session is not supported.");
            }

            await fittingSessionCommand.SetFittingSessionAsync(fittingSessionType.Value).ConfigureAwait(false);
        }

        private static void StartBleHighSpeedModeIfAvailable(IProtocol protocol)
        {
            protocol.GetComponent<IResetWirelessConnectionAsHighSpeedCommand>()?.ResetConnectionAsHighSpeed();
        }

        /// <summary>
        /// Wraps the discovery so an IDeviceImageConverter built from this device's map,
        /// definitions and memory banks is found first, and every other component comes from the
        /// given discovery.
        /// </summary>
        private static CommandDiscoveryMechanism GetDiscoveryWithDeviceImageConverter(
            IProtocol protocol,
            IParameterMap parameterMap,
            IDigitalParameterAccessAndConfiguration parameterAccess,
            IParameterDefinitionStorage definitions,
            CommandDiscoveryMechanism commandDiscovery)
        {
            // Expects the protocol to provide memory bank properties; the result is used below
            // with no null check.
            var memoryBankPropertyProvider = protocol.GetComponent<IMemoryBankPropertyProvider>();

            var imageConverter = new DeviceImageConverter(
                parameterMap,
                parameterAccess.Configuration.CustomTranslations,
                definitions,
                memoryBankPropertyProvider.MemoryBankProperties,
                parameterIds => parameterAccess.ReadValues(parameterIds, true, true));

            return new OverrideCommandDiscoveryMechanism(
                new ManualCommandDiscoveryMechanism(new[] { new ManualDeviceComponentFactory(imageConverter, typeof(IDeviceImageConverter)) }, null),
                commandDiscovery);
        }
    }
}
