using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.LogicalAccess;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.CalteVo.FirmwareControl
{
    /// <summary>
    /// Extension methods for <see cref="IDeviceConnection"/>
    /// </summary>
    public static class DeviceConnectionExtensions
    {
        /// <summary>
        /// Creates the Hi2 Firmware control from the <see cref="IDeviceConnection"/>
        /// </summary>
        /// <param name="aidConnection">The device connection</param>
        /// <param name="applicationId">The applicationId used for this connection</param>
        /// <param name="serializationMode">Mode to use for parameter serialization</param>
        /// <param name="enableHighSpeedModeIfAvailable"></param>
        /// <param name="fittingSessionType">Type of fitting session</param>
        /// <param name="logger">Optional logger</param>
        /// <param name="commandProvider">Optional command provider</param>
        /// <param name="commonDataPath">Common data path for accessing application files</param>
        /// <param name="dataAccess">Optional data access component</param>
        /// <param name="assemblyDirectory">Path the assembly being run by the application</param>
        /// <param name="translatorFactoryDiscoveryMechanism">Discovery mechanism to locate custom parameter translators in the assembly.  Defaults to searching the assemblyDirectory</param>
        /// <param name="structureTranslatorFactoryDiscoveryMechanism">Discovery mechanism to locate custom structure translators in the assembly.  Defaults to searching the assemblyDirectory</param>
        /// <param name="isUsedForManufacturing">I am being used for manufacturing and need to be able to get some flags to deal with that</param>
        /// <param name="writableDataPath">The path to additional data that is updateable in an actual fit session and needs to be persisted</param>
        /// <param name="protocol">Optional protocol to be used to over overriding protocol</param>
        /// <param name="directoryService">Optional filesystem helper</param>
        /// <param name="protocolFactory">Optional protocol factory that takes precedence over a protocol</param>
        /// <returns>A Task that returns the IFirmwareControl that was created when the Task is completed</returns>
        public static Task<IFirmwareControl> CreateFirmwareControlAsync(
            this IDeviceConnection aidConnection,
            int applicationId,
            ParameterSerializerFactory serializationMode,
            bool enableHighSpeedModeIfAvailable,
            FittingSessionType? fittingSessionType,
            Logger logger = null,
            CommandDiscoveryMechanism commandProvider = null,
            ICommonDataPath commonDataPath = null,
            RepositoryContainer dataAccess = null,
            string assemblyDirectory = null,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism = null,
            bool isUsedForManufacturing = false,
            IWritableDataPath writableDataPath = null,
            IProtocol protocol = null,
            IDirectoryService directoryService = null,
            IFirmwareProtocolFactory? protocolFactory = null
        ) => CommonCreateFirmwareControlAsync(aidConnection,
                                              applicationId,
                                              serializationMode,
                                              enableHighSpeedModeIfAvailable,
                                              fittingSessionType,
                                              logger,
                                              commandProvider,
                                              commonDataPath,
                                              dataAccess,
                                              assemblyDirectory,
                                              translatorFactoryDiscoveryMechanism,
                                              structureTranslatorFactoryDiscoveryMechanism,
                                              isUsedForManufacturing,
                                              writableDataPath,
                                              protocol,
                                              directoryService,
                                              protocolFactory: protocolFactory);

        /// <summary>
        /// Creates the Hi2 Firmware control from the <see cref="IDeviceConnection"/>
        /// </summary>
        /// <param name="aidConnection">The device connection</param>
        /// <param name="applicationId">The applicationId used for this connection</param>
        /// <param name="serializationMode">Mode to use for parameter serialization</param>
        /// <param name="enableHighSpeedModeIfAvailable"></param>
        /// <param name="fittingSessionType">Type of fitting session</param>
        /// <param name="parameterAccessFactory">Optional Parameter access factory</param>
        /// <param name="logger">Optional logger</param>
        /// <param name="commandProvider">Optional command provider</param>
        /// <param name="commonDataPath">Common data path for accessing application files</param>
        /// <param name="dataAccess">Optional data access component</param>
        /// <param name="assemblyDirectory">Path the assembly being run by the application</param>
        /// <param name="translatorFactoryDiscoveryMechanism">Discovery mechanism to locate custom parameter translators in the assembly.  Defaults to searching the assemblyDirectory</param>
        /// <param name="structureTranslatorFactoryDiscoveryMechanism">Discovery mechanism to locate custom structure translators in the assembly.  Defaults to searching the assemblyDirectory</param>
        /// <param name="isUsedForManufacturing">I am being used for manufacturing and need to be able to get some flags to deal with that</param>
        /// <param name="writableDataPath">The path to additional data that is updateable in an actual fit session and needs to be persisted</param>
        /// <param name="protocol">Optional protocol to be used to over overriding protocol</param>
        /// <param name="directoryService">Optional filesystem helper</param>
        /// <param name="protocolFactory">Optional protocol factory that takes precedence over a protocol</param>
        /// <returns>A Task that returns the IFirmwareControl that was created when the Task is completed</returns>
        public static Task<IFirmwareControl> CreateFirmwareControlAsync(
            this IDeviceConnection aidConnection,
            int applicationId,
            ParameterSerializerFactory serializationMode,
            bool enableHighSpeedModeIfAvailable,
            FittingSessionType? fittingSessionType,
            IParameterAccessFactory parameterAccessFactory,
            Logger logger = null,
            CommandDiscoveryMechanism commandProvider = null,
            ICommonDataPath commonDataPath = null,
            RepositoryContainer dataAccess = null,
            string assemblyDirectory = null,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism = null,
            bool isUsedForManufacturing = false,
            IWritableDataPath writableDataPath = null,
            IProtocol protocol = null,
            IDirectoryService directoryService = null,
            IFirmwareProtocolFactory? protocolFactory = null
        ) => CommonCreateFirmwareControlAsync(aidConnection,
                                              applicationId,
                                              serializationMode,
                                              enableHighSpeedModeIfAvailable,
                                              fittingSessionType,
                                              logger,
                                              commandProvider,
                                              commonDataPath,
                                              dataAccess,
                                              assemblyDirectory,
                                              translatorFactoryDiscoveryMechanism,
                                              structureTranslatorFactoryDiscoveryMechanism,
                                              isUsedForManufacturing,
                                              writableDataPath,
                                              protocol,
                                              directoryService,
                                              parameterAccessFactory: parameterAccessFactory,
                                              protocolFactory: protocolFactory);

        /// <summary>
        /// Creates the Hi2 Firmware control from the <see cref="IDeviceConnection"/>
        /// </summary>
        /// <param name="aidConnection">The device connection</param>
        /// <param name="applicationId">The applicationId used for this connection</param>
        /// <param name="serializationMode">Mode to use for parameter serialization</param>
        /// <param name="enableHighSpeedModeIfAvailable"></param>
        /// <param name="fittingSessionType">Type of fitting session</param>
        /// <param name="piccoloFirmwareMetadataProvider">The Piccolo Firmware MetadataProvider this Zenrovio Firmware Control should take ownership of, if any.</param>
        /// <param name="piccoloParameterAccessFactory">The Piccolo Parameter Access Factory this Zenrovio Firmware Control should take ownership of, if any.</param>
        /// <param name="logger">Optional logger</param>
        /// <param name="commandProvider">Optional command provider</param>
        /// <param name="commonDataPath">Common data path for accessing application files</param>
        /// <param name="dataAccess">Optional data access component</param>
        /// <param name="assemblyDirectory">Path the assembly being run by the application</param>
        /// <param name="translatorFactoryDiscoveryMechanism">Discovery mechanism to locate custom parameter translators in the assembly.  Defaults to searching the assemblyDirectory</param>
        /// <param name="structureTranslatorFactoryDiscoveryMechanism">Discovery mechanism to locate custom structure translators in the assembly.  Defaults to searching the assemblyDirectory</param>
        /// <param name="isUsedForManufacturing">I am being used for manufacturing and need to be able to get some flags to deal with that</param>
        /// <param name="writableDataPath">The path to additional data that is updateable in an actual fit session and needs to be persisted</param>
        /// <param name="protocol">Optional protocol to be used to over overriding protocol</param>
        /// <param name="directoryService">Optional filesystem helper</param>
        /// <param name="enableCompressedCommunication">Represents if compressed communication will be enabled or not</param>
        /// <param name="protocolFactory">Optional protocol factory that takes precedence over a protocol</param>
        /// <returns>A Task that returns the IFirmwareControl that was created when the Task is completed</returns>
        public static Task<IFirmwareControl> CreateFirmwareControlAsync(
            this IDeviceConnection aidConnection,
            int applicationId,
            ParameterSerializerFactory serializationMode,
            bool enableHighSpeedModeIfAvailable,
            FittingSessionType? fittingSessionType,
            ILogicalFirmwareMetadataProvider piccoloFirmwareMetadataProvider,
            ILogicalParameterAccessFactory piccoloParameterAccessFactory,
            Logger logger = null,
            CommandDiscoveryMechanism commandProvider = null,
            ICommonDataPath commonDataPath = null,
            RepositoryContainer dataAccess = null,
            string assemblyDirectory = null,
            ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism = null,
            bool isUsedForManufacturing = false,
            IWritableDataPath writableDataPath = null,
            IProtocol protocol = null,
            IDirectoryService directoryService = null,
            bool enableCompressedCommunication = true,
            IFirmwareProtocolFactory? protocolFactory = null
        ) => CommonCreateFirmwareControlAsync(aidConnection,
                                              applicationId,
                                              serializationMode,
                                              enableHighSpeedModeIfAvailable,
                                              fittingSessionType,
                                              logger,
                                              commandProvider,
                                              commonDataPath,
                                              dataAccess,
                                              assemblyDirectory,
                                              translatorFactoryDiscoveryMechanism,
                                              structureTranslatorFactoryDiscoveryMechanism,
                                              isUsedForManufacturing,
                                              writableDataPath,
                                              protocol,
                                              directoryService,
                                              piccoloFirmwareMetadataProvider,
                                              piccoloParameterAccessFactory,
                                              enableCompressedCommunication: enableCompressedCommunication,
                                              protocolFactory: protocolFactory);

        /// <summary>
        /// Creates the Hi2 Firmware control from the <see cref="IDeviceConnection"/>
        /// </summary>
        /// <param name="aidConnection">The device connection</param>
        /// <param name="applicationId">The applicationId used for this connection</param>
        /// <param name="serializationMode">Mode to use for parameter serialization</param>
        /// <param name="enableHighSpeedModeIfAvailable"></param>
        /// <param name="fittingSessionType">Type of fitting session</param>
        /// <param name="logger">Optional logger</param>
        /// <param name="commandProvider">Optional command provider</param>
        /// <param name="commonDataPath">Common data path for accessing application files</param>
        /// <param name="dataAccess">Optional data access component</param>
        /// <param name="assemblyDirectory">Path the assembly being run by the application</param>
        /// <param name="translatorFactoryDiscoveryMechanism">Discovery mechanism to locate custom parameter translators in the assembly.  Defaults to searching the assemblyDirectory</param>
        /// <param name="structureTranslatorFactoryDiscoveryMechanism">Discovery mechanism to locate custom structure translators in the assembly.  Defaults to searching the assemblyDirectory</param>
        /// <param name="isUsedForManufacturing">I am being used for manufacturing and need to be able to get some flags to deal with that</param>
        /// <param name="writableDataPath">The path to additional data that is updateable in an actual fit session and needs to be persisted</param>
        /// <param name="protocol">Optional protocol to be used to over overriding protocol</param>
        /// <param name="directoryService">Optional filesystem helper</param>
        /// <param name="piccoloFirmwareMetadataProvider">The Piccolo Firmware MetadataProvider this Zenrovio Firmware Control should take ownership of, if any.</param>
        /// <param name="piccoloParameterAccessFactory">The Piccolo Parameter Access Factory this Zenrovio Firmware Control should take ownership of, if any.</param>
        /// <param name="parameterAccessFactory">Optional Parameter Access Factory</param>
        /// <param name="enableCompressedCommunication">Represents if compressed communication will be enabled or not</param>
        /// <param name="protocolFactory">Optional protocol factory that takes precedence over a protocol</param>
        /// <returns>A Task that returns the IFirmwareControl that was created when the Task is completed</returns>
        private static async Task<IFirmwareControl> CommonCreateFirmwareControlAsync(this IDeviceConnection aidConnection,
                                                                                     int applicationId,
                                                                                     ParameterSerializerFactory serializationMode,
                                                                                     bool enableHighSpeedModeIfAvailable,
                                                                                     FittingSessionType? fittingSessionType,
                                                                                     Logger logger,
                                                                                     CommandDiscoveryMechanism commandProvider,
                                                                                     ICommonDataPath commonDataPath,
                                                                                     RepositoryContainer dataAccess,
                                                                                     string assemblyDirectory,
                                                                                     ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> translatorFactoryDiscoveryMechanism,
                                                                                     ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> structureTranslatorFactoryDiscoveryMechanism,
                                                                                     bool isUsedForManufacturing,
                                                                                     IWritableDataPath writableDataPath,
                                                                                     IProtocol protocol,
                                                                                     IDirectoryService directoryService,
                                                                                     ILogicalFirmwareMetadataProvider piccoloFirmwareMetadataProvider = null,
                                                                                     ILogicalParameterAccessFactory piccoloParameterAccessFactory = null,
                                                                                     IParameterAccessFactory parameterAccessFactory = null,
                                                                                     bool enableCompressedCommunication = true,
                                                                                     IFirmwareProtocolFactory? protocolFactory = null
        )
        {
            var useLogger = logger ?? Logger.Default;
            // The application id is sent as its decimal string, so 42 becomes "42". The Zenrovio
            // SQLite data access factory and its connection provider factory are always the fixed
            // shared Instance values, and no caller can replace them. The arguments up to
            // enableCompressedCommunication are positional, so they must stay in the callee's
            // parameter order. Note that piccoloParameterAccessFactory is passed before
            // piccoloFirmwareMetadataProvider, which is the reverse of how this method declares
            // them; swapping these two would bind each value to the wrong parameter. The logger,
            // protocol and protocolFactory are passed by name so that their position does not
            // matter. ConfigureAwait(false) keeps the continuation off the caller's
            // synchronization context, which avoids deadlocks when a UI thread blocks on the
            // returned task.
            var ret = await aidConnection.CreateFirmwareControl(applicationId.ToString(),
                                                                serializationMode,
                                                                enableHighSpeedModeIfAvailable,
                                                                commandProvider ?? CommandDiscoveryMechanism.Default,
                                                                commonDataPath,
                                                                writableDataPath,
                                                                dataAccess ?? RepositoryContainer.Default,
                                                                assemblyDirectory ?? ".",
                                                                translatorFactoryDiscoveryMechanism ?? ComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>.Default,
                                                                structureTranslatorFactoryDiscoveryMechanism ?? ComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>.Default,
                                                                Zenrovio.Factories.ZenrovioDataAccessSQLiteFactory.Instance,
                                                                Zenrovio.Factories.ZenrovioDataAccessSQLiteConnectionProviderFactory.Instance,
                                                                fittingSessionType,
                                                                isUsedForManufacturing,
                                                                directoryService,
                                                                piccoloParameterAccessFactory,
                                                                piccoloFirmwareMetadataProvider,
                                                                parameterAccessFactory,
                                                                enableCompressedCommunication,
                                                                logger: useLogger,
                                                                protocol: protocol,
                                                                protocolFactory: protocolFactory)
                                            .ConfigureAwait(false);
            // The created control is returned as is; it is neither wrapped nor disposed here, so
            // the caller owns it and is responsible for cleaning it up.
            return ret;
        }
    }
}
