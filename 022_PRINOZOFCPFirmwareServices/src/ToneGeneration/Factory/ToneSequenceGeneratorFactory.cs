/*
 * Creates a tone sequence generator when the firmware supports both the start and the stop
 * tone-sequence commands. The encoding depends on the platform: V1 for Titanium, V3 for the
 * TWH2s–LunaWsm range, and V2 for everything else. The limit provider is V1 in every case.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Tones;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.ToneSequences;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Factory
{
    public class ToneSequenceGeneratorFactory : ComponentFactory<ModelDependentDeviceContext>
    {
        public override bool IsComponentSupportedFor(ModelDependentDeviceContext context)
        {
            // Both commands are required; either one alone is not enough.
            bool requiredComponentsPresent = context.FirmwareProtocol.IsComponentSupported<IStartToneSequenceCommand>() &&
                           context.FirmwareProtocol.IsComponentSupported<IStopToneSequenceCommand>();

            return requiredComponentsPresent;
        }

        public override Type ComponentType
        {
            get { return typeof(IToneSequenceGenerator); }
        }

        public override object CreateComponent(ModelDependentDeviceContext context)
        {
            // The Titanium test comes first, so it takes precedence over the range test below.
            if (context.FirmwarePlatform == FirmwarePlatform.Titanium)
            {
                return new CommonToneSequenceGenerator(new ToneSequenceEncodingV1(), new ToneSequenceLimitProviderV1(), context.Log.BindCategory(ComponentType));
            }
            if (context.FirmwarePlatform.IsBetween(FirmwarePlatform.TWH2s, FirmwarePlatform.LunaWsm))
            {
                return new CommonToneSequenceGenerator(new ToneSequenceEncodingV3(), new ToneSequenceLimitProviderV1(), context.Log.BindCategory(ComponentType));
            }
            // Every platform not matched above gets the V2 encoding.
            return new CommonToneSequenceGenerator(new ToneSequenceEncodingV2(), new ToneSequenceLimitProviderV1(), context.Log.BindCategory(ComponentType));
        }
    }
}
