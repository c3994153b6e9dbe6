/*
 * Builds a virtual hearing aid from its configuration, patient data and injected components, and
 * wires those components into one dependency-resolving container that answers every component
 * lookup. The constructor first stores the identity and configuration values, rejecting a Piccolo
 * firmware platform that comes without a logical parameter interface version. It then wraps the
 * patient data and target preferences, seeds the fitting-formula options, and calls SetComponents.
 * SetComponents builds two containers: features, stateless services and shared helper objects are
 * resolved against the model components, and stateful services are resolved against both. The
 * composite of the two is stored in _featuresAndServicesContainer, and SetComponents runs again
 * whenever components are added later, so that field is replaced rather than changed in place.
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
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Binaural.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.SwapFitMobilePresetChangesSuppression;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;

namespace PRINOZO.VirtualFitting.HearingAid
{
    public partial class VirtualHearingAid
    {
        /// <summary>
        /// Optional extra model inputs; when null, SetComponents leaves them out of the model
        /// components.
        /// </summary>
        private readonly IEnumerable<object> _modelInputs;
        private readonly IEnumerable<object> _repositoryComponents;
        /// <summary>
        /// Not readonly because each SetComponents call replaces it with a freshly built composite
        /// container.
        /// </summary>
        private IComponentContainer _featuresAndServicesContainer;
        private readonly NotifyingPatientData _notifyingPatientData;
        private readonly NotifyingTargetPreferences _notifyingTargetPreferences;
        private readonly FittingFormulaOptions _fittingFormulaOptions;
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly IApplicationCache _applicationCache;
        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;
        private readonly ISwapFitMobilePresetChangesSuppressor _swapFitMobilePresetChangesSuppressor;
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;
        private readonly ITargetChangedEventSuppressor _targetChangedEventSuppressor;

        public VirtualHearingAid(
            IEnumerable<IFeature> features,
            IEnumerable<IStatelessVirtualFittingService> statelessVirtualFittingService,
            IEnumerable<IVirtualFittingService> statefulServices,
            IElectroAcousticModel eaModel,
            IEnumerable<object> modelInputs,
            IEnumerable<object> repositoryComponents,
            ISerializationOrchestrator serializationOrchestrator,
            IModelChangedEventSuppressor modelChangedEventSuppressor,
            ITargetChangedEventSuppressor targetChangedEventSuppressor,
            IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            int manufacturingVariationPackageId,
            IPresetConfiguration presetConfiguration,
            IChannelConfiguration channelConfiguration,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            VirtualHearingAidCreationData virtualHearingAidCreationData,
            IApplicationCache applicationCache,
            Logger logger)
        {
            SerializationOrchestrator = serializationOrchestrator;
            HearingAidConfiguration = hearingAidConfiguration;
            ManufacturingVariationPackageId = manufacturingVariationPackageId;
            FirmwareConfigurationVersion = firmwareConfigurationVersion;
            LogicalParameterInterfaceVersion = logicalParameterInterfaceVersion;

            // Piccolo firmware needs the interface version, because SetComponents adds it to the
            // model components for that platform only.
            if (FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo() && LogicalParameterInterfaceVersion == null)
            {
                throw new ArgumentNullException(
                    nameof(logicalParameterInterfaceVersion),
                    "If the virtual hearing aid's firmware configuration is Piccolo, " +
                    "then the logical parameter interface version cannot be null.");
            }

            PresetConfiguration = presetConfiguration;
            ChannelConfiguration = channelConfiguration;
            ElectroAcousticModel = eaModel;
            VirtualHearingAidCreationData = virtualHearingAidCreationData;
            _modelInputs = modelInputs;
            _repositoryComponents = repositoryComponents;
            _categorizedLogger = logger.BindCategory(this);

            // Each hearing aid gets its own suppressor instances, and SetComponents registers them
            // as components beside the features.
            _mirrorChangesSuppressor = new MirrorChangesSuppressor();
            _swapFitMobilePresetChangesSuppressor = new SwapFitMobilePresetChangesSuppressor();
            _modelChangedEventSuppressor = modelChangedEventSuppressor;
            _targetChangedEventSuppressor = targetChangedEventSuppressor;

            _applicationCache = applicationCache.ThrowIfNull(nameof(applicationCache));

            // A null argument maps to the Uninitialized instance, an existing NotifyingPatientData
            // is reused as is, and any other implementation is wrapped. Either way the field is
            // never null, and SetPatientData can write into it later.
            _notifyingPatientData = patientData != null
                ? patientData as NotifyingPatientData ?? new NotifyingPatientData(patientData)
                : NotifyingPatientData.Uninitialized;

            _notifyingTargetPreferences = targetPreferences != null
                ? targetPreferences as NotifyingTargetPreferences ?? new NotifyingTargetPreferences(targetPreferences)
                : NotifyingTargetPreferences.Uninitialized;

            // Starts with a default spectrum definition and a null type list; only PatientType is
            // set below.
            _fittingFormulaOptions = new FittingFormulaOptions(
                default(SpectrumDefinition), (IEnumerable<Type>) default);

            // PatientType is derived from the birthdate by converting it to an age in months and
            // classifying that age. Without patient data it keeps whatever value the options
            // object starts with.
            if (patientData != null)
            {
                _fittingFormulaOptions.PatientType =
                    patientData.Birthdate.GetDslioAgeInMonths()
                        .GetPatientType();
            }

            SetComponents(
                features,
                statelessVirtualFittingService,
                statefulServices,
                modelChangedEventSuppressor,
                targetChangedEventSuppressor);
        }

        private void SetComponents(
            IEnumerable<IFeature> features,
            IEnumerable<IStatelessVirtualFittingService> statelessVirtualFittingService,
            IEnumerable<IVirtualFittingService> statefulServices,
            IModelChangedEventSuppressor modelChangedEventSuppressor,
            ITargetChangedEventSuppressor targetChangedEventSuppressor)
        {
            // Collects the components that become resolvable features: the supplied features, the
            // stateless services, and the aid's own wrappers, options, cache and suppressors.
            IEnumerable<object> features2 = features
               .Concat(statelessVirtualFittingService.Cast<object>())
               .Concat(
                    new object[]
                    {
                        _notifyingPatientData,
                        _notifyingTargetPreferences,
                        _fittingFormulaOptions,
                        _applicationCache,
                        _mirrorChangesSuppressor,
                        _swapFitMobilePresetChangesSuppressor
                    })
               .AsArray();
            // Collects what those features can depend on: repository components plus the aid's
            // configuration objects and the two event suppressors passed in.
            IEnumerable<object> modelComponents = _repositoryComponents
                                 .Concat(
                                      new object[]
                                      {
                                          HearingAidConfiguration,
                                          PresetConfiguration,
                                          ChannelConfiguration,
                                          SerializationOrchestrator,
                                          VirtualHearingAidCreationData,
                                          FirmwareConfigurationVersion,
                                          modelChangedEventSuppressor,
                                          targetChangedEventSuppressor
                                      });

            if (FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                // Guaranteed non-null here by the constructor check.
                modelComponents = modelComponents.Concat(new object[] { LogicalParameterInterfaceVersion });
            }

            if (_modelInputs != null)
            {
                modelComponents = modelComponents.Concat(_modelInputs);
            }

            if (ElectroAcousticModel != null)
            {
                modelComponents = modelComponents.Concat(new object[] { ElectroAcousticModel });
            }

            modelComponents = modelComponents.AsArray();

            // Orders the features by type name in descending order, so a type named "Zeta" comes
            // before one named "Alpha". This fixes the order in which they are handed to the
            // container.
            features2 = features2.OrderByDescending(x => x.GetType().Name).ToList();

            // Features and stateless services can take dependencies only on model components, not
            // on each other.
            var featuresAndServices = new DependencyResolvingContainer(
                features2,
                modelComponents,
                categorizedLogger: _categorizedLogger);

            // Stateful services can depend on model components and also on every feature and
            // stateless service.
            var allComponents = modelComponents.Concat(features2);

            var services = new DependencyResolvingContainer(
                statefulServices,
                allComponents,
                categorizedLogger: _categorizedLogger);

            // Lookups through the aid go to this composite of the two containers.
            _featuresAndServicesContainer = new CompositeComponentContainer(
                new[] { featuresAndServices, services });
        }
    }
}
