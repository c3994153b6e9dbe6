/*
 * Decides whether a device can get an acoustic tone generator and builds one. Piccolo firmware
 * that supports both the StartToneV1A and StopToneV1 services is accepted at once and gets the
 * Piccolo generator, wired to those services and to the audio status-changed subscription. Other
 * firmware must offer the start-tone, stop-tone and play-indicator commands, plus one of the two
 * stop commands for sequences or indicators. It must also have every parameter the serializer
 * requires for the version 2 demo indicator tone parameters, and then gets the SSI generator.
 * CreateComponent repeats only the Piccolo test, so it relies on IsComponentSupportedFor having
 * returned true first.
 */
using System;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Tone;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation.Indicators.Voice;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using JetBrains.Annotations;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Factory
{
    [UsedImplicitly]
    public class AcousticToneGeneratorFactory : ComponentFactory<ModelDependentDeviceContext>
    {
        public override bool IsComponentSupportedFor(ModelDependentDeviceContext context)
        {
            // Piccolo: Use the tone v1A commands.
            if (context.FirmwareProtocol is IPiccoloProtocol protocol
                && protocol.Services.Programming.Device.Audio.StartToneV1A.IsSupported
                && protocol.Services.Programming.Device.Audio.StopToneV1.IsSupported)
            {
                return true;
            }

            // Collects a readable list of missing commands and parameters for the log; the list
            // only informs and does not decide support.
            var sb = new StringBuilder();

            DeviceComponentFactory.AppendInfoIfMissing(sb, commandType => context.FirmwareProtocol.IsComponentSupported(commandType), "command", GetType().Name,
                typeof(IStartToneCommand), typeof(IStopToneCommand), typeof(IStopToneSequenceCommand), typeof(IStopIndicatorCommand), typeof(IPlayIndicatorCommand));
            // These listed parameter names feed the message alone; the parameter check further
            // down uses the serializer's required associations instead.
            DeviceComponentFactory.AppendInfoIfMissing(sb, context.AvailableParameters.Contains, "parameter", GetType().Name,
                new ParameterIdentifier("RAM_DemoIndicator:IndicatorTone"), new ParameterIdentifier("RAM_DemoIndicator:IndicatorEnable"),
                new ParameterIdentifier("RAM_DemoIndicator:PlayAsTone"), new ParameterIdentifier("RAM_DemoIndicator:PreCueEnable"),
                new ParameterIdentifier("RAM_DemoIndicator:PostCueEnable"), new ParameterIdentifier("RAM_DemoIndicator:RepeatCount"),
                new ParameterIdentifier("RAM_DemoIndicator:RepeatDelay"), new ParameterIdentifier("RAM_DemoIndicator:CueLevelTone"));
            
            // The message is logged whenever anything is missing, even when support is still
            // granted, for example when the stop-sequence command is absent but the stop-indicator
            // command exists.
            if (sb.Length > 0)
            {
                context.Log.Info(nameof(AcousticToneGeneratorFactory), sb.ToString());
            }

            // v1: Just use the start tone and stop tone commands
            if (context.FirmwareProtocol.IsComponentSupported<IStartToneCommand>() && context.FirmwareProtocol.IsComponentSupported<IStopToneCommand>()
                && (context.FirmwareProtocol.IsComponentSupported<IStopToneSequenceCommand>() || context.FirmwareProtocol.IsComponentSupported<IStopIndicatorCommand>())
                && context.FirmwareProtocol.IsComponentSupported<IPlayIndicatorCommand>())
            {
                // v2: If the available parameters match those for the demo indicator, then use the play indicator command
                var demoIndicatorParameters = new DemoIndicatorToneParametersV2();
                var serializer = context.SerializationMode.ParameterSerializerFor<DemoIndicatorToneParametersV2>();
                // Every required association must be present; a single missing parameter makes the
                // factory report no support.
                if (serializer.RequiredParameterAssociations(demoIndicatorParameters).All(x => context.AvailableParameters.Contains(x)))
                {
                    return true;
                }
            }

            return false;
        }

        public override Type ComponentType => typeof(IAcousticToneGenerator);

        public override object CreateComponent(ModelDependentDeviceContext context)
        {
            // Piccolo: use the tone v1A commands
            if (context.FirmwareProtocol is IPiccoloProtocol protocol
                && protocol.Services.Programming.Device.Audio.StartToneV1A.IsSupported
                && protocol.Services.Programming.Device.Audio.StopToneV1.IsSupported)
            {
                return new AcousticToneGeneratorPiccolo(protocol.Services.Programming.Device.Audio.StartToneV1A, protocol.Services.Programming.Device.Audio.StopToneV1,
                    protocol.SubscriptionManager.Audio.StatusChanged, context.Log.BindCategory(ComponentType));
            }
            else
            {
                // Reached for every non-Piccolo device and for Piccolo devices lacking either tone
                // service; the SSI generator receives only a bound logger here.
                return new AcousticToneGeneratorSsi(context.Log.BindCategory(ComponentType));
            }
        }
    }
}
