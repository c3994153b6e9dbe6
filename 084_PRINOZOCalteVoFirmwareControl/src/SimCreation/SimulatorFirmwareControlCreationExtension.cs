/*
 * Builds a simulated firmware control whose parameters are filled with default values and which
 * has a given marketed configuration written into it. The public method creates the simulated
 * protocol and resolves the data paths. The private method builds the metadata provider and the
 * parameter access, writes and commits the defaults, creates the control, and then writes the
 * configuration through the control's configuration component. If any step fails, the protocol is
 * disposed and the exception is rethrown.
 */
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.Serialization.Parameters.Compiled;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.SimulatorProtocol;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.CalteVo.FirmwareServices;
using PRINOZO.FCP.FirmwareServices;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.DataAccess;
using PRINOZO.FCP.Parameters.FirmwareMetadataProvider.Fixes;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.CalteVo.FirmwareControl.SimCreation
{
    public static class SimulatorFirmwareControlCreationExtension
    {
        /// <summary>
        /// Extension on the marketed configuration; the version given here is used only to create
        /// the simulated protocol.
        /// </summary>
        public static IFirmwareControl CreateFirmwareControlWithZenrovioMdaForSimulation(
            this IMarketedHearingAidConfiguration marketedHearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ICommonDataPath commonDataPath = null,
            RepositoryContainer dataAccess = null,
            Logger logger = null,
            IWritableDataPath writableDataPath = null)
        {
            logger = logger ?? Logger.Common();
            // Without a common data path, the shared common data path instance is used.
            commonDataPath = commonDataPath ?? TeldeLiaDataPath.CommonInstance;

            var protocol = new SimulatedProtocol(firmwareConfigurationVersion, logger);
            try
            {
                // The writable path is resolved inside the try block, so a failure here also
                // disposes the protocol.
                writableDataPath = writableDataPath ?? new DefaultWritableDataPath(commonDataPath);
                return CreateFirmwareControl(marketedHearingAidConfiguration, protocol, commonDataPath, dataAccess, logger, writableDataPath);
            }
            catch
            {
                protocol.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Order matters: defaults are written and committed before the control exists, and the
        /// configuration write happens last, through a component the control provides.
        /// </summary>
        private static IFirmwareControl CreateFirmwareControl(IMarketedHearingAidConfiguration marketedHearingAidConfiguration,
            SimulatedProtocol protocol,
            ICommonDataPath commonDataPath,
            RepositoryContainer dataAccess,
            Logger logger,
            IWritableDataPath writableDataPath)
        {
            logger = logger ?? Logger.Common();

            IFirmwareMetadataProvider metadataProvider = ManufacturerDataArea.DefaultMdaSet.CreateForSimulation(commonDataPath,
                logger.BindCategory(typeof(IFirmwareControl)));

            metadataProvider = AddMetadataProviderFixes(metadataProvider);

            // The version is read back from the protocol's configuration command rather than taken
            // from the caller, so the access and the control use whatever the simulated protocol
            // reports.
            var firmwareConfigurationCommand = protocol.GetComponent<PRINOZO.FCP.Protocols.Commands.IFirmwareConfigurationCommand>();
            var firmwareConfigurationVersion = firmwareConfigurationCommand.GetFirmwareConfigurationVersion(false);

            var parameterAccess = DigitalParameterAccess.Create(
                protocol: protocol,
                firmwareMetadataProvider: metadataProvider,
                parameterNameResolver: PRINOZO.Common.Parameters.NameResolvers.DefaultParameterNameResolver.Common,
                logger: logger.BindCategory(typeof(DigitalParameterAccess)),
                valueTranslatorFactory: new InstrumentValueTranslatorFactory(),
                parameterMapFactory: new ParameterMapFactory(),
                firmwareConfigVersion: firmwareConfigurationVersion);

            // Defaults are fetched for every available simple parameter name and written with the
            // RER mirroring option. CommitWrites then applies the staged writes.
            var defaultValues = parameterAccess.GetDefaultValuesFor(parameterAccess.AvailableSimpleParameterNames);

            parameterAccess.WriteValues(defaultValues, MirroredParameterOption.RER);
            parameterAccess.CommitWrites();

            // Without supplied data access, an empty repository container is created with its own
            // logger category.
            dataAccess = dataAccess ?? new RepositoryContainer(Enumerable.Empty<object>(), logger.BindCategory(typeof(RepositoryBindingContext)));

            // Unlike the mobile simulator path, this one uses reflection command discovery and the
            // shared compiled serializer factory.
            var firmwareControl = new PRINOZO.FCP.FirmwareControl.FirmwareControl(
                    protocol: protocol,
                    commandDiscovery: new ReflectionCommandDiscoveryMechanism(),
                    parameterProvider: parameterAccess,
                    serializationMode: CompiledParameterSerializerFactory.Common,
                    ssiMetadataProvider: metadataProvider,
                    writableDataPath: writableDataPath,
                    firmwareConfigurationVersion: firmwareConfigurationVersion,
                    firmwareControlCreationData: null,
                    dataAccess: dataAccess,
                    logger: logger);

            // The asynchronous configuration write is waited on synchronously, so the control is
            // returned only after the write has finished.
            firmwareControl.GetComponent<IHearingAidConfigurationAccess>().WriteHearingAidConfigurationAsync(marketedHearingAidConfiguration, firmwareConfigurationVersion).AwaitSynchronously();

            return firmwareControl;
        }

        /// <summary>
        /// Applies the same two metadata wrappers in the same order as the mobile simulator
        /// creation.
        /// </summary>
        private static IFirmwareMetadataProvider AddMetadataProviderFixes(IFirmwareMetadataProvider metadataProvider)
        {
            metadataProvider = new VoiceNotificationMetadataProvider(metadataProvider);
            metadataProvider = new BluetoothPairingMetadataProvider(metadataProvider);

            return metadataProvider;
        }
    }
}
