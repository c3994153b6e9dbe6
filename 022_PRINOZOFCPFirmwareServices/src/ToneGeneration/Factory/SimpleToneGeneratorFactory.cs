/*
 * Chooses a simple tone generator that matches the sine-generation parameter layout the firmware
 * exposes. Support requires the sine-generator toggle command plus either the V1 or the V2
 * parameter set. When the V2 set is present, creation returns the V3 generator for platforms in
 * the TWH2s–LunaWsm range and the V2 generator otherwise. Without the V2 set, it returns the V1
 * generator.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Factory
{
    public class SimpleToneGeneratorFactory : ComponentFactory<ModelDependentDeviceContext>
    {
        public override bool IsComponentSupportedFor(ModelDependentDeviceContext context)
        {
            if (context.FirmwareProtocol.IsComponentSupported<ISineGeneratorActiveStatusToggle>())
            {
                // Firmware supports simple tone, but does it support it with the extended parameters assigned to it
                return AreExtrapolatedParametersAvailable(context.AvailableParameters, context.SerializationMode) || AreExtendedParametersAvailable(context.AvailableParameters, context.SerializationMode);
            }

            return false;
        }

        public override Type ComponentType
        {
            get { return typeof(ISimpleToneGenerator); }
        }

        public override object CreateComponent(ModelDependentDeviceContext context)
        {
            // V2 is checked first, so a device that exposes both sets gets a V2 or V3 generator.
            if (AreExtendedParametersAvailable(context.AvailableParameters, context.SerializationMode))
            {
                if (context.FirmwarePlatform.IsBetween(FirmwarePlatform.TWH2s, FirmwarePlatform.LunaWsm))
                {
                    return new SimpleToneGeneratorForV3Parameters(context.Log.BindCategory(ComponentType));
                }
                else
                {
                    return new SimpleToneGeneratorForV2Parameters(context.Log.BindCategory(ComponentType));
                }
                
            }
            else
            {
                // Once support has been granted, this is reached only when the V1 set alone is
                // available.
                return new SimpleToneGeneratorForV1Parameters(context.Log.BindCategory(ComponentType));
            }
        }

        private static bool AreExtrapolatedParametersAvailable(IParameterAvailabilityProvider paramAvailability, ParameterSerializerFactory serializationMode)
        {
            // The instance with a constant zero supplier exists only to derive the parameter
            // associations to look up.
            return paramAvailability.Contains(serializationMode.ParameterSerializerFor<SineGenerationParametersV1>().ParameterAssociations(new SineGenerationParametersV1(() => 0)));
        }

        private static bool AreExtendedParametersAvailable(IParameterAvailabilityProvider paramAvailability, ParameterSerializerFactory serializationMode)
        {
            var factory = serializationMode.ParameterSerializerFor<SineGenerationParametersV2>();
            // As above, the instance only yields the associations for the V2 set.
            var association = factory.ParameterAssociations(new SineGenerationParametersV2(_ => 0));
            return paramAvailability.Contains(association);
        }
    }
}
