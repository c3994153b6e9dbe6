/*
 * Builds hearing-aid controllers in three modes: bound to a live device, rebuilt offline from
 * serialized data, or simulated with no device. The live async overloads accept four kinds of
 * input: an existing virtual hearing aid (VHA), a factory that builds a new one, a serialized VHA,
 * or a legacy instrument. Each first asks the firmware control whether it is recovering from a
 * failed firmware update; if so, it returns a limited FailureRecoveryHearingAidController.
 * Otherwise it binds the VHA to the device's digital parameter access, works out pending values,
 * and constructs a HearingAidController. Offline and simulation paths pick Piccolo logical
 * metadata or the SSI helper for parameter access. Every full controller then has its
 * asynchronously initializable components initialized before it is returned, and the synchronous
 * overloads block on that work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.HearingAid.Factory.Sessions;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.VirtualFitting.Services.Framework.Discovery;

namespace PRINOZO.Fitting.HearingAid
{
    /// <summary>
    /// Factory class for creating HearingAidControllers and instances of their supporting classes, e.g. mock HAs
    /// </summary>
    public class HearingAidControllerFactory : IHearingAidControllerFactory
    {
        /// <summary>
        /// Only Common reads or writes this field, and only through ThreadSafe.LazyInit.
        /// </summary>
        private static HearingAidControllerFactory _common;

        /// <summary>
        /// The class has no instance fields besides this static one, and every create method works
        /// only from its arguments. So one shared instance can serve every caller without carrying
        /// state from one call to the next.
        /// </summary>
        public static IHearingAidControllerFactory Common => ThreadSafe.LazyInit(ref _common);

        #region Live HA

        /// <summary>
        /// Synchronous form of the overload that takes an existing VHA. It passes every argument
        /// unchanged to the async version and blocks the calling thread with AwaitSynchronously
        /// until the controller is built and its services are initialized.
        /// </summary>
        public IHearingAidController CreateForLiveAid(IFirmwareControl firmwareControl,
            IVirtualHearingAid virtualHearingAid,
            ReadOnlyModeledInstrumentValues pendingParameterValues,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null,
            bool shouldAutoCommitInitialChanges = true)
        {
            return CreateForLiveAidAsync(firmwareControl, virtualHearingAid, pendingParameterValues, patientData, targetPreferences, fittingServiceDiscoveryMechanism, modelDependentComponentDiscoveryMechanism, logger, failureRecoveryFittingServiceDiscoveryMechanism, shouldAutoCommitInitialChanges).AwaitSynchronously();
        }

        /// <summary>
        /// Builds a live controller around a VHA the caller already has. Unless the device is
        /// recovering from a failed firmware update, its firmware config version must equal the
        /// VHA's version, otherwise this throws before anything is changed. The VHA is then
        /// mutated: its patient data, target preferences, parameter access and initial value
        /// provider are all rebound to this device.
        /// </summary>
        public async Task<IHearingAidController> CreateForLiveAidAsync(IFirmwareControl firmwareControl, 
            IVirtualHearingAid virtualHearingAid,
            ReadOnlyModeledInstrumentValues pendingParameterValues,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null,
            bool shouldAutoCommitInitialChanges = true)
        {
            // Only the device and the VHA are null-checked. patientData, targetPreferences and
            // pendingParameterValues are passed on as given and may be null.
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            virtualHearingAid.ThrowIfNull(nameof(virtualHearingAid));

            // The parameter access is fetched before the recovery check because the initial value
            // provider made from it goes into the creation data, and the recovery controller
            // receives that data as well.
            IDigitalParameterAccess digitalParameterAccess = firmwareControl.GetComponent<IDigitalParameterAccess>();
            // This new live provider later replaces the provider held in the VHA's creation data,
            // so initial values for this VHA then come from this device.
            IInitialParameterValueProvider initialParameterValueProvider = digitalParameterAccess.CreateLiveInitialParameterValueProvider();
            // This factory is built only from the existing VHA's creation data: its common data
            // path, repository container and directory service. Every other constructor argument
            // is null. This method never uses the factory to build a VHA; it is only stored in the
            // controller creation data.
            var virtualHearingAidFactory = new VirtualHearingAidFactory(virtualHearingAid.VirtualHearingAidCreationData.CommonDataPath, 
                virtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer, 
                null, 
                null, 
                null, 
                null, 
                null, 
                null, 
                null, 
                virtualHearingAid.VirtualHearingAidCreationData.DirectoryService,
                null);

            // The creation data is assembled before the recovery check because both controller
            // kinds receive it. Here the data access is the VHA's repository container, whereas
            // the other live overloads take the factory's DataAccess.
            var hearingAidControllerData = new HearingAidControllerCreationData(logger, patientData, virtualHearingAid.VirtualHearingAidCreationData.RepositoryContainer, targetPreferences, 
                firmwareControl, virtualHearingAidFactory, fittingServiceDiscoveryMechanism, initialParameterValueProvider, virtualHearingAid.VirtualHearingAidCreationData.ModelDiscoveryMechanism, modelDependentComponentDiscoveryMechanism);

            // In failure detection mode, return a limited controller that just exposes the fitting services regardless of what kind of VHA,
            // because we don't know what the state of the device is and the VHA may have property updates that are incompatible with the
            // state of the device.
            if (await firmwareControl.IsRecoveryFromFailedFirmwareUpdateAsync().ConfigureAwait(false))
            {
                // On this path the caller's VHA is left untouched: its patient data, target
                // preferences and parameter access keep their old bindings, and the version check
                // below never runs. The recovery-specific discovery mechanism, not
                // fittingServiceDiscoveryMechanism, decides which services are offered.
                return CreateFailureRecoveryHearingAidController(firmwareControl, logger, failureRecoveryFittingServiceDiscoveryMechanism, hearingAidControllerData);
            }

            // The version is read only after the recovery check, so a recovering device is never
            // queried for it here. All steps before the throw below only create new objects and
            // leave the VHA alone. After a mismatch, the caller therefore still holds the VHA
            // exactly as it was passed in.
            FirmwareConfigurationVersion deviceFwConfigurationVersion = await firmwareControl.Protocol.GetFirmwareConfigVersionAsync().ConfigureAwait(false);
            if (!deviceFwConfigurationVersion.Equals(virtualHearingAid.FirmwareConfigurationVersion))
            {
                // The message carries both versions so the mismatching pair can be identified from
                // the exception alone.
                throw new InvalidOperationException($"The fw config version of the firmware control {deviceFwConfigurationVersion} does not match the fw config version of the VHA {virtualHearingAid.FirmwareConfigurationVersion}.");
            }

            // These setters run before the notifying components are fetched, so the controller
            // receives the components the VHA exposes after the rebinding, not any it held before.
            virtualHearingAid.SetPatientData(patientData);
            virtualHearingAid.SetTargetPreferences(targetPreferences);

            var virtualHearingAidPatientData = virtualHearingAid.GetComponent<INotifyingPatientData>();
            var virtualHearingAidTargetPrefs = virtualHearingAid.GetComponent<INotifyingTargetPreferences>();
            // Both the parameter property and quantization access and the initial value provider
            // in the VHA's creation data now point at this device's parameter access. Later
            // lookups through that creation data therefore use the live aid.
            virtualHearingAid.VirtualHearingAidCreationData.ParameterPropertyAndQuantizationAccess.UpdateAccess(digitalParameterAccess);
            virtualHearingAid.VirtualHearingAidCreationData.UpdateInitialParameterValueProvider(initialParameterValueProvider);
            // notifyServicesAboutCorrectingParameters is false here. The caller-supplied
            // pendingParameterValues are used as given, and this overload never generates them.
            var hearingAidController = new HearingAidController(firmwareControl, 
                virtualHearingAid, 
                pendingParameterValues, 
                fittingServiceDiscoveryMechanism, 
                virtualHearingAidPatientData, 
                virtualHearingAidTargetPrefs, 
                modelDependentComponentDiscoveryMechanism, 
                logger,
                hearingAidControllerData,
                notifyServicesAboutCorrectingParameters: false,
                shouldAutoCommitInitialChanges: shouldAutoCommitInitialChanges);
            // A controller is handed back only after every component that supports async
            // initialization has finished InitializeAsync. If any of them throws, this method
            // throws too, and the controller is not returned.
            await InitializeServicesAsync(hearingAidController).ConfigureAwait(false);
            return hearingAidController;
        }

        /// <summary>
        /// Synchronous form of the factory-based overload. It forwards all arguments, including the
        /// flag that controls value corrections, and blocks on the result.
        /// </summary>
        public IHearingAidController CreateForLiveAid(IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            IInitialParameterValueProvider initialParameterValueProvider = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null,
            bool ignoreParameterValueCorrections = false,
            bool shouldAutoCommitInitialChanges = true)
        {
            // AwaitSynchronously blocks the calling thread for the whole async construction,
            // including every device read.
            return CreateForLiveAidAsync(firmwareControl, virtualHearingAidFactory, patientData, targetPreferences, fittingServiceDiscoveryMechanism, modelDependentComponentDiscoveryMechanism, logger, initialParameterValueProvider, failureRecoveryFittingServiceDiscoveryMechanism, ignoreParameterValueCorrections, shouldAutoCommitInitialChanges).AwaitSynchronously();
        }

        public async Task<IHearingAidController> CreateForLiveAidAsync(IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            IInitialParameterValueProvider initialParameterValueProvider = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null,
            bool ignoreParameterValueCorrections = false,
            bool shouldAutoCommitInitialChanges = true)
        {
            // Only the device and the factory are checked. A null initialParameterValueProvider is
            // allowed: the creation data built next stores the caller's value as given, which may
            // be null. A live provider is used as a fallback only when the VHA itself is created.
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

            var hearingAidControllerData = new HearingAidControllerCreationData(logger, patientData,
                virtualHearingAidFactory.DataAccess, targetPreferences, firmwareControl, virtualHearingAidFactory,
                fittingServiceDiscoveryMechanism, initialParameterValueProvider, virtualHearingAidFactory.ModelDiscoveryMechanism, modelDependentComponentDiscoveryMechanism);

            // In failure detection mode, return a limited controller that just exposes the fitting services regardless of what kind of VHA,
            // because we don't know what the state of the device is and the VHA may have property updates that are incompatible with the
            // state of the device.
            if (await firmwareControl.IsRecoveryFromFailedFirmwareUpdateAsync().ConfigureAwait(false))
            {
                // Recovery is detected before the configuration key, the firmware config version
                // or the LPI version are read from the device, so none of those reads happen on a
                // recovering device.
                return CreateFailureRecoveryHearingAidController(firmwareControl, logger, failureRecoveryFittingServiceDiscoveryMechanism, hearingAidControllerData);
            }

            // Both identifiers come from the device itself, so the VHA built below matches the
            // connected aid. This path needs no comparison against a stored version.
            IHearingAidConfigurationKey hearingAidConfigurationKey = await firmwareControl.GetHearingAidConfigurationKeyAsync().ConfigureAwait(false);
            FirmwareConfigurationVersion firmwareConfigurationVersion = await firmwareControl.Protocol.GetFirmwareConfigVersionAsync().ConfigureAwait(false);

            // The decision uses the firmware platform. Piccolo firmware has its logical parameter
            // interface version read from the live aid; any other platform passes null to the VHA
            // factory.
            ILogicalParameterInterfaceVersion lpiVersion = firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()
                ? await firmwareControl.Piccolo.GetLogicalParameterInterfaceVersionFromLiveAidAsync().ConfigureAwait(false)
                : null;

            IDigitalParameterAccess digitalParameterAccess = firmwareControl.GetComponent<IDigitalParameterAccess>();
            
            // mvp stays 0 unless firmwareControl.Piccolo is non-null, in which case it is read
            // from the device at Mda.ManufacturingVariationPackageId. This test looks at the
            // Piccolo component, while the LPI decision above looks at the platform.
            int mvp = 0;
            if (firmwareControl.Piccolo != null)
            {
                mvp = await digitalParameterAccess.ReadValueAsync<int>(Mda.ManufacturingVariationPackageId).ConfigureAwait(false);
            }
            // The caller's provider wins when one is given. Otherwise a live provider is made from
            // this device's parameter access, as the other live overloads always do.
            IInitialParameterValueProvider ipvp = initialParameterValueProvider ?? digitalParameterAccess.CreateLiveInitialParameterValueProvider();
            // The same two notifying wrappers go into both the VHA and the controller, so both
            // work through one shared pair of objects.
            var patientDataNotifying = new NotifyingPatientData(patientData);
            var targetPreferencesNotifying = new NotifyingTargetPreferences(targetPreferences);

            // The VHA is built directly from device-read identity, the LPI version (null when not
            // Piccolo), the chosen provider, the device's parameter access and the mvp value (0
            // when the Piccolo component is absent).
            IVirtualHearingAid virtualHearingAid = virtualHearingAidFactory.CreateVirtualHearingAid(hearingAidConfigurationKey, firmwareConfigurationVersion,
                lpiVersion, ipvp, digitalParameterAccess, patientDataNotifying, targetPreferencesNotifying, mvp);
            // With ignoreParameterValueCorrections false, the new VHA is serialized straight away
            // and those values become the pending values. With true, the controller receives null
            // pending values.
            ReadOnlyModeledInstrumentValues pendingParameterValues = ignoreParameterValueCorrections ? null : virtualHearingAid.SerializationOrchestrator.Serialize();

            // Only this overload passes notifyServicesAboutCorrectingParameters as true, to go
            // with the pending values it generated itself. The other live overloads pass false.
            var hearingAidController = new HearingAidController(firmwareControl, 
                virtualHearingAid, 
                pendingParameterValues, 
                fittingServiceDiscoveryMechanism, 
                patientDataNotifying, 
                targetPreferencesNotifying, 
                modelDependentComponentDiscoveryMechanism, 
                logger,
                hearingAidControllerData,
                notifyServicesAboutCorrectingParameters: true,
                shouldAutoCommitInitialChanges: shouldAutoCommitInitialChanges);
            await InitializeServicesAsync(hearingAidController).ConfigureAwait(false);
            return hearingAidController;
        }

        /// <summary>
        /// Synchronous form of the serialized-VHA overload. Neither this wrapper nor its async form
        /// takes a shouldAutoCommitInitialChanges argument, and the async form passes none to the
        /// controller.
        /// </summary>
        public IHearingAidController CreateForLiveAid(string serializedVirtualHearingAid,
            IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null)
        {
            return CreateForLiveAidAsync(serializedVirtualHearingAid, firmwareControl, virtualHearingAidFactory, 
                patientData, targetPreferences, fittingServiceDiscoveryMechanism, modelDependentComponentDiscoveryMechanism, logger, serializerOverride, failureRecoveryFittingServiceDiscoveryMechanism).AwaitSynchronously();
        }

        public async Task<IHearingAidController> CreateForLiveAidAsync(string serializedVirtualHearingAid, 
            IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null)
        {
            // The serialized text is rejected when it is null, empty or whitespace. Because this
            // check comes before the recovery check, an empty string throws even for a recovering
            // device.
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
            serializedVirtualHearingAid.ThrowIfNullOrWhiteSpace(nameof(serializedVirtualHearingAid));

            // The same parameter access supplies the live initial value provider and, when no
            // serializer override is given, is passed to the default JSON serializer used for
            // deserialization.
            IDigitalParameterAccess digitalParameterAccess = firmwareControl.GetComponent<IDigitalParameterAccess>();
            IInitialParameterValueProvider initialParameterValueProvider = digitalParameterAccess.CreateLiveInitialParameterValueProvider();
            var hearingAidControllerData = new HearingAidControllerCreationData(logger, patientData,
                virtualHearingAidFactory.DataAccess, targetPreferences, firmwareControl, virtualHearingAidFactory,
                fittingServiceDiscoveryMechanism, initialParameterValueProvider, virtualHearingAidFactory.ModelDiscoveryMechanism, modelDependentComponentDiscoveryMechanism);

            // In failure detection mode, return a limited controller that just exposes the fitting services regardless of what kind of VHA,
            // because we don't know what the state of the device is and the serialized VHA may have property updates that are incompatible with the
            // state of the device.
            if (await firmwareControl.IsRecoveryFromFailedFirmwareUpdateAsync().ConfigureAwait(false))
            {
                return CreateFailureRecoveryHearingAidController(firmwareControl, logger, failureRecoveryFittingServiceDiscoveryMechanism, hearingAidControllerData);
            }

            // The device version is read only when the device is not recovering, and only then is
            // it compared with the deserialized VHA.
            FirmwareConfigurationVersion deviceConfigurationVersion =
                await firmwareControl.Protocol.GetFirmwareConfigVersionAsync().ConfigureAwait(false);

            // Deserialization and the version check run before any manufacturing variation value
            // is applied. A mismatch throws before the VHA gets that value and before any
            // controller exists.
            IVirtualHearingAid virtualHearingAid = DeserializeVirtualHearingAidAndValidateFirmwareConfig(serializedVirtualHearingAid, virtualHearingAidFactory,
                patientData, targetPreferences, serializerOverride, digitalParameterAccess, deviceConfigurationVersion);

            // The device's manufacturing variation package ID is read and applied to the VHA only
            // when the Piccolo component is present. Otherwise this method does not call
            // SetManufacturingVariationPackageId.
            if (firmwareControl.Piccolo != null)
            {
                var manufacturingVariationPackageId = await digitalParameterAccess.ReadValueAsync<int>(Mda.ManufacturingVariationPackageId).ConfigureAwait(false);
                virtualHearingAid.SetManufacturingVariationPackageId(manufacturingVariationPackageId);
            }

            // This overload has no flag to skip corrections: the deserialized VHA is always
            // serialized into pending values. Service notification about corrections is passed as
            // false.
            ReadOnlyModeledInstrumentValues pendingParameterValues = virtualHearingAid.SerializationOrchestrator.Serialize();

            // These components come from the deserialized VHA, not from wrappers made here. The
            // serializer received the caller's patient data and target preferences when it was
            // created.
            var virtualHearingAidPatientData = virtualHearingAid.GetComponent<INotifyingPatientData>();
            var virtualHearingAidTargetPrefs = virtualHearingAid.GetComponent<INotifyingTargetPreferences>();
            var hearingAidController = new HearingAidController(firmwareControl, 
                virtualHearingAid, 
                pendingParameterValues, 
                fittingServiceDiscoveryMechanism, 
                virtualHearingAidPatientData, 
                virtualHearingAidTargetPrefs, 
                modelDependentComponentDiscoveryMechanism, 
                logger,
                hearingAidControllerData,
                notifyServicesAboutCorrectingParameters: false);
            await InitializeServicesAsync(hearingAidController).ConfigureAwait(false);
            return hearingAidController;
        }

        /// <summary>
        /// Synchronous form of the legacy-instrument overload. It passes every argument to the
        /// async version and blocks until the controller is initialized.
        /// </summary>
        public IHearingAidController CreateForLiveAid(string serializedLegacyInstrument,
            IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            ILegacyInstrumentConverter instrumentConverter,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null)
        {
            return CreateForLiveAidAsync(serializedLegacyInstrument, firmwareControl, virtualHearingAidFactory, 
                instrumentConverter, patientData, targetPreferences, fittingServiceDiscoveryMechanism, modelDependentComponentDiscoveryMechanism, logger, failureRecoveryFittingServiceDiscoveryMechanism).AwaitSynchronously();
        }

        public async Task<IHearingAidController> CreateForLiveAidAsync(string serializedLegacyInstrument,
            IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            ILegacyInstrumentConverter instrumentConverter,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null)
        {
            // The legacy text is not null-checked here. It goes to the converter as given, so any
            // validation of that text is left to the converter.
            firmwareControl.ThrowIfNull(nameof(firmwareControl));
            instrumentConverter.ThrowIfNull(nameof(instrumentConverter));
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

            // This provider exists only for the creation data. The VHA itself is produced by the
            // converter, and this method gives that provider nothing to do with the VHA.
            IInitialParameterValueProvider initialParameterValueProvider =
                firmwareControl.GetComponent<IDigitalParameterAccess>().CreateLiveInitialParameterValueProvider();
            var hearingAidControllerData = new HearingAidControllerCreationData(logger, patientData,
                virtualHearingAidFactory.DataAccess, targetPreferences, firmwareControl, virtualHearingAidFactory,
                fittingServiceDiscoveryMechanism, initialParameterValueProvider, virtualHearingAidFactory.ModelDiscoveryMechanism, modelDependentComponentDiscoveryMechanism);

            // In failure detection mode, return a limited controller that just exposes the fitting services regardless of what kind of VHA,
            // because we don't know what the state of the device is and the serialized VHA may have property updates that are incompatible with the
            // state of the device.
            if (await firmwareControl.IsRecoveryFromFailedFirmwareUpdateAsync().ConfigureAwait(false))
            {
                // Recovery is checked before the legacy data is converted, so a recovering device
                // never triggers a conversion.
                return CreateFailureRecoveryHearingAidController(firmwareControl, logger, failureRecoveryFittingServiceDiscoveryMechanism, hearingAidControllerData);
            }

            // Unlike the serialized-VHA overload, this method does not compare the converted VHA's
            // firmware config version with the device.
            IVirtualHearingAid virtualHearingAid = instrumentConverter.CreateVirtualHearingAid(
                serializedLegacyInstrument, 
                virtualHearingAidFactory,
                patientData,
                targetPreferences);
                
            // The caller's patient data and target preferences are set again after conversion,
            // even though the converter also received them. The VHA therefore ends up bound to
            // these exact objects whatever the converter set.
            virtualHearingAid.SetPatientData(patientData);
            virtualHearingAid.SetTargetPreferences(targetPreferences);

            if (firmwareControl.Piccolo != null)
            {
                // The parameter access is fetched inside the branch because this method otherwise
                // needs it only for the initial value provider above.
                IDigitalParameterAccess digitalParameterAccess = firmwareControl.GetComponent<IDigitalParameterAccess>();
                var mvp = await digitalParameterAccess.ReadValueAsync<int>(Mda.ManufacturingVariationPackageId).ConfigureAwait(false);
                virtualHearingAid.SetManufacturingVariationPackageId(mvp);
            }

            // As in the serialized-VHA overload, pending values are always produced from the VHA,
            // and the controller below gets false for correction notification.
            ReadOnlyModeledInstrumentValues pendingParameterValues = virtualHearingAid.SerializationOrchestrator.Serialize();

            var virtualHearingAidPatientData = virtualHearingAid.GetComponent<INotifyingPatientData>();
            var virtualHearingAidTargetPrefs = virtualHearingAid.GetComponent<INotifyingTargetPreferences>();
            var hearingAidController = new HearingAidController(firmwareControl, 
                virtualHearingAid, 
                pendingParameterValues, 
                fittingServiceDiscoveryMechanism, 
                virtualHearingAidPatientData, 
                virtualHearingAidTargetPrefs, 
                modelDependentComponentDiscoveryMechanism, 
                logger,
                hearingAidControllerData,
                notifyServicesAboutCorrectingParameters: false);
            // Initialization runs only after the manufacturing variation package ID has been
            // applied, so services see the device's value when the Piccolo component exists.
            await InitializeServicesAsync(hearingAidController).ConfigureAwait(false);
            return hearingAidController;
        }

        /// <summary>
        /// Create a HearingAidController from a serialized legacy instrument.  Primarily used
        /// for the legacy session converter (fit history browser, black box)
        /// </summary>
        /// <param name="serializedLegacyInstrument">The serialized instrument (typically zip'd from a file)</param>
        /// <param name="virtualHearingAidFactory">Factory to create the virtual hearing aid</param>
        /// <param name="instrumentConverter">The converter that saves the legacy instrument into the virtual hearing aid</param>
        /// <param name="patientData">patient data for the VHA</param>
        /// <param name="targetPreferences">the target preferences for the VHA</param>
        /// <param name="logger">A logger, if an overall app logger isn't provided the Common logger is used</param>
        /// <param name="fittingServiceDiscoveryMechanism">The fitting service discovery mechanism, optional. Used to discover analysis/troubleshooting services</param>
        /// <param name="fallbackParameterValueProvider">To set instrument values that are not saved in the legacy files (for example LPi params/ advanced failsafe).
        ///     If null, then the fallback value is used.</param>
        public IHearingAidController CreateFromSerialization(string serializedLegacyInstrument,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            ILegacyInstrumentConverter instrumentConverter,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            Logger logger = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IInitialParameterValueProvider fallbackParameterValueProvider = null
            )
        {
            // No firmware control is involved: there is no recovery check, no version comparison
            // and no device read of the manufacturing variation package ID. The controller is
            // built with the constructor that takes no device.
            instrumentConverter.ThrowIfNull(nameof(instrumentConverter));
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

            // Unlike the live legacy overload, this call also passes the fallback provider, which
            // supplies values the legacy data lacks.
            IVirtualHearingAid virtualHearingAid = instrumentConverter.CreateVirtualHearingAid(
                serializedLegacyInstrument,
                virtualHearingAidFactory,
                patientData,
                targetPreferences,
                fallbackParameterValueProvider);

            // As on the live legacy path, patient data and target preferences are set again after
            // conversion, so the VHA keeps these exact objects.
            virtualHearingAid.SetPatientData(patientData);
            virtualHearingAid.SetTargetPreferences(targetPreferences);

            var virtualHearingAidPatientData = virtualHearingAid.GetComponent<INotifyingPatientData>();
            var virtualHearingAidTargetPrefs = virtualHearingAid.GetComponent<INotifyingTargetPreferences>();

            var result = new HearingAidController(virtualHearingAid,
                fittingServiceDiscoveryMechanism,
                virtualHearingAidPatientData,
                virtualHearingAidTargetPrefs,
                null,
                logger);

            // The method is synchronous, so service initialization is awaited by blocking before
            // the controller is returned.
            InitializeServicesAsync(result).AwaitSynchronously();
            return result;
        }

        /// <summary>
        /// Updated to support Piccolo FW and Piccolo DAS (ver 3.6.102 and greater). 
        /// May also support M2.5 and Astro, although this is untested.
        /// </summary>
        /// <param name="serializedVirtualHearingAid"></param>
        /// <param name="virtualHearingAidFactory"></param>
        /// <param name="patientData"></param>
        /// <param name="targetPreferences"></param>
        /// <param name="commonDataPath">The path to the common data folder.</param>
        /// <param name="logger"></param>
        /// <param name="serializerOverride">If supplied, it is used instead of a default VirtualHearingAidSerializer. You should use the default, unless 
        /// you want to change variables that are serialized (e.g., MDA (JsonMdaParameterAccessSerializingExtensions.CreateForSelectiveSerialization))</param>
        /// <param name="fittingServiceDiscoveryMechanism"></param>
        /// <param name="firmwareMetadataProviderOverride">If not null, overrides default firmware metadata provider. Meant to provide a specific Mda defnition 
        /// set for SSI firmware for the target fw connection (not used by Piccolo)</param>
        /// <param name="directoryService">If supplied, it is used by the internal IApplicationCacheProvider instead of the default.</param>
        /// <param name="quantizableParametersProvider">If supplied, it is used instead of getting the Quantizable Parameter Set (SSI serialization only).</param>
        /// <param name="manufacturingVariationPackageId">Manufacturing variation package ID</param>
        public IHearingAidController CreateFromSerialization(string serializedVirtualHearingAid,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            ICommonDataPath commonDataPath,
            Logger logger = null,
            ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
            IDirectoryService directoryService = null,
            IQuantizableParametersProvider quantizableParametersProvider = null,
            int manufacturingVariationPackageId = 0)
        {
            // The text is encoded to UTF-8 bytes and paired with JsonSerializationStrategy.Common.
            // Every other argument is forwarded unchanged to the byte-array overload, which does
            // all of the work.
            return CreateFromSerialization(serializedVirtualHearingAid.GetUtf8Bytes(), 
                JsonSerializationStrategy.Common,
                virtualHearingAidFactory, 
                patientData, 
                targetPreferences,
                commonDataPath,
                logger,
                serializerOverride,
                fittingServiceDiscoveryMechanism,
                firmwareMetadataProviderOverride,
                directoryService,
                quantizableParametersProvider,
                manufacturingVariationPackageId);
        }

        public IHearingAidController CreateFromSerialization(byte[] serializedVirtualHearingAid,
            ISerializationStrategy serializationStrategy,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            ICommonDataPath commonDataPath,
            Logger logger = null,
            ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
            IDirectoryService directoryService = null,
            IQuantizableParametersProvider quantizableParametersProvider = null,
            int manufacturingVariationPackageId = 0)
        {
            // The logger falls back to Logger.Common(), so the SSI branch of the creator below
            // always gets a logger. The Piccolo branch calls Logger.Common() directly instead of
            // using this variable.
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
            logger = logger ?? Logger.Common();

            // The default serializer receives this creator and supplies the configuration key and
            // firmware config version. The creator picks parameter access by platform: logical
            // metadata for Piccolo, the SSI helper otherwise.
            Func<IHearingAidConfigurationKey, FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> parameterAccessCreator = (ac, fw) =>
            {
                if (fw.FirmwarePlatform.IsPiccolo())
                {
                    // The LPI version is looked up in the factory's data access for the given pair
                    // of key and firmware version. When none is found, deserialization fails with
                    // an InvalidDataException that names the configuration ID and the firmware
                    // config version.
                    ILogicalParameterInterfaceVersion lpiVersion = ac.GetLogicalParameterInterfaceVersionWithFirmwareConfig(fw, virtualHearingAidFactory.DataAccess);
                    if (lpiVersion == null)
                    {
                        throw new InvalidDataException("Cannot find LpiVersion for HearingAidConfiguration ID " + ac.HearingAidConfigurationId + ", FWConfig " + fw);
                    }
                    // Piccolo metadata always comes from a local provider over commonDataPath. In
                    // this branch firmwareMetadataProviderOverride, quantizableParametersProvider
                    // and directoryService are not used.
                    return ParameterPropertyAndQuantizationAccessFactory.CreateForQuantizableParametersPiccolo(
                        new LocalLogicalFirmwareMetadataProvider(commonDataPath, Logger.Common().BindCategory(GetType())), 
                        lpiVersion, 
                        Logger.Common());
                }
                
                // Non-Piccolo firmware goes through the SSI helper with the caller's overrides and
                // the factory's application cache.
                return CreateSsiParameterPropertyAndQuantizationAccess(fw, commonDataPath, firmwareMetadataProviderOverride, quantizableParametersProvider, virtualHearingAidFactory.ApplicationCache, directoryService, logger);
            };

            // A supplied serializerOverride is used as is. In that case the creator lambda, the
            // serialization strategy and the patient data and target preferences given here never
            // reach the deserializer.
            IVirtualHearingAid virtualHearingAid = (serializerOverride ??
                VirtualHearingAidSerializer.CreateSerializer(serializationStrategy, virtualHearingAidFactory, parameterAccessCreator, patientData, targetPreferences)).DeserializeFromBytes(serializedVirtualHearingAid);

            // This call is unconditional, so the argument is applied after deserialization. An
            // omitted argument applies 0.
            virtualHearingAid.SetManufacturingVariationPackageId(manufacturingVariationPackageId);

            // This path does not call SetPatientData or SetTargetPreferences. The components come
            // from whatever the deserializer bound to the VHA.
            var virtualHearingAidPatientData = virtualHearingAid.GetComponent<INotifyingPatientData>();
            var virtualHearingAidTargetPrefs = virtualHearingAid.GetComponent<INotifyingTargetPreferences>();

            var result = new HearingAidController(virtualHearingAid,
                fittingServiceDiscoveryMechanism,
                virtualHearingAidPatientData,
                virtualHearingAidTargetPrefs,
                null,
                logger);

            InitializeServicesAsync(result).AwaitSynchronously();
            return result;
        }

        #endregion

        #region Simulation (Virtual HA)
        
        /// <summary>
        /// The VHA's initial values come from initialInstrumentValues. Parameter access is always
        /// built through the SSI helper, because this overload has no Piccolo branch, and
        /// firmwareConfigurationVersion is used as given, with no default lookup.
        /// </summary>
        public IHearingAidController CreateForSimulation(
            ReadOnlyModeledInstrumentValues initialInstrumentValues,
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            ICommonDataPath commonDataPath,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            Logger logger = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
            IDirectoryService directoryService = null,
            IQuantizableParametersProvider quantizableParametersProvider = null)
        {
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));

            // This provider is the only source of initial values for the simulated VHA.
            var ipvp = new SimulationSpecifiedValueInitialParameterValueProvider(initialInstrumentValues);
            // The factory receives a creator rather than a finished access object and supplies the
            // firmware config version when it calls it. Every call uses the same overrides, cache
            // and directory service.
            Func<FirmwareConfigurationVersion, IParameterPropertyAndQuantizationAccess> parameterAccessCreator = (fwConfig) => CreateSsiParameterPropertyAndQuantizationAccess(fwConfig, commonDataPath, firmwareMetadataProviderOverride, quantizableParametersProvider, virtualHearingAidFactory.ApplicationCache, directoryService, logger);

            // The same notifying wrappers are shared by the VHA and the controller, as in the
            // other simulation overload.
            var targetPreferencesNotifying = new NotifyingTargetPreferences(targetPreferences);
            var patientDataNotifying = new NotifyingPatientData(patientData);
            IVirtualHearingAid virtualHearingAid = virtualHearingAidFactory.CreateVirtualHearingAid(hearingAidConfigurationKey, ipvp, parameterAccessCreator, patientDataNotifying, targetPreferencesNotifying, firmwareConfigurationVersion);
            var result = new HearingAidController(virtualHearingAid, 
                fittingServiceDiscoveryMechanism, 
                patientDataNotifying, 
                targetPreferencesNotifying, 
                null, 
                logger);

            // The controller is returned only after its async-initializable components have
            // finished InitializeAsync, blocking the calling thread.
            InitializeServicesAsync(result).AwaitSynchronously();
            
            return result;
        }

        /// <summary>
        /// Create an HA controller to be used by a simulated Hearing Aid.
        /// Simulated hearing aids are functionally similar to real instruments, but can't actually interact with a pr8.
        /// Using simulated instruments fitting can be done completely offline, and first # fit values can be populated 
        /// in any way the simulation requires. Note: To use Simulated Instruments on a Xenon FCP, you'll have to run
        /// offline from FCP - chassis, PR8 driver are all optional, but FCP will need to be able to interrogate a config
        /// file and test aid / ADM files.
        /// </summary>
        /// <param name="hearingAidConfigurationKey">Defines the hearing aid and platform we are creating</param>
        /// <param name="commonDataPath">The path to the common data folder.</param>
        /// <param name="virtualHearingAidFactory">Factory to create virtual hearing aids</param>
        /// <param name="defaultMdaValueProvider">Default got SSI Mda Parameters.  Pass null if Piccolo </param>
        /// <param name="patientData">Patient Data</param>
        /// <param name="targetPreferences">Dispenser preferences</param>
        /// <param name="customTranslatorFactory">Creator of InstrumentValueTranslator to make common MDA translators (the added translators are created after the known translators)</param>
        /// <param name="firmwareConfigurationVersion">The firmware configuration - defaults to the one with (IsDefault = 1) flag in the database</param>
        /// <param name="logger">A logger, if an overall app logger isn't provided the Common logger is used</param>
        /// <param name="fittingServiceDiscoveryMechanism">The fitting service discovery mechanism, optional. Used to discover analysis/troubleshooting services</param>
        /// <param name="ssiFirmwareMetadataProviderOverride">If not null, overrides default firmware metadata provider. Should </param>
        /// <param name="logicalFirmwareMetadataProvider">If supplied this provider provides the logical definitions for a Piccolo HA</param>
        /// <param name="directoryService">If supplied, it is used by the internal IApplicationCacheProvider instead of the default.</param>
        /// <param name="quantizableParametersProvider">If supplied, it is used instead of getting the Quantizable Parameter Set (SSI serialization only).</param>
        /// <param name="simulationIdentity">The identity the simulated device will present itself as. If null uses right hearing aid.</param>
        /// <param name="manufacturingVariationPackageId">Manufacturing variation package ID</param>
        public IHearingAidController CreateForSimulation(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            ICommonDataPath commonDataPath,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            // This is required for Virtual Aids and the user should be able to
            // set any value shown in the software, not just what the DAS would normally produce.
            ICompatibleDefaultMdaValueProvider defaultMdaValueProvider,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            ComponentFactory<InstrumentValueTranslatorCreationContext> customTranslatorFactory,
            FirmwareConfigurationVersion firmwareConfigurationVersion = null,
            Logger logger = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IFirmwareMetadataProvider ssiFirmwareMetadataProviderOverride = null,
            ILogicalFirmwareMetadataProvider logicalFirmwareMetadataProvider = null,
            IDirectoryService directoryService = null,
            IQuantizableParametersProvider quantizableParametersProvider = null,
            ISimulationIdentityProvider simulationIdentity = null,
            int manufacturingVariationPackageId = 0)
        {
            // After the factory null check, the logger falls back to Logger.Common(), so every
            // later step receives a non-null logger.
            virtualHearingAidFactory.ThrowIfNull(nameof(virtualHearingAidFactory));
            logger = logger ?? Logger.Common();

            // A null DataAccess yields a null provider through the null-conditional call, and both
            // cases end in the same exception.
            var parameterSetProvider = virtualHearingAidFactory.DataAccess?.GetRepository<IParameterSetProvider>();
            if (parameterSetProvider == null)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Cannot find a component that implements {nameof(IParameterSetProvider)}. You are probably missing the Factory that creates this."));
            }

            // When no version is given, the default for the configuration key is looked up in the
            // factory's data access. If none is found, an InvalidDataException naming the
            // configuration ID is thrown before any provider or VHA is created.
            if (firmwareConfigurationVersion == null)
            {
                firmwareConfigurationVersion = hearingAidConfigurationKey.GetDefaultFirmwareConfigurationVersion(virtualHearingAidFactory.DataAccess);
                if (firmwareConfigurationVersion == null)
                {
                    throw new InvalidDataException("Cannot find default FirmwareConfiguration for HearingAidConfiguration ID " + hearingAidConfigurationKey.HearingAidConfigurationId);
                }
            }
            // A null simulationIdentity becomes a SimulationIdentityProvider for Side.Right. The
            // last argument tells the provider whether the chosen firmware version is on the
            // Piccolo platform, so both this provider and the parameter access below follow the
            // same platform test.
            var initialParameterValueProviderSim = new SimulationDefaultInitialParameterValueProvider(parameterSetProvider, defaultMdaValueProvider, customTranslatorFactory, simulationIdentity ?? new SimulationIdentityProvider(Side.Right), firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo());
            IParameterPropertyAndQuantizationAccess parameterPropertyAndQuantizationAccess;
            // Piccolo example: the LPI version for the key and firmware version is looked up, and
            // a missing one throws. The logical metadata provider is the caller's or a local one
            // over commonDataPath. Any other platform takes the SSI helper with
            // ssiFirmwareMetadataProviderOverride.
            if (firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                ILogicalParameterInterfaceVersion lpiVersion = hearingAidConfigurationKey.GetLogicalParameterInterfaceVersionWithFirmwareConfig(firmwareConfigurationVersion, virtualHearingAidFactory.DataAccess);
                if (lpiVersion == null)
                {
                    throw new InvalidDataException("Cannot find LpiVersion for HearingAidConfiguration ID " + hearingAidConfigurationKey.HearingAidConfigurationId + ", FWConfig " + firmwareConfigurationVersion);
                }
                logicalFirmwareMetadataProvider = logicalFirmwareMetadataProvider ?? new LocalLogicalFirmwareMetadataProvider(commonDataPath, Logger.Common().BindCategory(GetType()));
                parameterPropertyAndQuantizationAccess = ParameterPropertyAndQuantizationAccessFactory.CreateForQuantizableParametersPiccolo(logicalFirmwareMetadataProvider, 
                    lpiVersion, 
                    logger);
            }
            else
            {
                parameterPropertyAndQuantizationAccess = CreateSsiParameterPropertyAndQuantizationAccess(firmwareConfigurationVersion, commonDataPath, ssiFirmwareMetadataProviderOverride, quantizableParametersProvider, virtualHearingAidFactory.ApplicationCache, directoryService, logger);
            }

            var patientDataNotifying = new NotifyingPatientData(patientData);
            var targetPreferencesNotifying = new NotifyingTargetPreferences(targetPreferences);
            // Unlike the overload above, the factory receives a finished access object, and the
            // caller's manufacturing variation package ID (0 by default) goes in when the VHA is
            // created.
            IVirtualHearingAid virtualHearingAid = virtualHearingAidFactory.CreateVirtualHearingAid(hearingAidConfigurationKey,
                                                                                                    initialParameterValueProviderSim,
                                                                                                    parameterPropertyAndQuantizationAccess,
                                                                                                    patientDataNotifying,
                                                                                                    targetPreferencesNotifying,
                                                                                                    firmwareConfigurationVersion, manufacturingVariationPackageId);
            var result = new HearingAidController(virtualHearingAid,
                                                  fittingServiceDiscoveryMechanism,
                                                  patientDataNotifying,
                                                  targetPreferencesNotifying,
                                                  null,
                                                  logger);

            // The same blocking initialization as every other non-recovery path, run before the
            // controller is returned.
            InitializeServicesAsync(result).AwaitSynchronously();

            return result;
        }

        /// <summary>
        /// Shared by both simulation overloads and by the byte-array deserialization path. It
        /// always produces SSI parameter access, whatever platform the firmware version names.
        /// </summary>
        private static IParameterPropertyAndQuantizationAccess CreateSsiParameterPropertyAndQuantizationAccess(
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ICommonDataPath commonDataPath,
            IFirmwareMetadataProvider ssiFirmwareMetadataProviderOverride,
            IQuantizableParametersProvider quantizableParametersProvider,
            IApplicationCache applicationCacheOverride,
            IDirectoryService directoryService,
            Logger logger)
        {
            // When no override is given, the metadata provider comes from
            // DefaultMdaSet.CreateForSimulation, even when this helper is reached from
            // deserialization. Its logger is bound to the ParameterPropertyAndQuantizationAccess
            // category.
            ssiFirmwareMetadataProviderOverride = ssiFirmwareMetadataProviderOverride ??
                                                  DefaultMdaSet.CreateForSimulation(commonDataPath,
                                                                                    logger
                                                                                        .BindCategory(
                                                                                            typeof(
                                                                                                ParameterPropertyAndQuantizationAccess)),
                                                                                    applicationCacheOverride, directoryService);

            // The firmware version, the chosen metadata provider and the remaining optional
            // overrides are all passed on, and this factory call produces the result.
            return ParameterPropertyAndQuantizationAccessFactory.CreateForQuantizableParametersSsi(firmwareConfigurationVersion,
                                                                                                   ssiFirmwareMetadataProviderOverride,
                                                                                                   commonDataPath,
                                                                                                   quantizableParametersProvider,
                                                                                                   applicationCacheOverride,
                                                                                                   directoryService,
                                                                                                   logger);
        }

        #endregion
        
        /// <summary>
        /// Builds a controller that offers only failure-detection fitting services. It uses the
        /// device's parameter metadata provider and, when the protocol implements IPiccoloProtocol,
        /// that protocol; otherwise the protocol argument is null.
        /// </summary>
        private static IHearingAidController CreateFailureRecoveryHearingAidController(IFirmwareControl firmwareControl, Logger logger, FittingServiceDiscoveryMechanism serviceDiscovery, HearingAidControllerCreationData hearingAidControllerData)
        {
            // The failed FW update detection services may depend on things like the FW config version and, the LPI version, which are not available here.
            // We'll have to build it with its limited set of optional/contextual GenericReset effects.
            IHearingAidConfiguration hearingAidConfiguration = null;
            // Both values stay null and go into the context unchanged, so any discovered factory
            // has to work without a configuration or a firmware version.
            FirmwareConfigurationVersion firmwareConfigurationVersion = null;

            // Without a caller mechanism, factories are found by reflection over assemblies
            // matching the file pattern "*ProductUpdate*Factory*.dll". The first argument is null.
            serviceDiscovery = serviceDiscovery ?? new ReflectionFittingServiceDiscoveryMechanism(null, "*ProductUpdate*Factory*.dll");
            // Apart from the metadata provider, the logger and the protocol, the context holds
            // nulls, empty service and feature arrays and an empty service-data dictionary.
            var context = new FittingServiceFactoryContext(
                hearingAidConfiguration,
                firmwareConfigurationVersion,
                firmwareControl.GetComponent<IParameterMetadataProvider>(),
                null,
                null,
                Array.Empty<IVirtualFittingService>(),
                Array.Empty<IFeature>(),
                new Dictionary<string, ServiceData>(),
                null,
                logger,
                firmwareControl?.Protocol as IPiccoloProtocol);

            // Every supported factory creates its component before filtering. Example: three
            // supported factories, two yielding an IFittingService and one of those also an
            // IFirmwareUpdateFailureDetector, leave a collection of one.
            IReadOnlyCollection<IFittingService> availableFittingServices = serviceDiscovery
                .SupportedComponentFactories(context)
                .Select(x => x.CreateComponent(context))
                .OfType<IFittingService>()
                .Where(x => x is IFirmwareUpdateFailureDetector)
                .AsReadOnlyCollection();

            // With no detector service found there is nothing useful to offer, so an empty result
            // throws instead of returning a controller without services.
            if (availableFittingServices.Count == 0)
            {
                throw new InvalidOperationException($"Firmware update on device failed and there is no fitting service implementing {nameof(IFirmwareUpdateFailureDetector)} interface.");
            }

            // The recovery controller gets only the filtered services plus the creation data
            // assembled by the calling overload.
            return new FailureRecoveryHearingAidController(firmwareControl, availableFittingServices, hearingAidControllerData, logger);
        }

        /// <summary>
        /// Deserializes and checks in one step, so the live serialized-VHA path never holds a VHA
        /// whose firmware config version differs from the device's.
        /// </summary>
        private static IVirtualHearingAid DeserializeVirtualHearingAidAndValidateFirmwareConfig(string serializedVirtualHearingAid, IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData, ITargetPreferences targetPreferences, ISerializer<IVirtualHearingAid> serializerOverride, IDigitalParameterAccess digitalParameterAccess,
            FirmwareConfigurationVersion deviceConfigurationVersion)
        {
            // Without an override, a JSON serializer bound to this device's parameter access,
            // patient data and target preferences reads the string.
            IVirtualHearingAid virtualHearingAid = (serializerOverride ?? 
                VirtualHearingAidSerializer.CreateJsonSerializer(virtualHearingAidFactory, digitalParameterAccess,
                    patientData, targetPreferences)).DeserializeFromString(serializedVirtualHearingAid);

            // The comparison uses Equals on the versions. Any difference throws, and the
            // deserialized VHA is discarded without being returned.
            if (!deviceConfigurationVersion.Equals(virtualHearingAid.FirmwareConfigurationVersion))
            {
                throw new InvalidOperationException($"Incompatible configuration versions - serialized VHA:{virtualHearingAid.FirmwareConfigurationVersion}, live device: {deviceConfigurationVersion}");
            }

            return virtualHearingAid;
        }
        
        /// <summary>
        /// Components are initialized one after another, in the order GetComponentsOfType yields
        /// them. The next one starts only after the previous InitializeAsync completes, and an
        /// exception stops the loop, so later components stay uninitialized.
        /// </summary>
        private static async Task InitializeServicesAsync(IHearingAidController hearingAidController)
        {
            foreach (ISupportAsyncInitialization svc in hearingAidController.GetComponentsOfType<ISupportAsyncInitialization>())
            {
                await svc.InitializeAsync().ConfigureAwait(false);
            }
        }
    }
}
