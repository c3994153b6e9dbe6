/*
 * Bundles every dependency needed to build a hearing aid controller into one immutable object. The
 * constructor takes logging, patient data, data access, target preferences, firmware control, a
 * virtual hearing aid factory, two component discovery mechanisms, a fitting service discovery
 * mechanism and an initial parameter value provider. Each is exposed through a get-only property,
 * so a consumer can receive them all as a single argument.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.Fitting.HearingAid
{
    public class HearingAidControllerCreationData
    {
        public HearingAidControllerCreationData(
            Logger logger,
            IPatientData patientData,
            RepositoryContainer dataAccess,
            ITargetPreferences targetPreferences,
            IFirmwareControl firmwareControl,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            FittingServiceDiscoveryMechanism fittingServiceDiscovery,
            IInitialParameterValueProvider initialParameterValueProvider,
            ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> modelDiscoveryMechanism,
            ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> modelDependentComponentDiscovery)
        {
            // A null logger is replaced by Logger.Common(), so Logger is never null. No other
            // argument is checked, so any of the remaining properties may hold null if null is
            // passed in.
            Logger = logger ?? Logger.Common();
            DataAccess = dataAccess;
            PatientData = patientData;
            FirmwareControl = firmwareControl;
            TargetPreferences = targetPreferences;
            FittingServiceDiscovery = fittingServiceDiscovery;
            ModelDiscoveryMechanism = modelDiscoveryMechanism;
            VirtualHearingAidFactory = virtualHearingAidFactory;
            // This is the only argument stored under a different name:
            // initialParameterValueProvider ends up in the ParameterValueProvider property.
            ParameterValueProvider = initialParameterValueProvider;
            ModelDependentComponentDiscovery = modelDependentComponentDiscovery;
        }

        public Logger Logger { get; }

        public IPatientData PatientData { get; }

        public RepositoryContainer DataAccess { get; }

        public IFirmwareControl FirmwareControl { get; }

        public ITargetPreferences TargetPreferences { get; }

        public IVirtualHearingAidFactory VirtualHearingAidFactory { get; }

        public IInitialParameterValueProvider ParameterValueProvider { get; }

        public FittingServiceDiscoveryMechanism FittingServiceDiscovery { get; }

        /// <summary>
        /// The component factories found here take an EAModelCreationContext.
        /// </summary>
        public ComponentDiscoveryMechanism<ComponentFactory<EAModelCreationContext>, EAModelCreationContext> ModelDiscoveryMechanism { get; }

        /// <summary>
        /// Works like ModelDiscoveryMechanism, but its factories take a ModelDependentDeviceContext
        /// instead.
        /// </summary>
        public ComponentDiscoveryMechanism<ComponentFactory<ModelDependentDeviceContext>, ModelDependentDeviceContext> ModelDependentComponentDiscovery { get; }
    }
}
