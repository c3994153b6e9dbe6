/*
 * Supplies the public side of the virtual hearing aid. It exposes its configuration and identity
 * values and updates the shared patient-data and target-preference wrappers in place. It can also
 * grow its component set at run time from feature and service factories. All component queries go
 * to _featuresAndServicesContainer, which SetComponents replaces each time components are added.
 * Adding components follows a fixed order. New features are created with a private parameter
 * registry, and their initial parameter values are fetched and checked. The parameters are then
 * registered in the live registry and the container is rebuilt. Next the initial values are
 * deserialized into the components. Last, the creation data is updated so it also lists the new
 * factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;

namespace PRINOZO.VirtualFitting.HearingAid
{
    /// <summary>
    /// The virtual hearing aid.
    /// </summary>
    public partial class VirtualHearingAid :
        IVirtualHearingAid,
        IComponentContainer,
        ITransactionalMatrixChangeListener
    {
        /// <summary>
        /// Raised by the disposable returned from BeginHearingAidConfigurationUpdateTransaction.
        /// </summary>
        public event EventHandler<EventArgs> HearingAidConfigurationChangeComplete;

        #region IElectroAcousticModel
        public IElectroAcousticModel ElectroAcousticModel { get; private set; }
        #endregion IElectroAcousticModel

        #region ISerializationOrchestrator
        public ISerializationOrchestrator SerializationOrchestrator { get; }
        #endregion ISerializationOrchestrator

        #region IHearingAidConfiguration
        public IHearingAidConfiguration HearingAidConfiguration { get; private set; }
        #endregion IHearingAidConfiguration

        #region IHearingAidIdentifier
        public int ManufacturingVariationPackageId { get; private set; }
        #endregion IHearingAidIdentifier

        #region IHardwareConfiguration
        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }
        public ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }
        #endregion IHardwareConfiguration

        public VirtualHearingAidCreationData VirtualHearingAidCreationData { get; private set; }

        #region IPresetConfiguration
        public IPresetConfiguration PresetConfiguration { get; }
        #endregion IPresetConfiguration

        #region IChannelConfiguration
        public IChannelConfiguration ChannelConfiguration { get; }
        #endregion IChannelConfiguration

        #region IPatientDataHandlingComponent
        /// <summary>
        /// Copies Birthdate and Gender into the existing wrapper instead of replacing it.
        /// Components already resolved with that wrapper therefore keep the same instance and see
        /// the new values.
        /// </summary>
        public void SetPatientData(IPatientData patientData)
        {
            patientData.ThrowIfNull(nameof(patientData));

            _notifyingPatientData.Birthdate = patientData.Birthdate;
            _notifyingPatientData.Gender = patientData.Gender;
        }
        #endregion IPatientDataHandlingComponent

        #region ITargetPreferencesHandlingComponent
        /// <summary>
        /// Copies the two preference values into the existing wrapper, for the same reason
        /// SetPatientData writes into its wrapper.
        /// </summary>
        public void SetTargetPreferences(ITargetPreferences targetPreferences)
        {
            targetPreferences.ThrowIfNull(nameof(targetPreferences));

            _notifyingTargetPreferences.AirBoneGapCorrectionPercentage =
                targetPreferences.AirBoneGapCorrectionPercentage;
            _notifyingTargetPreferences.BinauralCorrection = targetPreferences.BinauralCorrection;
        }
        #endregion ITargetPreferencesHandlingComponent

        /// <summary>
        /// Changes only the property; the containers are not rebuilt.
        /// </summary>
        public void SetManufacturingVariationPackageId(int manufacturingVariationPackageId)
        {
            ManufacturingVariationPackageId = manufacturingVariationPackageId;
        }

        #region ICanAddDynamicComponents

        /// <summary>
        /// A null factory list is treated as empty. Components are created and registered first.
        /// The creation data is updated afterwards, using its current service factory options.
        /// </summary>
        public void AddComponents(
            IEnumerable<FeatureFactory> featureFactories,
            IEnumerable<VirtualFittingServiceFactory> serviceFactories)
        {
            // Null inputs become empty arrays, so the later Count sums and Where calls never see
            // null.
            var newFeatureFactories =( featureFactories?.AsReadOnlyCollection()) ??new FeatureFactory[0];
            var newServiceFactories = serviceFactories?.AsReadOnlyCollection() ??
                                      new VirtualFittingServiceFactory[0];

            SetAndInitializeNewComponents(newFeatureFactories, newServiceFactories);
            UpdateVirtualHearingAidCreationData(
                newFeatureFactories, newServiceFactories, VirtualHearingAidCreationData.ServiceFactoryContext.FactoryOptions);
        }

        /// <summary>
        /// Drops every factory whose ComponentType the current container already reports as
        /// supported (hidden components excluded). The rest go to AddComponents. If every factory
        /// is dropped, AddComponents still runs with empty lists.
        /// </summary>
        public void AddComponentsIfNotPresent(
            IEnumerable<FeatureFactory> featureFactories,
            IEnumerable<VirtualFittingServiceFactory> serviceFactories)
        {
            var newFeatureFactories = featureFactories?.AsReadOnlyCollection() ?? new FeatureFactory[0];
            // ToArray evaluates the filter now, against the container as it is before any new
            // component is added.
            newFeatureFactories = newFeatureFactories.Where(
                factory => !IsComponentSupported(factory.ComponentType)).ToArray();

            var newServiceFactories = serviceFactories?.AsReadOnlyCollection() ??
                                      new VirtualFittingServiceFactory[0];
            newServiceFactories = newServiceFactories.Where(
                factory => !IsComponentSupported(factory.ComponentType)).ToArray();

            AddComponents(newFeatureFactories, newServiceFactories);
        }

        /// <summary>
        /// Creates the new features and services and resolves every parameter those features asked
        /// to register. If any initial value is missing, it throws before the live registry or the
        /// container is touched. It then rebuilds the container and deserializes the initial values
        /// into it.
        /// </summary>
        private void SetAndInitializeNewComponents(
            IReadOnlyCollection<FeatureFactory> featureFactories,
            IReadOnlyCollection<VirtualFittingServiceFactory> serviceFactories)
        {
            // Stays null when no parameter registration was delayed, and the deserialization at
            // the end is then skipped.
            InstrumentValues initialInstrumentValues = null;

            var delayedParameterRegistry = new DelayedParameterRegistry();
            var newFeatures =
                CreateNewFeaturesWithDelayedParameterRegistration(featureFactories, delayedParameterRegistry);
            var newServices = CreateNewServices(serviceFactories);

            var delayedInitialParameterValueProviders = delayedParameterRegistry.ParametersPendingRegistration;
            if (delayedInitialParameterValueProviders != null &&
                delayedInitialParameterValueProviders.Any())
            {
                // Acts as the set of parameters that still need an initial value: found ones are
                // removed below, and anything left over is missing.
                var initialParameterIdentifiers = delayedInitialParameterValueProviders.Keys.ToHashSet();

                // A hearing aid without an electro-acoustic model can only take digital instrument
                // values, while a modeled one takes modeled values.
                if (ElectroAcousticModel == null)
                {
                    initialInstrumentValues = VirtualHearingAidCreationData.InitialParameterValueProvider
                       .GetInitialDigitalInstrumentValues(
                            this,
                            initialParameterIdentifiers,
                            VirtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess
                        );
                    // For example, if A, B and C were requested and the returned values hold A and
                    // C, B is left in the set and the check below throws naming B.
                    initialParameterIdentifiers.ExceptWith(initialInstrumentValues.Keys);
                }
                else
                {
                    initialInstrumentValues = VirtualHearingAidCreationData.InitialParameterValueProvider
                       .GetInitialModeledInstrumentValues(
                            this,
                            initialParameterIdentifiers,
                            VirtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess
                        );
                    initialParameterIdentifiers.ExceptWith(initialInstrumentValues.Keys);
                }

                if (initialParameterIdentifiers.Count > 0)
                {
                    throw new InvalidOperationException(
                        "Initial parameter values not found:" +
                        Environment.NewLine +
                        string.Join("," + Environment.NewLine, initialParameterIdentifiers)
                    );
                }

                // Registration into the live registry happens only after every initial value was
                // found, so a failed lookup registers nothing.
                var parameterRegistry =
                    VirtualHearingAidCreationData.FeatureFactoryContext.ParameterValueProviderFactory
                       .ParameterRegistry;
                foreach (var delayedPairs in delayedInitialParameterValueProviders)
                {
                    parameterRegistry.RegisterParameter(delayedPairs.Key, delayedPairs.Value);
                }
            }

            // The container must hold the new components before deserialization, so the initial
            // values can reach them.
            SetNewComponents(newFeatures, newServices);

            if (initialInstrumentValues != null)
            {
                if (ElectroAcousticModel == null)
                {
                    // The cast matches the branch above: the digital call supplied these values
                    // when there is no model, and the modeled call did otherwise.
                    SerializationOrchestrator.DeserializeDigitalOnly((DigitalInstrumentValues) initialInstrumentValues);
                }
                else
                {
                    SerializationOrchestrator.Deserialize((ModeledInstrumentValues) initialInstrumentValues);
                }
            }
        }

        /// <summary>
        /// Merges the new features and services with those already in the container and rebuilds
        /// everything through SetComponents. Union leaves out components that are already present.
        /// </summary>
        private void SetNewComponents(
            IEnumerable<IFeature> newFeatures,
            IEnumerable<IVirtualFittingService> newServices)
        {
            // Splits services by whether they are stateless. The two groups go to the different
            // containers that SetComponents builds.
            var servicesByStatelessness =
                newServices.GroupByBool(service => service is IStatelessVirtualFittingService);

            var updatedFeatures =
                _featuresAndServicesContainer.GetComponentsOfType<IFeature>().Union(newFeatures);

            var existingServicesByStatelessness =
                _featuresAndServicesContainer.GetComponentsOfType<IVirtualFittingService>()
                    .GroupByBool(service => service is IStatelessVirtualFittingService);
            var updatedStatelessServices =
                existingServicesByStatelessness.TrueItems.Union(servicesByStatelessness.TrueItems)
                    .Cast<IStatelessVirtualFittingService>();
            var updatedStatefulServices =
                existingServicesByStatelessness.FalseItems.Union(
                    servicesByStatelessness.FalseItems.Cast<IVirtualFittingService>());

            SetComponents(
                updatedFeatures,
                updatedStatelessServices,
                updatedStatefulServices,
                _modelChangedEventSuppressor,
                _targetChangedEventSuppressor);
        }

        /// <summary>
        /// Features are built with a copy of the factory context whose parameter value provider
        /// factory writes into the delayed registry instead of the live one. Factories that report
        /// no support for that context are skipped. ToArray makes each remaining factory create its
        /// component exactly once.
        /// </summary>
        private IEnumerable<IFeature> CreateNewFeaturesWithDelayedParameterRegistration(
            IReadOnlyCollection<FeatureFactory> newFeatureFactories,
            DelayedParameterRegistry delayedParameterRegistry)
        {
            var newFeatureFactoryContext =
                GetFeatureFactoryContextWithDelayedParameterRegistry(delayedParameterRegistry);

            return newFeatureFactories
                  .Where(
                       factory => factory.IsComponentSupportedFor(newFeatureFactoryContext)
                   )
                  .Select(factory => factory.CreateComponent(newFeatureFactoryContext))
                  .Cast<IFeature>()
                  .ToArray();
        }

        /// <summary>
        /// Uses the stored service factory context unchanged, skipping factories that report no
        /// support for it.
        /// </summary>
        private IEnumerable<IVirtualFittingService> CreateNewServices(
            IReadOnlyCollection<VirtualFittingServiceFactory> newServiceFactories)
        {
            return newServiceFactories.Where(
                                           factory => factory.IsComponentSupportedFor(
                                               VirtualHearingAidCreationData
                                                  .ServiceFactoryContext)
                                       )
                                      .Select(
                                           factory => factory.CreateComponent(
                                               VirtualHearingAidCreationData.ServiceFactoryContext))
                                      .Cast<IVirtualFittingService>()
                                      .ToArray();
        }

        /// <summary>
        /// Copies the original feature factory context except for two parts. The parameter value
        /// provider factory is rebuilt around the delayed registry, and the adjustment factory is
        /// rebuilt on top of it with new model- and target-changed event suppressors.
        /// </summary>
        private FeatureFactoryContext GetFeatureFactoryContextWithDelayedParameterRegistry(
            DelayedParameterRegistry delayedParameterRegistry)
        {
            var originalContext = VirtualHearingAidCreationData.FeatureFactoryContext;

            var originalParameterValueProviderFactory = originalContext.ParameterValueProviderFactory;
            var newParameterValueProviderFactory = new ParameterValueProviderFactory(
                delayedParameterRegistry, originalParameterValueProviderFactory
                   .ParameterSerializationTransactionFactory,
                originalParameterValueProviderFactory.ParameterDeserializationNotifier,
                originalContext.ParameterPropertyAndQuantizationAccess);

            var originalAdjustmentFactory = originalContext.AdjustmentFactory;
            var newAdjustmentFactory = new AdjustmentFactory(
                originalParameterValueProviderFactory.ParameterSerializationTransactionFactory,
                originalAdjustmentFactory.AdjustmentDeserializationNotifier,
                newParameterValueProviderFactory,
                new ModelChangedEventSuppressor(),
                new TargetChangedEventSuppressor());

            return new FeatureFactoryContext(
                originalContext.FeatureDataDictionary,
                originalContext.ModelInputCollection,
                originalContext.HearingAidConfiguration,
                originalContext.FirmwareConfigurationVersion,
                originalContext.LogicalParameterInterfaceVersion,
                originalContext.PresetConfiguration,
                originalContext.ChannelConfiguration,
                newParameterValueProviderFactory,
                newAdjustmentFactory,
                originalContext.PositionMapFactory,
                originalContext.RepositoryContainer,
                originalContext.ParameterPropertyAndQuantizationAccess,
                originalContext.FactoryOptions,
                originalContext.Logger
            );
        }

        /// <summary>
        /// Replaces the creation data with a copy whose factory lists have the new factories
        /// appended. Its service factory context is rebuilt with the features now in the container.
        /// The context gets a copy of the service data dictionary and the given factory options.
        /// </summary>
        private void UpdateVirtualHearingAidCreationData(
            IReadOnlyCollection<FeatureFactory> newFeatureFactories,
            IReadOnlyCollection<VirtualFittingServiceFactory> newServiceFactories,
            IFactoryOptions defaultFactoryOptions)
        {
            var originalServiceFactoryContext = VirtualHearingAidCreationData.ServiceFactoryContext;
            var vfsContext = new VirtualFittingServiceFactoryContext(
                originalServiceFactoryContext.HearingAidConfiguration,
                originalServiceFactoryContext.FirmwareConfigurationVersion,
                originalServiceFactoryContext.LogicalParameterInterfaceVersion,
                originalServiceFactoryContext.PresetConfiguration,
                originalServiceFactoryContext.ChannelConfiguration,
                _featuresAndServicesContainer.GetComponentsOfType<IFeature>(),
                originalServiceFactoryContext.ServiceDataDictionary.ToDictionary(),
                originalServiceFactoryContext.RepositoryContainer,
                originalServiceFactoryContext.ParameterPropertyAndQuantizationAccess,
                originalServiceFactoryContext.Logger,
                originalServiceFactoryContext.CommonDataPath,
                originalServiceFactoryContext.ApplicationCache,
                defaultFactoryOptions
            );

            var originalFeatureFactories = VirtualHearingAidCreationData.FeatureFactories;
            var originalServiceFactories = VirtualHearingAidCreationData.ServiceFactories;
            // The arrays are sized to the sum of both counts; for example, 5 original and 2 new
            // feature factories give an array of 7. The new factories are appended even if they
            // were skipped as unsupported.
            VirtualHearingAidCreationData = new VirtualHearingAidCreationData(
                originalFeatureFactories.Concat(newFeatureFactories)
                    .ToArray(originalFeatureFactories.Count + newFeatureFactories.Count),
                originalServiceFactories.Concat(newServiceFactories)
                    .ToArray(originalServiceFactories.Count + newServiceFactories.Count),
                VirtualHearingAidCreationData.FeatureFactoryContext,
                vfsContext,
                VirtualHearingAidCreationData.CommonDataPath,
                VirtualHearingAidCreationData.RepositoryContainer,
                VirtualHearingAidCreationData.ModelDiscoveryMechanism,
                VirtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess,
                VirtualHearingAidCreationData.InitialParameterValueProvider,
                VirtualHearingAidCreationData.ApplicationCache,
                VirtualHearingAidCreationData.Logger,
                default
            );
        }

        #endregion ICanAddDynamicComponents

        #region IComponentContainer
        /// <summary>
        /// Every query below is delegated to the current composite container, so results reflect
        /// the components added most recently.
        /// </summary>
        public T GetComponent<T>()
            where T : class
        {
            return _featuresAndServicesContainer.GetComponent<T>();
        }

        public IEnumerable<T> GetComponentsOfType<T>()
            where T : class
        {
            return _featuresAndServicesContainer.GetComponentsOfType<T>();
        }

        public IEnumerable<string> AvailableComponents => _featuresAndServicesContainer.AvailableComponents;

        public bool IsComponentSupported<T>(bool includeHidden = false)
            where T : class
        {
            return _featuresAndServicesContainer.IsComponentSupported<T>(includeHidden);
        }

        public bool IsComponentSupported(Type componentType, bool includeHidden = false)
        {
            return _featuresAndServicesContainer.IsComponentSupported(componentType, includeHidden);
        }

        public bool CanFulfillDependencies(Type typeNeedingDependencies)
        {
            return _featuresAndServicesContainer.CanFulfillDependencies(typeNeedingDependencies);
        }
        #endregion IComponentContainer

        #region ITransactionalMatrixChangeListener
        /// <summary>
        /// Sets the new configuration immediately. HearingAidConfigurationChangeComplete is raised
        /// only through the returned DisposableTransaction, which holds the callback that fires it.
        /// </summary>
        public IDisposable BeginHearingAidConfigurationUpdateTransaction(IHearingAidConfiguration newConfiguration)
        {
            HearingAidConfiguration = newConfiguration;

            return new DisposableTransaction(() => HearingAidConfigurationChangeComplete?.Invoke(this, EventArgs.Empty));
        }
        #endregion ITransactionalMatrixChangeListener
    }
}
