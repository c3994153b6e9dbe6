/*
 * Builds virtual hearing aid objects for a hearing aid configuration key and firmware
 * configuration version. The public CreateVirtualHearingAid overloads fill in a default firmware
 * version and, for platforms where IsPiccolo() holds, a logical parameter interface version. They
 * then hand off to a private builder. That builder checks the database code contract version and
 * whether the configuration is supported, then loads channel and preset configurations. It wires
 * one SerializationOrchestrator into a chain of wrappers and creates features, and after them
 * services, through discovery mechanisms. When the subclass reports that it uses an
 * electro-acoustic model, it also gathers model inputs and builds an ElectroAcousticModel. Only
 * after the aid exists does InitializeParameterValues fetch initial values from the provider and
 * deserialize them, throwing if any registered parameter has no value.
 * ThisFactoryUsesElectroAcousticModel also picks the default FactoryOptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.AcousticTranslations.Factory;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;

namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// ThisFactoryUsesElectroAcousticModel is the one abstract member here, so a subclass mainly
    /// decides whether its aids carry an electro-acoustic model. The rest of the build pipeline is
    /// shared.
    /// </summary>
    public abstract class VirtualHearingAidFactoryBase : IVirtualHearingAidFactory
    {
#pragma warning disable CA2213 // Disposable fields should be disposed
        /// <summary>
        /// Logger used by every aid built here, except clones, which get a labelled wrapper around
        /// it.
        /// </summary>
        private readonly Logger _logger;
        /// <summary>
        /// Asked for the feature factories that support a given FeatureFactoryContext. The
        /// factories it returns decide which features each aid gets.
        /// </summary>
        private readonly FeatureDiscoveryMechanism _featureDiscoveryMechanism;
        /// <summary>
        /// When non-null, this dictionary replaces the feature data lookup in the database for
        /// every aid this instance builds, whatever the configuration key.
        /// </summary>
        private readonly IReadOnlyDictionary<string, FeatureData> _featureDataOverride;
        private readonly IReadOnlyDictionary<string, ServiceData> _serviceDataOverride;
        private readonly VirtualFittingServiceDiscoveryMechanism _serviceDiscoveryMechanism;
#pragma warning restore CA2213 // Disposable fields should be disposed

        /// <summary>
        /// Holds the options passed to the constructor. It stays null until FactoryOptions first
        /// computes a default.
        /// </summary>
        private IFactoryOptions _providedFactoryOptions;
        /// <summary>
        /// Uses the given options if any. Otherwise it stores Fitting for factories that use the
        /// electro-acoustic model and Patient for the rest, and every later read returns that
        /// stored value.
        /// </summary>
        public IFactoryOptions FactoryOptions => _providedFactoryOptions ??=
            ThisFactoryUsesElectroAcousticModel ?
                PRINOZO.VirtualFitting.ComponentFramework.Data.FactoryOptions.Fitting :
                PRINOZO.VirtualFitting.ComponentFramework.Data.FactoryOptions.Patient;

        /// <summary>
        /// Controls four things: whether model inputs are created, whether an ElectroAcousticModel
        /// is built, whether a second initialization pass runs for acoustic parameters, and which
        /// default FactoryOptions is chosen.
        /// </summary>
        protected abstract bool ThisFactoryUsesElectroAcousticModel { get; }

        /// <summary>
        /// The version of the Melverex database code contract that this <see cref="VirtualHearingAidFactoryBase"/> code is written against.
        /// 
        /// This number MUST match the value in the database's <see cref="Version"/> entity.
        /// </summary>
        private const int ExpectedMelverexCodeContractVersion = 6;

        /// <summary>
        /// Every argument except commonDataPath and dataAccess is optional. Each null falls back to
        /// a default: reflection-based discovery, the shared directory service, the application
        /// cache, or the common logger. dataAccess is stored as given, and every creation path
        /// reads repositories from it.
        /// </summary>
        public VirtualHearingAidFactoryBase(
            ICommonDataPath commonDataPath,
            RepositoryContainer dataAccess, 
            FeatureDiscoveryMechanism featureDiscoveryMechanism = null,
            VirtualFittingServiceDiscoveryMechanism serviceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> eaModelDiscoveryMechanism = null,
            IReadOnlyDictionary<string, FeatureData> featureDataOverride = null,
            IReadOnlyDictionary<string, ServiceData> serviceDataOverride = null,
            IApplicationCache applicationCacheOverride = null,
            Logger logger = null,
            IDirectoryService directoryServiceOverride = null,
            IFactoryOptions factoryOptions = null)
        {
            // commonDataPath goes through ThrowIfNull before it is stored. dataAccess, a few lines
            // below, does not.
            CommonDataPath = commonDataPath.ThrowIfNull(nameof(commonDataPath));
            // This directory service is later given to AcousticParamNameToDefinitionMapFactory
            // when unmodeled aids are checked for acoustic parameters.
            DirectoryService = directoryServiceOverride ?? PRINOZO.Common.Serialization.DirectoryService.Common;

            DataAccess = dataAccess;

            // Default discovery loads feature factories by reflection from DLLs whose names match
            // the pattern, searching all subdirectories.
            _featureDiscoveryMechanism = featureDiscoveryMechanism ??
                new ReflectionFeatureDiscoveryMechanism(null, "*VirtualFitting.Features*.dll", SearchOption.AllDirectories, null);

            // Default service discovery works the same way, with its own file name pattern for
            // service assemblies.
            _serviceDiscoveryMechanism = serviceDiscoveryMechanism ??
                new ReflectionVirtualFittingServiceDiscoveryMechanism(null, "*.VirtualFitting.*Services*.dll", SearchOption.AllDirectories, null);

            // No default is chosen here, so a null mechanism is passed as is to
            // ElectroAcousticModel and to the creation data.
            ModelDiscoveryMechanism = eaModelDiscoveryMechanism;

            _featureDataOverride = featureDataOverride;
            _serviceDataOverride = serviceDataOverride;

            // This cache is shared with HearingAidConfigurationFactory, both factory contexts and
            // each built aid.
            ApplicationCache = applicationCacheOverride ?? PRINOZO.Common.ComponentFramework.Utils.ApplicationCache.Common;

            _logger = logger ?? Logger.Common();

            // A null value here leaves FactoryOptions to choose its default lazily on first read.
            _providedFactoryOptions = factoryOptions;
        }

        /// <summary>
        /// A factory that builds aids the way the creation data describes: from its feature and service factories and
        /// data, with its data sources and options.
        /// </summary>
        protected VirtualHearingAidFactoryBase(VirtualHearingAidCreationData virtualHearingAidCreationData)
            : this(
                virtualHearingAidCreationData.CommonDataPath,
                virtualHearingAidCreationData.RepositoryContainer,
                new ManualFeatureDiscoveryMechanism(virtualHearingAidCreationData.FeatureFactories),
                new ManualVirtualFittingServiceDiscoveryMechanism(virtualHearingAidCreationData.ServiceFactories),
                virtualHearingAidCreationData.ModelDiscoveryMechanism,
                virtualHearingAidCreationData.FeatureDataDictionary,
                virtualHearingAidCreationData.ServiceDataDictionary,
                virtualHearingAidCreationData.ApplicationCache,
                virtualHearingAidCreationData.Logger,
                virtualHearingAidCreationData.DirectoryService,
                virtualHearingAidCreationData.ServiceFactoryContext.FactoryOptions)
        {
        }

        /// <summary>
        /// Convenience overload: it wraps the single access object in a function that returns it
        /// whatever firmware version is resolved.
        /// </summary>
        public IVirtualHearingAid CreateVirtualHearingAid(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FirmwareConfigurationVersion firmwareConfigurationVersion = null,
            int manufacturingVariationPackageId = 0
            ) =>
                CreateVirtualHearingAid(hearingAidConfigurationKey, initialParameterValueProvider,
                    _ => parameterPropertyAndQuantizationAccess, patientData, targetPreferences,
                    firmwareConfigurationVersion, manufacturingVariationPackageId);

        /// <summary>
        /// Main public entry point. It checks the contract version first, then resolves a missing
        /// firmware version and, for IsPiccolo() platforms, the logical parameter interface
        /// version. Only after that does it call the access function, so the access it gets matches
        /// the firmware version that was actually resolved.
        /// </summary>
        public IVirtualHearingAid CreateVirtualHearingAid(IHearingAidConfigurationKey hearingAidConfigurationKey, IInitialParameterValueProvider initialParameterValueProvider,
            Func<FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> getParameterPropertyAndQuantizationAccessFunc, IPatientData patientData,
            ITargetPreferences targetPreferences, FirmwareConfigurationVersion firmwareConfigurationVersion = null, int manufacturingVariationPackageId = 0)
        {
            VerifyMelverexDatabaseCodeContractVersion();

            // A null firmware version means the configuration's default. If the database has no
            // default either, an InvalidDataException naming the configuration ID is thrown.
            if (firmwareConfigurationVersion == null)
            {
                firmwareConfigurationVersion = hearingAidConfigurationKey.GetDefaultFirmwareConfigurationVersion(DataAccess);
                if (firmwareConfigurationVersion == null)
                {
                    throw new InvalidDataException(
                        $"Cannot find default FirmwareConfiguration for HearingAidConfiguration ID {hearingAidConfigurationKey.HearingAidConfigurationId}");
                }
            }

            // This stays null on platforms other than IsPiccolo(), and null is what the feature
            // and service contexts then receive.
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion = null;
            // Only here is a missing version an error. For example, an IsPiccolo() platform with
            // no version found throws, naming both the ID and the firmware configuration.
            if (firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                logicalParameterInterfaceVersion = hearingAidConfigurationKey.GetLogicalParameterInterfaceVersionWithFirmwareConfig(
                    firmwareConfigurationVersion, DataAccess);
                if (logicalParameterInterfaceVersion == null)
                {
                    throw new InvalidDataException(
                        $"Cannot find LpiVersion for HearingAidConfiguration ID {hearingAidConfigurationKey.HearingAidConfigurationId}, FWConfig {firmwareConfigurationVersion}");
                }
            }

            // The access function is called with the resolved version, so a caller that passed a
            // null firmware version still gets access built for the default one.
            var instrument = CreateVirtualHearingAid(hearingAidConfigurationKey, firmwareConfigurationVersion, logicalParameterInterfaceVersion, initialParameterValueProvider,
                getParameterPropertyAndQuantizationAccessFunc(firmwareConfigurationVersion),
                patientData, targetPreferences, manufacturingVariationPackageId);
            return instrument;
        }

        /// <summary>
        /// Rejects a database whose contract version is higher than the constant. Equal or lower
        /// versions pass: with the constant at 6, a database reporting 7 throws, and one reporting
        /// 6 or 5 does not.
        /// </summary>
        private void VerifyMelverexDatabaseCodeContractVersion()
        {
            // The version repository is looked up on every call, so each aid built checks the
            // contract anew.
            var versionDataProvider = DataAccess.GetRepository<IVersionDataProvider>();
            versionDataProvider.ThrowIfNull(nameof(versionDataProvider));

            var databaseCodeContractVersion = versionDataProvider.GetCodeContractVersion();
            if (databaseCodeContractVersion > ExpectedMelverexCodeContractVersion)
            {
                throw new InvalidDataException(
                    $"The Melverex database code contract version of {databaseCodeContractVersion} is ahead of the expected version of {ExpectedMelverexCodeContractVersion}. " +
                    $"Please make sure there are code changes made and then increment the {nameof(ExpectedMelverexCodeContractVersion)} to match that of the database.");
            }
        }


        /// <summary>
        /// Builds the aid and then fills its parameters. Unlike the overload above, it does no
        /// default lookup, so firmwareConfigurationVersion must already be set, since later steps
        /// read its FirmwarePlatform.
        /// </summary>
        public IVirtualHearingAid CreateVirtualHearingAid(IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            int manufacturingVariationPackageId = 0)
        {
            var instrument = CreateVirtualHearingAid(hearingAidConfigurationKey, firmwareConfigurationVersion, logicalParameterInterfaceVersion, manufacturingVariationPackageId,
                    parameterPropertyAndQuantizationAccess, patientData, targetPreferences, initialParameterValueProvider);

            // Initialization has to come after construction, because the set of registered
            // parameters is known only once the features have been created against the
            // orchestrator.
            InitializeParameterValues(instrument, hearingAidConfigurationKey, firmwareConfigurationVersion, initialParameterValueProvider, parameterPropertyAndQuantizationAccess);

            return instrument;
        }
        /// <summary>
        /// This version assumes we want the logger to know that we are creating a cloned instrument.
        /// </summary>
        public IVirtualHearingAid CreateVirtualHearingAidClone(IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences, string callerName,
            int manufacturingVariationPackageId = 0)
        {
            // A null caller name yields the label "Cloned Virtual Hearing Aid for Unknown".
            var loggerLabel = $"Cloned Virtual Hearing Aid for {(callerName ?? "Unknown")}";
            // The factory logger is wrapped first in FixedSeverityLogger with LogLevel.Info and
            // then in PrefixedCategoryLogger with the label. The result is passed as the logger
            // override, so the clone's contexts, features, services and model all use it.
            Logger clonedLogger = new PrefixedCategoryLogger(new FixedSeverityLogger(_logger, LogLevel.Info), loggerLabel);

            var hearingAidConfiguration = CreateVirtualHearingAid(
                hearingAidConfigurationKey,
                firmwareConfigurationVersion,
                logicalParameterInterfaceVersion,
                manufacturingVariationPackageId,
                parameterPropertyAndQuantizationAccess,
                patientData, targetPreferences,                     
                initialParameterValueProvider,
                clonedLogger
                );

            // Clones get the same two-pass initialization as aids built through the regular
            // overload.
            InitializeParameterValues(hearingAidConfiguration, hearingAidConfigurationKey, firmwareConfigurationVersion, initialParameterValueProvider, parameterPropertyAndQuantizationAccess);

            return hearingAidConfiguration;
        }

        /// <summary>
        /// Runs one or two deserialization passes. The first covers all registered parameters,
        /// using digital values when the aid has no model and modeled values when it has one. The
        /// second runs only for model-using factories and covers the acoustic parameters derived
        /// from the model.
        /// </summary>
        private void InitializeParameterValues(IVirtualHearingAid virtualHearingAid, IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess)
        {
            IReadOnlyCollection<ParameterIdentifier> registeredParameters = virtualHearingAid.SerializationOrchestrator.RegisteredParameters;
            
            //This case happens with Unmodeled VHAs, if they have not yet created their empty model (which happens on first Deserialized).
            //Therefore, we are going to check again here.
            if (virtualHearingAid.ElectroAcousticModel == null)
            {
                ThrowExceptionIfRegisteredParametersContainsAcoustic(virtualHearingAid, registeredParameters);
            }

            InstrumentValues digitalInstrumentValues = null;
            InstrumentValues acousticInstrumentValues = null;

            // The branch decides which kind of InstrumentValues reaches SetInitialParameterValues.
            // That method deserializes ModeledInstrumentValues directly and casts anything else to
            // DigitalInstrumentValues.
            if (virtualHearingAid.ElectroAcousticModel == null)
            {
                digitalInstrumentValues = initialParameterValueProvider.GetInitialDigitalInstrumentValues(virtualHearingAid,
                    registeredParameters, parameterPropertyAndQuantizationAccess);
            }
            else
            {
                acousticInstrumentValues = initialParameterValueProvider.GetInitialModeledInstrumentValues(virtualHearingAid,
                    registeredParameters, parameterPropertyAndQuantizationAccess);
            }
            
            // Exactly one of the two locals was assigned above, and the null-coalescing picks it.
            SetInitialParameterValues(acousticInstrumentValues ?? digitalInstrumentValues, registeredParameters, virtualHearingAid.SerializationOrchestrator, hearingAidConfigurationKey, firmwareConfigurationVersion);

            // This keys on the factory flag, not on the aid. When the flag is true the private
            // builder always creates an ElectroAcousticModel, so ElectroAcousticModel below is not
            // null.
            if (ThisFactoryUsesElectroAcousticModel)
            {
                // The model's IAcousticValuePairGenerator derives the acoustic parameter list from
                // the registered parameters. Those are then checked and deserialized as a separate
                // set.
                var acousticParameterNames = virtualHearingAid.ElectroAcousticModel.GetComponent<IAcousticValuePairGenerator>()
                    .GetAcousticParametersFromList(registeredParameters, virtualHearingAid.ElectroAcousticModel);

                var acousticInstrumentValueProvider =
                    initialParameterValueProvider.GetInitialModeledInstrumentValues(virtualHearingAid, acousticParameterNames, parameterPropertyAndQuantizationAccess);

                SetInitialParameterValues(acousticInstrumentValueProvider, acousticParameterNames, virtualHearingAid.SerializationOrchestrator, hearingAidConfigurationKey, firmwareConfigurationVersion);
            }
        }

        /// <summary>
        /// Builds a throwaway aid with null patient data, null target preferences and an
        /// EmptyInitialParameterValueProvider, and skips initialization. It returns only the
        /// parameters the features registered. This still runs the whole pipeline, including
        /// discovery and feature creation.
        /// </summary>
        public IEnumerable<ParameterIdentifier> GetVhaParameterIdentifiers(
            IHearingAidConfigurationKey hearingAidConfigurationKey, 
            FirmwareConfigurationVersion firmwareConfigurationVersion, 
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion, 
            int manufacturingVariationPackageId,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess) =>
                CreateVirtualHearingAid(hearingAidConfigurationKey, firmwareConfigurationVersion, logicalParameterInterfaceVersion, manufacturingVariationPackageId, parameterPropertyAndQuantizationAccess,
                        null, null, new EmptyInitialParameterValueProvider()).SerializationOrchestrator.RegisteredParameters;

        /// <summary>
        /// Loads the acoustic definition map for the aid's firmware version and resolves its
        /// dependencies. It then collects every registered parameter defined as Acoustic and throws
        /// if there is at least one, listing each on its own line.
        /// </summary>
        private void ThrowExceptionIfRegisteredParametersContainsAcoustic(IVirtualHearingAid virtualHearingAid, IReadOnlyCollection<ParameterIdentifier> registeredParameters)
        {
            // The creation context is given the aid's firmware version and null as its second
            // argument.
            var eaModelCreationContext = new EAModelCreationContext(virtualHearingAid.FirmwareConfigurationVersion, null);
            var paramNameToDefinitionMapFactory = new AcousticParamNameToDefinitionMapFactory(DirectoryService);
            var paramNameToDefinitionMap = (IAcousticParamNameToDefinitionMap)paramNameToDefinitionMapFactory.CreateComponent(eaModelCreationContext);
            
            //The map of <ParameterName, Map> -- only exists after dependency resolver
            DependencyResolver.ResolveSingle(paramNameToDefinitionMap, new[] { CommonDataPath });

            var paramsStringBuilder = new StringBuilder();
            foreach (var registeredParameter in registeredParameters)
            {
                // The ContainsKey guard skips parameters the map does not define, so those never
                // count as acoustic.
                if (paramNameToDefinitionMap.ParamNameToDefinitionMap.ContainsKey(registeredParameter.Name) && 
                    paramNameToDefinitionMap.ParamNameToDefinitionMap[registeredParameter.Name].AnchoredAcousticProperty == AnchoredAcousticProperty.Acoustic)
                {
                    paramsStringBuilder.AppendLine(registeredParameter.ToString());
                }
            }

            // A non-empty builder means at least one acoustic parameter was found, so the
            // unmodeled aid cannot take them.
            if (paramsStringBuilder.Length > 0)
            {
                throw new InvalidOperationException("This code is using an UnmodeledVirtualHearingAid, " +
                                                    $"yet Features were included which use Acoustic parameters.  The following Acoustic parameters must " +
                                                    $"somehow be excluded from your Features:\r\n{paramsStringBuilder.ToString()}");
            }
        }

        /// <summary>
        /// Passed to the configuration factory, the service context, the creation data and every
        /// aid.
        /// </summary>
        public IApplicationCache ApplicationCache { get; }

        /// <summary>
        /// Source of all repositories: version, channel, preset, support, feature and service data,
        /// plus model-input providers.
        /// </summary>
        public RepositoryContainer DataAccess { get; }

        public ICommonDataPath CommonDataPath { get; }

        public IDirectoryService DirectoryService { get; }

        /// <summary>
        /// May be null. It is forwarded unchanged to ElectroAcousticModel and the creation data.
        /// </summary>
        public ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> ModelDiscoveryMechanism { get; }

        /// <summary>
        /// Creates the data that describes how a VirtualHearingAid was created.
        /// </summary>
        private VirtualHearingAidCreationData CreateVirtualHearingAidCreationData(
            IReadOnlyList<FeatureFactory> featureFactories, IReadOnlyList<VirtualFittingServiceFactory> serviceFactories,
            FeatureFactoryContext featureFactoryContext,
            VirtualFittingServiceFactoryContext serviceFactoryContext, IParameterPropertyAndQuantizationAccessWrapper parameterPropertyAndQuantizationAccess,
            IInitialParameterValueProvider initialParameterValueProvider,
            Logger logger,
            IDirectoryService directoryServiceOverride = null,
            IFactoryOptions factoryOptions = null
            ) => new VirtualHearingAidCreationData(
                featureFactories, serviceFactories,
                featureFactoryContext, serviceFactoryContext, CommonDataPath, DataAccess,
                ModelDiscoveryMechanism, parameterPropertyAndQuantizationAccess, initialParameterValueProvider,
                ApplicationCache, logger, directoryServiceOverride);

        /// <summary>
        /// Core builder shared by the public overloads, the clone path and
        /// GetVhaParameterIdentifiers. The order matters: checks and configuration loading first,
        /// then the orchestrator chain, then features, then services (whose context holds the
        /// features), then corrections, and the model last.
        /// </summary>
        private IVirtualHearingAid CreateVirtualHearingAid(IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            int manufacturingVariationPackageId,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            IInitialParameterValueProvider initialParameterValueProvider, Logger loggerOverride = null)
        {
            // Only the clone path supplies an override. Everything else logs through the factory's
            // logger.
            Logger logger = loggerOverride ?? _logger;

            // Checking here as well covers the callers that bypass the first public overload, such
            // as GetVhaParameterIdentifiers.
            VerifyMelverexDatabaseCodeContractVersion();

            // Unsupported or invalid configurations are rejected before any channel or preset data
            // is read.
            VerifyConfigurationIsSupported(hearingAidConfigurationKey, firmwareConfigurationVersion);

            // Each missing repository produces an InvalidOperationException that names the
            // interface it needed.
            var channelConfigurationDataProvider = DataAccess.GetRepository<IChannelConfigurationDataProvider>();
            if (channelConfigurationDataProvider == null)
            {
                throw new InvalidOperationException("Could not find a data repository that implements IChannelConfigurationDataProvider.");
            }

            var channelConfigurations = channelConfigurationDataProvider.GetChannelConfiguration(hearingAidConfigurationKey.HearingAidConfigurationId);

            var presetConfigurationDataProvider = DataAccess.GetRepository<IPresetConfigurationDataProvider>();
            if (presetConfigurationDataProvider == null)
            {
                throw new InvalidOperationException("Could not find a data repository that implements IPresetConfigurationDataProvider.");
            }

            var presetConfigurations = presetConfigurationDataProvider.GetPresetConfiguration(hearingAidConfigurationKey.HearingAidConfigurationId);

            // This configuration object feeds the feature and service contexts, the service data
            // lookup, the model inputs and the aid itself.
            var hearingAidConfiguration = HearingAidConfigurationFactory.Common.CreateHearingAidConfiguration(hearingAidConfigurationKey, DataAccess, ApplicationCache);

            // The list starts empty but is handed to the correcting orchestrator by reference. It
            // is filled only after services exist, and still before any deserialization runs.
            var parameterCorrections = new List<IParameterCorrection>();

            var parameterPropertyAccessWrapper = new ParameterPropertyAndQuantizationAccessWrapper(parameterPropertyAndQuantizationAccess);

            // One orchestrator instance plays three roles through these aliases: parameter
            // registry, deserialization notifier and serialization transaction factory.
            var serializationOrchestrator = new SerializationOrchestrator(logger);
            var parameterRegistry = serializationOrchestrator;
            var deserializationNotifier = serializationOrchestrator;
            var serializationTransactionFactory = serializationOrchestrator;

            // Adds the parameter corrections on top of the base orchestrator. Adjustments use this
            // layer as their notifier.
            FeatureCorrectingSerializationOrchestrator featureSerializationOrchestrator =
                new FeatureCorrectingSerializationOrchestrator(serializationOrchestrator, parameterCorrections);

            var deserializationNotifierEnvelopingParameterCorrector = featureSerializationOrchestrator;

            // The outermost wrapper is the one given to the model inputs, the ElectroAcousticModel
            // and the aid.
            var wrappedDeserializationOrchestrator = new WrappedDeserializationOrchestrator(featureSerializationOrchestrator);

            // Both dictionaries use the constructor overrides when they are set. Otherwise they
            // come from database repositories.
            var featureDataDictionary = GetFeatureDataDictionary(hearingAidConfigurationKey, firmwareConfigurationVersion);
            var serviceDataDictionary = GetServiceDataDictionary(hearingAidConfiguration, firmwareConfigurationVersion);

            // The value provider factory is given the same orchestrator in its registry,
            // transaction and notifier roles, plus the access wrapper.
            var parameterValueProviderFactory = new ParameterValueProviderFactory(
                parameterRegistry, serializationTransactionFactory, deserializationNotifier, parameterPropertyAccessWrapper);

            // These suppressors are shared by the adjustment factory and the finished aid, so both
            // work on the same suppression state.
            var modelChangedEventSuppressor = new ModelChangedEventSuppressor();
            var targetChangedEventSuppressor = new TargetChangedEventSuppressor();

            var adjustmentFactory = new AdjustmentFactory(serializationTransactionFactory, deserializationNotifierEnvelopingParameterCorrector, parameterValueProviderFactory,
                    modelChangedEventSuppressor, targetChangedEventSuppressor);

            // Without the model this stays null, and the feature context gets null model inputs.
            IModelInputCollection modelInputCollection = null;
            if (ThisFactoryUsesElectroAcousticModel)
            {
                // Initial model inputs come from the database for this configuration, firmware
                // version and product presets. Feature-provided inputs are added or replaced
                // later.
                modelInputCollection = new DefaultModelInputFactory(DataAccess).CreateModelInputs(
                    hearingAidConfiguration.HearingAidConfigurationId, firmwareConfigurationVersion, presetConfigurations.ProductPresets);
            }

            FeatureFactoryContext featureFactoryContext = new FeatureFactoryContext(
                    featureDataDictionary,
                    modelInputCollection, 
                    hearingAidConfiguration, firmwareConfigurationVersion,
                    logicalParameterInterfaceVersion, presetConfigurations, channelConfigurations,
                    parameterValueProviderFactory, adjustmentFactory, PositionMapFactory.Common, DataAccess,
                    parameterPropertyAccessWrapper, FactoryOptions, logger);

            // Discovery filters factories by this context. The materialized list is used both for
            // creation and for the creation data.
            var featureFactories = _featureDiscoveryMechanism.SupportedComponentFactories(featureFactoryContext).AsReadOnlyList();

            // Features are created before the service context because that context takes the
            // feature list.
            var features = CreateFeatures(featureFactories, featureFactoryContext, hearingAidConfigurationKey);

            VirtualFittingServiceFactoryContext serviceFactoryContext = new VirtualFittingServiceFactoryContext(hearingAidConfiguration, firmwareConfigurationVersion,
                logicalParameterInterfaceVersion, presetConfigurations, channelConfigurations, features, serviceDataDictionary,
                DataAccess, parameterPropertyAccessWrapper, logger, CommonDataPath, ApplicationCache, FactoryOptions);

            var serviceFactories = _serviceDiscoveryMechanism.SupportedComponentFactories(serviceFactoryContext).AsReadOnlyList();

            // Item1 holds the services that are not stateless, Item2 the post-deserialization
            // correction services, and Item3 the stateless ones.
            var services = CreateServices(serviceFactories, serviceFactoryContext);

            // After this, the correcting orchestrator applies these services when values are
            // deserialized during initialization.
            parameterCorrections.AddRange(services.Item2);

            // Records the factories, contexts, access wrapper, provider and logger. Data of this
            // type is what the protected constructor uses to build a factory with manual discovery
            // over these same factories.
            VirtualHearingAidCreationData virtualHearingAidCreationData = CreateVirtualHearingAidCreationData(featureFactories, serviceFactories,
                featureFactoryContext, serviceFactoryContext, parameterPropertyAccessWrapper, initialParameterValueProvider, logger,
                factoryOptions: FactoryOptions);

            List<object> modelData = null;
            ElectroAcousticModel electroAcousticModel = null;

            if (ThisFactoryUsesElectroAcousticModel)
            {
                // ToList snapshots the model input collection, which by this point holds the
                // database inputs plus those taken from features.
                modelData = AddOrReplaceModelInputs(modelInputCollection, DataAccess, features, wrappedDeserializationOrchestrator).ToList();

                // The model receives the inputs, the wrapped orchestrator and the access wrapper
                // as objects to draw from, and the features that are not model inputs as a
                // separate set.
                electroAcousticModel = new ElectroAcousticModel(firmwareConfigurationVersion, CommonDataPath,
                                                                modelData.Concat(new object[] { wrappedDeserializationOrchestrator, parameterPropertyAccessWrapper }), logger, ModelDiscoveryMechanism, features.Except(modelData));
            }

            return new VirtualHearingAid(features, services.Item3, services.Item1, electroAcousticModel, modelData, DataAccess, wrappedDeserializationOrchestrator, modelChangedEventSuppressor, targetChangedEventSuppressor,
                hearingAidConfiguration, firmwareConfigurationVersion, logicalParameterInterfaceVersion, manufacturingVariationPackageId, presetConfigurations, channelConfigurations,
                patientData, targetPreferences,
                virtualHearingAidCreationData, ApplicationCache, logger);
        }

        /// <summary>
        /// NotSupported raises FirmwareConfigurationVersionIsNotSupportedException carrying the
        /// version, and InvalidConfiguration raises InvalidDataException. Any other result lets
        /// creation continue.
        /// </summary>
        private void VerifyConfigurationIsSupported(IHearingAidConfigurationKey hearingAidConfigurationKey, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            var repository = DataAccess.GetRepository<IInstrumentConfigurationProvider>();
            if (repository == null)
            {
                throw new InvalidOperationException($"Could not find a data repository that implements IInstrumentConfigurationProvider.");
            }

            var isSupportedResult = repository.IsConfigurationSupported(hearingAidConfigurationKey.HearingAidConfigurationId, firmwareConfigurationVersion);
            switch (isSupportedResult)
            {
                case ConfigurationSupportResult.NotSupported:
                    throw new FirmwareConfigurationVersionIsNotSupportedException(
                        $"FirmwareConfiguration {firmwareConfigurationVersion} is not supported for HearingAidConfigurationId {hearingAidConfigurationKey.HearingAidConfigurationId}.",
                        firmwareConfigurationVersion);
                case ConfigurationSupportResult.InvalidConfiguration:
                    throw new InvalidDataException($"HearingAidConfigurationId {hearingAidConfigurationKey.HearingAidConfigurationId} is not supported.");
            }
        }

        /// <summary>
        /// Setting initial parameter values is ugly and regardless of how we do it, we will always need to check
        /// if the lpi contains parameters that weren't explicitly given. Without this check, we get into situation where we need to know
        /// about EVERYTHING we deserialize and hope they are read-only.
        /// </summary>
        private static void SetInitialParameterValues(InstrumentValues instrumentValues,
            IReadOnlyCollection<ParameterIdentifier> parametersWeExpect, ISerializationOrchestrator serializationOrchestrator,
            IHearingAidConfigurationKey hearingAidConfigurationKey, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Starts from every expected parameter and removes those the provider supplied. For
            // example, expecting {A, B, C} while values hold {A, C, D} leaves {B}. The extra D is
            // not checked.
            var extraParameters = new HashSet<ParameterIdentifier>(parametersWeExpect);

            extraParameters.ExceptWith(instrumentValues.Keys);

            if (firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                // On IsPiccolo() platforms, missing parameters whose Context is "Manufacturer" are
                // tolerated.
                extraParameters = extraParameters.Where(a => a.Context != "Manufacturer").ToHashSet();
            }

            if (extraParameters.Any())
            {
                // Each missing parameter is put on its own line with a two-space indent.
                var extraString = "  " + string.Join(Environment.NewLine + "  ", extraParameters);

                var hearingAidString = FormattableString.Invariant($"ID:{hearingAidConfigurationKey.HearingAidConfigurationId}, FWConfig:{firmwareConfigurationVersion}");
                string parameterContainsBinaryFormatterMessage = "";
                // Hints are tested in this order and only the first match is appended, even when
                // several of these parameters are missing.
                if (extraString.Contains("MDA_PatientName"))
                {
                    parameterContainsBinaryFormatterMessage = Environment.NewLine +
                        "(You are probably missing a reference to Common.Parameters.Translators.StringEncoding, and also TeldeLia.Parameters.Translators.StringEncoding)";
                }
                else if (extraString.Contains("MDA_SerialNumber"))
                {
                    parameterContainsBinaryFormatterMessage = Environment.NewLine +
                        "(You are probably missing a reference to PRINOZO.TeldeLia.Parameters.Translators.SerialNumber)";
                }
                else if (extraString.Contains("MDA_FittingTime"))
                {
                    parameterContainsBinaryFormatterMessage = Environment.NewLine +
                        "(You are probably missing a reference to PRINOZO.TeldeLia.Parameters.Translators.DateTimeEncoding)";
                }
                throw new InvalidOperationException($"Initial parameter values not found for Configuration {hearingAidString}" +
                    $"{Environment.NewLine}{extraString}{parameterContainsBinaryFormatterMessage}");
            }

            // Modeled values go through Deserialize. Anything else is cast to
            // DigitalInstrumentValues, so any other InstrumentValues subtype would throw
            // InvalidCastException here.
            if (instrumentValues is ModeledInstrumentValues modeledInstrumentValues)
            {
                serializationOrchestrator.Deserialize(modeledInstrumentValues);
            }
            else
            {
                var digitalInstrumentValues = (DigitalInstrumentValues) instrumentValues;
                serializationOrchestrator.DeserializeDigitalOnly(digitalInstrumentValues);
            }
        }

        private IReadOnlyDictionary<string, ServiceData> GetServiceDataDictionary(
            IHearingAidConfiguration hearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // A constructor override wins for every configuration. Only when there is none is the
            // repository queried.
            IReadOnlyDictionary<string, ServiceData> serviceDataDictionary = _serviceDataOverride;
            if (serviceDataDictionary == null)
            {
                {
                    var serviceDataDataProvider = DataAccess.GetRepository<IHearingAidServiceDataProvider>();

                    if (serviceDataDataProvider == null)
                    {
                        throw new InvalidOperationException("Could not find a service data repository which implements IHearingAidServiceDataProvider.");
                    }

                    serviceDataDictionary = serviceDataDataProvider.GetServiceData(hearingAidConfiguration, firmwareConfigurationVersion);
                }
            }

            return serviceDataDictionary;
        }

        private IReadOnlyDictionary<string, FeatureData> GetFeatureDataDictionary(
            IHearingAidConfigurationKey hearingAidConfigurationKey, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            // Same rule as the service data: the override first, otherwise a lookup by
            // configuration ID and firmware version.
            IReadOnlyDictionary<string, FeatureData> featureDataDictionary = _featureDataOverride;
            if (featureDataDictionary == null)
            {
                {
                    var featureDataDataProvider = DataAccess.GetRepository<IHearingAidFeatureDataProvider>();

                    if (featureDataDataProvider == null)
                    {
                        throw new InvalidOperationException("Could not find a feature data repository which implements IHearingAidFeatureDataProvider.");
                    }

                    featureDataDictionary = featureDataDataProvider.GetFeatureData(
                        hearingAidConfigurationKey.HearingAidConfigurationId, firmwareConfigurationVersion);
                }
            }

            return featureDataDictionary;
        }

        /// <summary>
        /// We removed the check for duplicate TypeName because we need to be able to have a Binaural Feature implement types we already use (e.g. HearingAid).
        /// To verify, create from BinauralFeatures which has 2 IHearingAids.
        /// </summary>
        private static IReadOnlyList<IFeature> CreateFeatures(
            IReadOnlyList<FeatureFactory> featureFactories, FeatureFactoryContext featureFactoryContext, IHearingAidConfigurationKey hearingAidConfigurationKey)
        {
            // A ConcurrentBag is used because factories run in parallel, so the resulting order
            // does not follow the factory list.
            var features = new ConcurrentBag<IFeature>();
            //Create Components
#pragma warning disable CA1031 // Do not catch general exception types
            Parallel.ForEach(featureFactories, factory =>
            {
                try
                {
                    // Each factory is given the same shared context, so factories may run at the
                    // same time against it.
                    features.Add((IFeature)factory.CreateComponent(featureFactoryContext));
                }
                catch (Exception e)
                {
                    // The wrapper names the configuration key and factory type. Parallel.ForEach
                    // then reports these wrappers inside an AggregateException.
                    throw new InvalidOperationException($"Exception for key [{hearingAidConfigurationKey}] while Factory-ing this Feature: " +
                                                        $" {factory.GetType().Name}.  Exception is:  {e.Message}", e);
                }
            });
#pragma warning restore CA1031 // Do not catch general exception types
            // Copies the bag into a list that the contexts, model inputs and aid all share.
            return features.ToList();
        }

        /// <summary>
        /// Services are also built in parallel, but without wrapping, so a failure surfaces as an
        /// AggregateException holding the factory's own exception.
        /// </summary>
        private static IReadOnlyList<IVirtualFittingService> CreateServiceComponents(IReadOnlyList<VirtualFittingServiceFactory> serviceFactories,
            VirtualFittingServiceFactoryContext serviceFactoryContext)
        {
            var serviceComponents = new ConcurrentBag<IVirtualFittingService>();

            Parallel.ForEach(serviceFactories, factory =>
            {
                serviceComponents.Add((IVirtualFittingService)factory.CreateComponent(serviceFactoryContext));
            });

            return serviceComponents.ToList();
        }

        /// <summary>
        /// Splits the services into three groups. A stateless service that also corrects after
        /// deserialization appears in both Item2 and Item3.
        /// </summary>
        private static Tuple<IEnumerable<IVirtualFittingService>, IEnumerable<IPostDeserializationCorrectionService>, IEnumerable<IStatelessVirtualFittingService>> CreateServices(
            IReadOnlyList<VirtualFittingServiceFactory> serviceFactories, VirtualFittingServiceFactoryContext serviceFactoryContext)
        {
            var serviceComponents = CreateServiceComponents(serviceFactories, serviceFactoryContext);

            var postDeserializationCorrectionServices = serviceComponents.OfType<IPostDeserializationCorrectionService>();
            // Materialized once so that the Except below compares against a fixed set.
            var statelessVirtualFittingServices = serviceComponents.OfType<IStatelessVirtualFittingService>().AsArray();

            // LINQ Except has set semantics, so it removes the stateless services and also drops
            // duplicate references.
            var services = serviceComponents.Except(statelessVirtualFittingServices);

            return new Tuple<IEnumerable<IVirtualFittingService>, IEnumerable<IPostDeserializationCorrectionService>, IEnumerable<IStatelessVirtualFittingService>>(
                services, postDeserializationCorrectionServices, statelessVirtualFittingServices);
        }
                
        /// <summary>
        /// Moves model inputs that features provide into the collection and returns that same
        /// collection. A Meco feature is required; the other inputs are added only when some
        /// feature supplies them.
        /// </summary>
        private static IEnumerable<object> AddOrReplaceModelInputs(IModelInputCollection modelInputs,
            RepositoryContainer dataAccess, IReadOnlyList<IFeature> features,
            IDeserializationNotifier featureSerializationOrchestrator)
        {
            //If anyone wants to get rid of this, they can change Meco to be Optional,
            //but make sure everything else is Optional.
            //Otherwise, a missing Meco component isn't really error.
            AddOrReplaceMecoModelInput(features, modelInputs);
            
            // Single throws if more than one feature implements the plumbing input. The resolver
            // can draw on the other features, two repositories and the orchestrator.
            if (features.Any(r => r is IModelInputAcousticPlumbingData))
            {
                // These repositories are fetched only when a plumbing feature exists, so a missing
                // repository matters only in that case.
                var acousticPlumbingMeasurementProvider = dataAccess.GetRepositoryOrThrowIfMissing<IAcousticPlumbingMeasurementProvider>();
                var ricReceiverDataProvider = dataAccess.GetRepositoryOrThrowIfMissing<IRicReceiverDataProvider>();
                var acousticPlumbingData = features.Single(r => r is IModelInputAcousticPlumbingData) as IModelInputAcousticPlumbingData;
                DependencyResolver.ResolveSingle(acousticPlumbingData, features.Except(new object[] { acousticPlumbingData })
                    .Concat(new object[] { acousticPlumbingMeasurementProvider, featureSerializationOrchestrator, ricReceiverDataProvider }));

                modelInputs.AddOrReplace(acousticPlumbingData);
            }

            if (features.Any(r => r is IModelInputVolumeControl))
            {
                // SingleOrDefault throws if two features implement this interface, and the same
                // holds for the FBC input below.
                var modelInputVolumeControl = features.SingleOrDefault(r => r is IModelInputVolumeControl) as IModelInputVolumeControl;
                modelInputs.AddOrReplace(modelInputVolumeControl);
            }

            if (features.Any(r => r is IModelInputFBCMaxStableGain))
            {
                var modelInputFBCMaxStableGain = features.SingleOrDefault(r => r is IModelInputFBCMaxStableGain) as IModelInputFBCMaxStableGain;
                modelInputs.AddOrReplace(modelInputFBCMaxStableGain);
            }
            
            // Gain acclimation is optional. Its input is added only when a feature exposes a
            // non-null automatic service access.
            var gainAcclimationServiceAccess = features.SingleOrDefault(r => r is IGainAcclimationServiceAccess) as IGainAcclimationServiceAccess;
            if (gainAcclimationServiceAccess?.AutomaticGainAcclimationServiceAccess != null)
            {
                modelInputs.AddOrReplace(gainAcclimationServiceAccess.AutomaticGainAcclimationServiceAccess);
            }
            return modelInputs;
        }

        /// <summary>
        /// Throws when no feature implements IMecoFeature, even though the Meco model input itself
        /// is added only when some feature implements IModelInputMeco. If several do, the first one
        /// found wins.
        /// </summary>
        private static void AddOrReplaceMecoModelInput(IReadOnlyList<IFeature> features, IModelInputCollection modelInputs)
        {
            var mecoComponent = features.OfType<IMecoFeature>().FirstOrDefault();
            if (mecoComponent == null)
            {
                throw new InvalidOperationException("Error creating a VirtualHearingAid without a component that implements IMecoFeature. Either add a reference to a factory that creates this type, or alter the data from Melverex to include this component.");
            }

            if (features.Any(r => r is IModelInputMeco))
            {
                modelInputs.AddOrReplace(features.OfType<IModelInputMeco>().FirstOrDefault());
            }
        }
    }
}
