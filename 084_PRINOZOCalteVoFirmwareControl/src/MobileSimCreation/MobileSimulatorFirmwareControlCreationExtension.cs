/*
 * Builds a firmware control backed by a simulated protocol for mobile use, filling every omitted
 * dependency with a default. The static properties provide the defaults: a common data path under
 * the user's documents folder, a command discovery with two factories, and two translator
 * discoveries. Creation chains objects in a set order. The metadata provider is built and then
 * wrapped, the parameter definition storage is wrapped for simulation, conflict resolvers and the
 * parameter map are made over that storage, and the digital parameter access and firmware control
 * are built on top. If any step throws, the simulated protocol is disposed before the exception
 * propagates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.Serialization.Parameters.Reflection;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Parameters.Translators.StringEncoding;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.FCP.Protocols;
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
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Logging;
using PRINOZO.CalteVo.FirmwareServices;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory;
using PRINOZO.FCP.FirmwareServices;
using PRINOZO.FCP.FirmwareServices.FirmwareVersionProvider.Factory;
using PRINOZO.TeldeLia.Parameters.Translators.DateTimeEncoding;
using PRINOZO.TeldeLia.Parameters.Translators.SerialNumber;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.TeldeLia.Parameters.Translators.StringEncoding;
using PRINOZO.FCP.Parameters.ParameterMapping;
using PRINOZO.TeldeLia.DataAccess.SQLite.ConnectionProvider;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.FCP.Parameters.FirmwareMetadataProvider.Fixes;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.CalteVo.FirmwareControl.MobileSimCreation
{
    public static class MobileSimulatorFirmwareControlCreationExtension
    {
        /// <summary>
        /// Each read builds a new search object over one folder, the documents folder combined with
        /// two subfolder names.
        /// </summary>
        public static ICommonDataPath DefaultMobileCommonDataPath { get { return new CommonDataPathSearch(new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NextGen", "Assets") }); } }
        /// <summary>
        /// Each read returns a new mechanism that offers exactly the two listed component
        /// factories.
        /// </summary>
        public static ManualCommandDiscoveryMechanism DefaultGeneralCommandDiscovery
        {
            get
            {
                return new ManualCommandDiscoveryMechanism(availableComponents: new List<DeviceComponentFactory>() {
                    new HearingAidConfigurationAccessFactory(),
                    new FirmwareVersionProviderFactory() });
            }
        }

        /// <summary>
        /// Each read returns a new mechanism holding one custom translator factory.
        /// </summary>
        public static ManualComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext> DefaultCustomTranslatorDiscovery
        {
            get
            {
                return new ManualComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>(componentsToUse: new CustomTranslatorFactory[] {
                    new VolumeControlSyncFactory(),
                });
            }
        }

        /// <summary>
        /// Each read returns a new mechanism holding the five listed renaming translator factories,
        /// in this order.
        /// </summary>
        public static ManualComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext> DefaultRenamingTranslatorDiscovery
        {
            get
            {
                return new ManualComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>(componentsToUse: new ParameterRenamingTranslatorFactory[] {
                    new StringTranslatorFactory(),
                    new DateTimeTranslatorFactory(),
                    new MdaStringTranslatorFactory(),
                    new SerialNumberTranslatorFactory(),
                    new FrequencyAndLevelToToneCollectionTranslatorFactory(),
        });
            }
        }

        /// <summary>
        /// Every parameter except the configuration version may be null and is then replaced below.
        /// The hearingAidConfiguration receiver is not read in this method's body.
        /// </summary>
        public static IFirmwareControl CreateFirmwareControlForMobileSimulation(
                this IHearingAidConfiguration hearingAidConfiguration,
                FirmwareConfigurationVersion firmwareConfigurationVersion,
                ComponentFactory<InstrumentValueTranslatorCreationContext> valueTranslatorFactory = null,
                ComponentFactory<ParameterMapCreationContext> parameterMapFactory = null,
                ManualCommandDiscoveryMechanism generalCommandDiscovery = null,
                RepositoryContainer sqliteRepositories = null,
                ICommonDataPath commonDataPath = null,
                Logger logger = null,
                IWritableDataPath writableDataPath = null)
        {
            logger = logger ?? Logger.Common();
            // The common data path is resolved first because the writable data path and the
            // default repositories below are both derived from it.
            commonDataPath = commonDataPath ?? DefaultMobileCommonDataPath;
            parameterMapFactory = parameterMapFactory ?? new ParameterMapFactory();
            writableDataPath = writableDataPath ?? new DefaultWritableDataPath(commonDataPath);
            generalCommandDiscovery = generalCommandDiscovery ?? DefaultGeneralCommandDiscovery;
            sqliteRepositories = sqliteRepositories ?? GetDefaultRepositoryContainer(commonDataPath);
            // The default value translator factory is given fresh instances of the two default
            // translator discoveries.
            valueTranslatorFactory = valueTranslatorFactory ?? new InstrumentValueTranslatorFactory(DefaultCustomTranslatorDiscovery, DefaultRenamingTranslatorDiscovery);

            // The protocol is created outside the try block so that the catch block can dispose
            // it.
            var protocol = new SimulatedProtocol(firmwareConfigurationVersion, logger);
            try
            {
                // The metadata provider comes from the default set created for simulation, with a
                // logger bound to the firmware control category.
                IFirmwareMetadataProvider metadataProvider = ManufacturerDataArea.DefaultMdaSet.CreateForSimulation(commonDataPath, logger.BindCategory(typeof(IFirmwareControl)));
                metadataProvider = AddMetadataProviderFixes(metadataProvider);

                var nameResolver = DefaultParameterNameResolver.Common;

                // Make this same sized dpa as otherwise would be the case, alternates on bytes
                IParameterDefinitionStorage parameterDefinitionStorage = new ParameterDefinitionStorage(new ParameterStateFactory(metadataProvider, logger), firmwareConfigurationVersion, logger, "DPA");
                // The plain storage is wrapped so that image-select and support sizes alternate.
                // Later steps use this wrapper.
                parameterDefinitionStorage = new SimulationParameterDefinitionStorage(parameterDefinitionStorage, SimulatorDefaultImageSelectSize.Alternating, SimulatorDefaultSupportSize.Alternating);

                // Two dual-image resolvers, both requiring distinct names, come before the fully
                // qualified resolver in the composite. The same resolver instance is later passed
                // to the access configuration.
                var parameterConflictResolver = new CompositeParameterNameConflictResolver(
                    new MorseDualImageConflictResolver(protocol, parameterDefinitionStorage, 
                        DualImageConflictResolverBase.Mode.ParameterNamesMustBeDistinct),
                    new FaradayDualImageConflictResolver(protocol, parameterDefinitionStorage, 
                        DualImageConflictResolverBase.Mode.ParameterNamesMustBeDistinct),
                    FullyQualifiedParameterNameConflictResolver.Common);

                var parameterMapContext = new ParameterMapCreationContext(parameterDefinitionStorage, nameResolver, logger, parameterConflictResolver);
                // The map is produced through the factory, which may be a caller-supplied one, and
                // cast to IParameterMap. If the component has another type, the cast throws and
                // the protocol is disposed.
                var parameterMap = (IParameterMap)parameterMapFactory.CreateComponent(parameterMapContext);

                // The configuration receives the same protocol, metadata provider, name resolver,
                // factories and resolver used above, so the access object and the map it is given
                // rest on the same inputs.
                var dpaConfiguration = new DigitalParameterAccessConfiguration(protocol, metadataProvider, nameResolver, valueTranslatorFactory, parameterMapFactory, parameterConflictResolver);
                var dpa = DigitalParameterAccessFactory.Common.Create(
                        protocol: protocol,
                        parameterMap: parameterMap,
                        definitionStorage: parameterDefinitionStorage,
                        configuration: dpaConfiguration,
                        firmwareConfigurationVersion: firmwareConfigurationVersion);

                // Reflection serialization is used, no creation data is passed, and the
                // repositories resolved above become the control's data access.
                return new PRINOZO.FCP.FirmwareControl.FirmwareControl(
                        protocol: protocol,
                        commandDiscovery: generalCommandDiscovery,
                        parameterProvider: dpa,
                        serializationMode: new ReflectionParameterSerializerFactory(),
                        ssiMetadataProvider: metadataProvider,
                        writableDataPath: writableDataPath,
                        firmwareConfigurationVersion: firmwareConfigurationVersion,
                        firmwareControlCreationData: null,
                        dataAccess: sqliteRepositories,
                        logger: logger);
            }
            catch
            {
                // The protocol is disposed only on failure; on success the returned control holds
                // it. A bare throw rethrows the original exception with its stack trace.
                protocol.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Binds a context to the data path, then lets a manual SQLite discovery over the four
        /// listed providers build the repository bundle.
        /// </summary>
        private static RepositoryContainer GetDefaultRepositoryContainer(
                ICommonDataPath commonDataPath)
        {
            var context = new RepositoryBindingContext(commonDataPath);

            var possibleProviders = new List<RepositoryProvider>()
            {
                new SQLiteModelMeasurementRepositoryProvider(),
                new PRINOZO.TeldeLia.DataAccess.SQLite.HearingAidProductDataSQLiteConnectionProvider(),
                new SQLiteMelverexSegmentProviderFactory(),
                new PRINOZO.TeldeLia.DataAccess.SQLite.MelverexMasterSQLiteConnectionProvider()
            };

            var discovery = new SQLiteManualDiscoveryMechanism(commonDataPath, possibleProviders);
            return discovery.CreateDataAccessBundle(context);
        }

        /// <summary>
        /// Wraps the provider twice. The voice notification wrapper is innermost and the Bluetooth
        /// pairing wrapper is outermost, so callers see the outer one.
        /// </summary>
        private static IFirmwareMetadataProvider AddMetadataProviderFixes(IFirmwareMetadataProvider metadataProvider)
        {
            metadataProvider = new VoiceNotificationMetadataProvider(metadataProvider);
            metadataProvider = new BluetoothPairingMetadataProvider(metadataProvider);

            return metadataProvider;
        }
    }
}
