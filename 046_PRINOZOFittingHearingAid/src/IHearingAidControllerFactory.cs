using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.HearingAid.Factory.Sessions;

namespace PRINOZO.Fitting.HearingAid
{
    /// <summary>
    /// Creates <see cref="IHearingAidController"/> instances for a live aid, from a serialized session or for a simulation.
    /// </summary>
    public interface IHearingAidControllerFactory
    {
        IHearingAidController CreateForLiveAid(IFirmwareControl firmwareControl,
            IVirtualHearingAid virtualHearingAid,
            ReadOnlyModeledInstrumentValues pendingParameterValues,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null,
            bool shouldAutoCommitInitialChanges = true);

        IHearingAidController CreateForLiveAid(IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            IInitialParameterValueProvider initialParameterValueProvider = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null,
            bool ignoreParameterValueCorrections = false,
            bool shouldAutoCommitInitialChanges = true);

        IHearingAidController CreateForLiveAid(string serializedVirtualHearingAid,
            IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null);

        IHearingAidController CreateForLiveAid(string serializedLegacyInstrument,
            IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            ILegacyInstrumentConverter instrumentConverter,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscoveryMechanism = null,
            Logger logger = null,
            FittingServiceDiscoveryMechanism failureRecoveryFittingServiceDiscoveryMechanism = null);

        IHearingAidController CreateFromSerialization(string serializedLegacyInstrument,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            ILegacyInstrumentConverter instrumentConverter,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            Logger logger = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IInitialParameterValueProvider fallbackParameterValueProvider = null);

        IHearingAidController CreateFromSerialization(string serializedVirtualHearingAid,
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
            int manufacturingVariationPackageId = 0);

        IHearingAidController CreateFromSerialization(byte[] serializedVirtualHearingAid,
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
            int manufacturingVariationPackageId = 0);

        IHearingAidController CreateForSimulation(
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
            IQuantizableParametersProvider quantizableParametersProvider = null);

        IHearingAidController CreateForSimulation(
            IHearingAidConfigurationKey hearingAidConfigurationKey,
            ICommonDataPath commonDataPath,
            IVirtualHearingAidFactory virtualHearingAidFactory,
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
            int manufacturingVariationPackageId = 0);

    }
}
