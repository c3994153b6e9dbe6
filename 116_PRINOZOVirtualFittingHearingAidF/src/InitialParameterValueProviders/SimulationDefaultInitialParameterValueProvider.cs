/*
 * Builds the default simulation provider as a composite of a fixed, ordered list of providers. The
 * list holds factory-setting values from the parameter set provider, adaptive music TK simulation
 * using the common kneepoint generator, and environmental detection simulation. It ends with the
 * simulation values missing from factory settings, which use the given identity. When isPiccolo is
 * false, an MDA default provider is inserted before the last entry, making five. When isPiccolo is
 * true, that provider is left out, so mdaValueProvider and customTranslatorFactory go unused.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    public class SimulationDefaultInitialParameterValueProvider : CompositeInitialParameterValueProvider
    {
        /// <summary>
        /// The first provider is built without the firmware-update flag, so it reads factory
        /// settings rather than firmware-update defaults.
        /// </summary>
        public SimulationDefaultInitialParameterValueProvider(IParameterSetProvider parameterSetProvider, ICompatibleDefaultMdaValueProvider mdaValueProvider, ComponentFactory<InstrumentValueTranslatorCreationContext> customTranslatorFactory, ISimulationIdentityProvider simulationIdentity, bool isPiccolo)
            : base(isPiccolo ? new IInitialParameterValueProvider[4]
            {
                new ParameterSetManagerInitialParameterValueProvider(parameterSetProvider),
                new AdaptiveMusicTKSimulatingInitialParameterValueProvider(ThresholdKneepointGenerator.Common),
                new EnvironmentalDetectionSimulatingInitialParameterValueProvider(),
                new SimulationValuesNotInFactorySettingProvider(simulationIdentity)
            } : new IInitialParameterValueProvider[5]
            {
                new ParameterSetManagerInitialParameterValueProvider(parameterSetProvider),
                new AdaptiveMusicTKSimulatingInitialParameterValueProvider(ThresholdKneepointGenerator.Common),
                new EnvironmentalDetectionSimulatingInitialParameterValueProvider(),
                new MdaDefaultInitialParameterValueProvider(mdaValueProvider, customTranslatorFactory),
                new SimulationValuesNotInFactorySettingProvider(simulationIdentity)
            })
        {
        }
    }
}
