/*
 * Builds virtual hearing aids limited to a fixed set of feature and service components. It filters
 * the injected factory lists and hands them to a new inner VirtualHearingAidFactory on every call.
 * Each instance method forwards its arguments unchanged to that inner factory, so creation,
 * cloning and parameter-identifier lookup share the same filtered component set, together with the
 * stored data access, feature and service data, cache, logger and options. The static helpers
 * first copy the creation data with an extra clone capability on the MECO feature entry. They then
 * build a factory from that copy, or use one passed in, and create a clone through the extension
 * methods that serialize the source state. The discovery mechanisms are rebuilt from the stored
 * lists on each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.Streaming;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;

namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// Implements IVirtualHearingAidFactory by holding the unfiltered component lists and creating
    /// a filtered VirtualHearingAidFactory whenever one of its members needs one.
    /// </summary>
    public class MecoVirtualHearingAidFactory : IVirtualHearingAidFactory
    {
        /// <summary>
        /// Logger passed to every inner factory; the constructor falls back to Logger.Common() when
        /// none is given.
        /// </summary>
        private readonly Logger _logger;
        /// <summary>
        /// Every feature factory the caller supplied; only the subset chosen by component type in
        /// GetFeatureDiscoveryMechanismWithOnlyMecoComponents reaches the inner factory.
        /// </summary>
        private readonly IReadOnlyList<FeatureFactory> _featureFactories;
        /// <summary>
        /// Feature data passed to the inner factory as is, without the type filtering that is
        /// applied to the feature factories.
        /// </summary>
        private readonly IReadOnlyDictionary<string, FeatureData> _featureData;
        /// <summary>
        /// Service data, likewise passed through unfiltered.
        /// </summary>
        private readonly IReadOnlyDictionary<string, ServiceData> _serviceData;
        /// <summary>
        /// Every service factory supplied; it is cut down to four service types in
        /// GetServiceDiscoveryMechanismWithOnlyMecoComponents.
        /// </summary>
        private readonly IReadOnlyList<VirtualFittingServiceFactory> _serviceFactories;

        /// <summary>
        /// Options handed to each inner factory through DefaultFactoryOptions; the constructor sets
        /// FactoryOptions.Fitting when the caller passes none.
        /// </summary>
        private IFactoryOptions _providedFactoryOptions;

        /// <summary>
        /// Stores the collaborators for later calls; only the data path, repository container and
        /// application cache are checked for null, and the other arguments are stored as given.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public MecoVirtualHearingAidFactory(
            ICommonDataPath commonDataPath,
            RepositoryContainer repositoryContainer,
            IReadOnlyList<FeatureFactory> featureFactories,
            IReadOnlyDictionary<string, FeatureData> featureDataDictionary,
            IReadOnlyList<VirtualFittingServiceFactory> serviceFactories,
            IReadOnlyDictionary<string, ServiceData> serviceDataDictionary,
            ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> modelDiscoveryMechanism,
            IApplicationCache applicationCacheOverride,
            Logger logger = null,
            IDirectoryService directoryServiceOverride = null,
            IFactoryOptions factoryOptions = null)
        {
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            repositoryContainer.ThrowIfNull(nameof(repositoryContainer));
            applicationCacheOverride.ThrowIfNull(nameof(applicationCacheOverride));

            DataAccess = repositoryContainer;
            _featureFactories = featureFactories;
            _featureData = featureDataDictionary;
            _serviceFactories = serviceFactories;
            _serviceData = serviceDataDictionary;
            CommonDataPath = commonDataPath;
            ModelDiscoveryMechanism = modelDiscoveryMechanism;
            _logger = logger ?? Logger.Common();
            ApplicationCache = applicationCacheOverride;
            // The fully qualified name is needed because inside this class the plain name
            // DirectoryService binds to the property of that name.
            DirectoryService = directoryServiceOverride ?? PRINOZO.Common.Serialization.DirectoryService.Common;
            _providedFactoryOptions = factoryOptions ?? FactoryOptions.Fitting;
        }

        /// <summary>
        /// Unpacks creation data: the directory service override is passed as null so the common
        /// instance is used, and the options come from the service factory context rather than the
        /// feature factory context.
        /// </summary>
        public MecoVirtualHearingAidFactory(VirtualHearingAidCreationData virtualHearingAidCreationData)
            : this(
                virtualHearingAidCreationData.CommonDataPath,
                virtualHearingAidCreationData.RepositoryContainer,
                virtualHearingAidCreationData.FeatureFactories,
                virtualHearingAidCreationData.FeatureDataDictionary,
                virtualHearingAidCreationData.ServiceFactories,
                virtualHearingAidCreationData.ServiceDataDictionary,
                virtualHearingAidCreationData.ModelDiscoveryMechanism,
                virtualHearingAidCreationData.ApplicationCache,
                virtualHearingAidCreationData.Logger,
                null,
                virtualHearingAidCreationData.ServiceFactoryContext.FactoryOptions)
        {
        }

        /// <summary>
        /// Creates the aid through a freshly filtered inner factory; every argument, including a
        /// firmware version left null, passes through unchanged.
        /// </summary>
        public IVirtualHearingAid CreateVirtualHearingAid(
           IHearingAidConfigurationKey hearingAidConfigurationKey,
           IInitialParameterValueProvider initialParameterValueProvider,
           IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
           IPatientData patientData,
           ITargetPreferences targetPreferences,
           FirmwareConfigurationVersion firmwareConfigurationVersion = null,
           int manufacturingVariationPackageId = 0)
        {
            // A new inner factory with new discovery mechanisms is built on each call, and nothing
            // from earlier calls is reused.
            var virtualHearingAidFactory = GetVirtualHearingAidFactoryWithOnlyMecoComponents();

            // manufacturingVariationPackageId is forwarded to the inner factory.
            return virtualHearingAidFactory.CreateVirtualHearingAid(
                    hearingAidConfigurationKey,
                    initialParameterValueProvider,
                    parameterPropertyAndQuantizationAccess,
                    patientData,
                    targetPreferences,
                    firmwareConfigurationVersion,
                    manufacturingVariationPackageId);
        }

        /// <summary>
        /// Same as the overload above, except that parameter property and quantization access is
        /// given to the inner factory as a function of the firmware configuration version instead
        /// of as a fixed instance.
        /// </summary>
        public IVirtualHearingAid CreateVirtualHearingAid(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            IInitialParameterValueProvider initialParameterValueProvider,
            Func<FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> getParameterPropertyAndQuantizationAccessFunc,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FirmwareConfigurationVersion firmwareConfigurationVersion = null,
            int manufacturingVariationPackageId = 0)
        {
            var virtualHearingAidFactory = GetVirtualHearingAidFactoryWithOnlyMecoComponents();

            return virtualHearingAidFactory.CreateVirtualHearingAid(
                    hearingAidConfigurationKey,
                    initialParameterValueProvider,
                    getParameterPropertyAndQuantizationAccessFunc,
                    patientData,
                    targetPreferences,
                    firmwareConfigurationVersion,
                    manufacturingVariationPackageId);
        }

        /// <summary>
        /// Overload with an explicit logical parameter interface version, where the firmware
        /// version is required and comes first.
        /// </summary>
        public IVirtualHearingAid CreateVirtualHearingAid(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            int manufacturingVariationPackageId = 0)
        {
            var virtualHearingAidFactory = GetVirtualHearingAidFactoryWithOnlyMecoComponents();
            return virtualHearingAidFactory.CreateVirtualHearingAid(
                hearingAidConfigurationKey,
                firmwareConfigurationVersion,
                logicalParameterInterfaceVersion,
                initialParameterValueProvider,
                parameterPropertyAndQuantizationAccess,
                patientData,
                targetPreferences,
                manufacturingVariationPackageId);
        }

        /// <summary>
        /// The cloning extension methods reach this method once per clone when run on this class,
        /// so each clone is made by its own freshly filtered inner factory; callerName is forwarded
        /// unchanged.
        /// </summary>
        public IVirtualHearingAid CreateVirtualHearingAidClone(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IInitialParameterValueProvider initialParameterValueProvider,
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            string callerName,
            int manufacturingVariationPackageId = 0)
        {
            var virtualHearingAidFactory = GetVirtualHearingAidFactoryWithOnlyMecoComponents();
            return virtualHearingAidFactory.CreateVirtualHearingAidClone(
                hearingAidConfigurationKey,
                firmwareConfigurationVersion,
                logicalParameterInterfaceVersion,
                initialParameterValueProvider,
                parameterPropertyAndQuantizationAccess,
                patientData,
                targetPreferences,
                callerName,
                manufacturingVariationPackageId);
        }

        /// <summary>
        /// Looks up the parameter identifiers through the same filtered component set that creation
        /// uses; here manufacturingVariationPackageId comes before the parameter access, unlike in
        /// the Create methods.
        /// </summary>
        public IEnumerable<ParameterIdentifier> GetVhaParameterIdentifiers(IHearingAidConfigurationKey hearingAidConfigurationKey, FirmwareConfigurationVersion firmwareConfigurationVersion, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion, int manufacturingVariationPackageId, IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess)
        {
            var virtualHearingAidFactory = GetVirtualHearingAidFactoryWithOnlyMecoComponents();
            return virtualHearingAidFactory.GetVhaParameterIdentifiers(
                hearingAidConfigurationKey,
                firmwareConfigurationVersion,
                logicalParameterInterfaceVersion,
                manufacturingVariationPackageId,
                parameterPropertyAndQuantizationAccess);
        }

        /// <summary>
        /// Cache handed to each inner factory; the constructor rejects null for it.
        /// </summary>
        public IApplicationCache ApplicationCache { get; }

        /// <summary>
        /// Repository container that each inner factory receives as its data access.
        /// </summary>
        public RepositoryContainer DataAccess { get; }

        public ICommonDataPath CommonDataPath { get; }

        /// <summary>
        /// Either the constructor override or DirectoryService.Common; this property is not among
        /// the arguments passed to the inner factory.
        /// </summary>
        public IDirectoryService DirectoryService { get; }

        /// <summary>
        /// Passed to every inner factory without filtering, unlike the feature and service
        /// factories.
        /// </summary>
        public ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> ModelDiscoveryMechanism { get; }
        /// <summary>
        /// Returns the stored options, or stores and returns FactoryOptions.Fitting if the field is
        /// null, so this property never yields null.
        /// </summary>
        public IFactoryOptions DefaultFactoryOptions => _providedFactoryOptions ?? (_providedFactoryOptions = FactoryOptions.Fitting);

        /// <summary>
        /// Static cloning entry point: adds the MecoClone capability to the MECO feature data, then
        /// creates one clone seeded from what the given orchestrator serializes. A supplied
        /// virtualHearingAidFactory is used as is, and only the parameter access is taken from the
        /// modified data; otherwise a new MecoVirtualHearingAidFactory is built from that data.
        /// </summary>
        public static IVirtualHearingAid CreateClonedVirtualHearingAid(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            ISerializationOrchestrator serializationOrchestrator,
            VirtualHearingAidCreationData virtualHearingAidCreationData,
            string callerName,
            IVirtualHearingAidFactory virtualHearingAidFactory = null)
        {
            // The strategy returns new creation data and leaves the passed object unchanged; if
            // the MECO capabilities already hold MecoClone, its Dictionary.Add throws.
            IModifyCreationDataForMecoClonedHearingAid modifyVirtualHearingAidCreationDataStrategy = new ModifyCreationDataForMecoClonedHearingAid();
            var modifiedVirtualHearingAidCreationData = modifyVirtualHearingAidCreationDataStrategy.GetModifiedCreationDataForMecoClonedHearingAid(virtualHearingAidCreationData);
            var factoryToUse = virtualHearingAidFactory ?? new MecoVirtualHearingAidFactory(modifiedVirtualHearingAidCreationData);
            // Resolves to the extension method in VirtualHearingAidFactoryExtensions, which
            // serializes once and asks the chosen factory for a single clone.
            return factoryToUse.CreateVirtualHearingAidClone(
                hearingAidConfigurationKey,
                firmwareConfigurationVersion,
                logicalParameterInterfaceVersion,
                patientData,
                targetPreferences,
                serializationOrchestrator,
                modifiedVirtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess,
                callerName);
        }

        /// <summary>
        /// Clone path for the music variant: the creation data first gets MusicMecoClone, or
        /// whatever the supplied strategy adds, and CreateClonedVirtualHearingAid then adds
        /// MecoClone on top. For example, MECO capabilities {A} become {A, MusicMecoClone} here and
        /// {A, MusicMecoClone, MecoClone} in the callee.
        /// </summary>
        public static IVirtualHearingAid CreateClonedVhaWithNoMecoConstraints(
            VirtualHearingAidCreationData virtualHearingAidCreationData,
            ITargetPreferences targetPreferences,
            IPatientData patientData,
            IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            ISerializationOrchestrator serializationOrchestrator,
            string callerName,
            IVirtualHearingAidFactory virtualHearingAidFactory = null,
            IModifyCreationDataForMecoClonedHearingAid modifyCreationDataForMusicMecoCloneHearingAid = null)
        {
            modifyCreationDataForMusicMecoCloneHearingAid = modifyCreationDataForMusicMecoCloneHearingAid ?? new ModifyCreationDataForMusicMecoCloneHearingAid();
            // Only the binaural correction and the air-bone gap correction percentage are copied
            // into the new target preferences; other settings of the source preferences do not
            // reach the clone.
            var resetVirtualHearingAidLagAfterExit = new TargetPreferences(targetPreferences.BinauralCorrection, targetPreferences.AirBoneGapCorrectionPercentage);
            // The clone's patient data is likewise rebuilt from birthdate and gender alone.
            var clonedPatientData = new PatientData(patientData.Birthdate, patientData.Gender);
            var modifiedVirtualHearingAidCreationData = modifyCreationDataForMusicMecoCloneHearingAid.GetModifiedCreationDataForMecoClonedHearingAid(virtualHearingAidCreationData);
            // The configuration is converted to a key because the cloning helper takes
            // configuration keys.
            return CreateClonedVirtualHearingAid(
                hearingAidConfiguration.ToHearingAidConfigurationKey(),
                firmwareConfigurationVersion,
                logicalParameterInterfaceVersion,
                clonedPatientData,
                resetVirtualHearingAidLagAfterExit,
                serializationOrchestrator,
                modifiedVirtualHearingAidCreationData,
                callerName,
                virtualHearingAidFactory);
        }

        /// <summary>
        /// Combines the filtered discovery mechanisms with the stored, unfiltered data; every
        /// instance Create method and the identifier lookup get their factory here.
        /// </summary>
        private VirtualHearingAidFactory GetVirtualHearingAidFactoryWithOnlyMecoComponents()
        {
            var meco =
           GetFeatureDiscoveryMechanismWithOnlyMecoComponents();
            var serviceDiscoveryMechanism = GetServiceDiscoveryMechanismWithOnlyMecoComponents();
            return new VirtualHearingAidFactory(
                CommonDataPath,
                DataAccess,
                meco,
                serviceDiscoveryMechanism,
                ModelDiscoveryMechanism,
                _featureData,
                _serviceData,
                ApplicationCache,
                _logger,
                null,
                DefaultFactoryOptions);
        }

        /// <summary>
        /// Keeps only service factories whose component type is exactly one of these four
        /// interfaces; the test is type equality, so a factory registered under any other type is
        /// dropped.
        /// </summary>
        private ManualVirtualFittingServiceDiscoveryMechanism GetServiceDiscoveryMechanismWithOnlyMecoComponents() =>
            new ManualVirtualFittingServiceDiscoveryMechanism(
                _serviceFactories.Where(x => x.ComponentType == typeof(IModelingResponseService) ||
                                             x.ComponentType == typeof(IAcousticViewConversionService) ||
                                             x.ComponentType == typeof(IMaxStableGainService) ||
                                             x.ComponentType == typeof(IInputStimulusProviderService)));

        /// <summary>
        /// Keeps feature factories whose component type equals one of the fifteen listed feature
        /// interfaces, plus any whose component type implements or inherits ICanControlVolume. For
        /// an interface type, GetInterfaces returns the interfaces it extends, so a feature
        /// interface deriving from ICanControlVolume also passes.
        /// </summary>
        private ManualFeatureDiscoveryMechanism GetFeatureDiscoveryMechanismWithOnlyMecoComponents()
        {
            return new ManualFeatureDiscoveryMechanism(_featureFactories.Where(x =>
                x.ComponentType == typeof(IAcousticOptionsFeature) ||
                x.ComponentType == typeof(IDirectionalityFeature) ||
                x.ComponentType == typeof(IEnvironmentsFeature) ||
                x.ComponentType == typeof(IFeedbackCancellationFeature) ||
                x.ComponentType == typeof(IFittingConfigurationFeature) ||
                x.ComponentType == typeof(IFrequencyTranslationFeature) ||
                x.ComponentType == typeof(IGainAcclimationFeature) ||
                x.ComponentType == typeof(IMeasuredRealEarDataFeature) ||
                x.ComponentType == typeof(IMecoFeature) ||
                x.ComponentType == typeof(IMusicFeature) ||
                x.ComponentType == typeof(IPatientInformationFeature) ||
                x.ComponentType == typeof(IPresetEnabledFeature) ||
                x.ComponentType == typeof(IStreamingFeature) ||
                x.ComponentType == typeof(ITinnitusFeature) ||
                x.ComponentType == typeof(IVolumeControlFeature) ||
                x.ComponentType.GetInterfaces().Contains(typeof(ICanControlVolume))));
        }
    }
}
