/*
 * Decides whether a device can host the Piccolo real-time data stream reader, and builds it. The
 * support check gathers every unmet requirement as text, logs the text at info level and refuses.
 * Creation wires into one reader the Piccolo start, stop and request services, the audio
 * status-change subscription, the stream, the element definitions and the real-time data context
 * taken from firmware metadata. Creation does not repeat the support checks, so it expects them to
 * have passed.
 */
using System;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.RealTimeData.Implementation;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.FirmwareServices.RealTimeData.Factory
{
    public class RealTimeDataStreamReaderFactory : DeviceComponentFactory
    {
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            context.ThrowIfNull(nameof(context));

            var stringBuilder = new StringBuilder();

            if (context.IsPiccolo)
            {
                // Any text the base helper adds for missing command types counts as a reason to
                // refuse, because the result depends only on the builder's length.
                AppendInfoIfMissingCommands(stringBuilder, context.FirmwareProtocol, GetRequiredCommandTypes());

                if (context.ElementDefinitionStorage == null)
                    stringBuilder.AppendLine($"{ComponentType} requires {nameof(context.ElementDefinitionStorage)} be available.");

                if (context.Piccolo.MetadataProvider == null)
                    stringBuilder.AppendLine($"{ComponentType} requires {nameof(context.Piccolo.MetadataProvider)} be available.");

                if (context.Log == null)
                    stringBuilder.AppendLine($"{ComponentType} requires {nameof(context.Log)} be available.");
            }
            else
            {
                stringBuilder.AppendLine($"{ComponentType} requires a Piccolo protocol.");
            }

            // All reasons are logged together in one message, and the common logger stands in when
            // the context has no log, so a missing log is still reported.
            if (stringBuilder.Length > 0)
            {
                (context.Log?.BindCategory(ComponentType) ?? ((Logger)Logger.Common()).BindCategory(ComponentType)).Info(stringBuilder.ToString());
                return false;
            }

            return true;
        }

        public override Type ComponentType => typeof(IRealTimeDataStreamReader);

        public override object CreateComponent(IDeviceContext context)
        {
            context.ThrowIfNull(nameof(context));

            if (!context.IsPiccolo)
                throw new InvalidOperationException($"Cannot create an {nameof(IRealTimeDataStreamReader)} with a non-Piccolo device context.");

            // Single throws if the metadata has no context with this ID or has more than one, so
            // firmware without exactly one matching context fails here rather than later.
            var piccoloRtdContext =
                context.Piccolo.MetadataProvider.GetFirmwareMetadata(context.Piccolo.LogicalParameterInterfaceVersion).Contexts
                .Single(i => i.Id == PiccoloRealTimeDataContextId);

            return new LamarrRealTimeDataStreamReader(
                context.Piccolo.Protocol.Services.Programming.Device.Audio.StartRealTimeDataV1,
                context.Piccolo.Protocol.Services.Programming.Device.Audio.StopRealTimeDataV1,
                context.Piccolo.Protocol.Services.RealTime.RequestDataV1,
                context.Piccolo.Protocol.SubscriptionManager.Audio.StatusChanged,
                context.FirmwareProtocol.GetComponent<IPiccoloStream>(),
                context.ElementDefinitionStorage,
                piccoloRtdContext,
                context.Log.BindCategory(ComponentType),
                context.FirmwareProtocol.GetComponent<IDeviceConnection>());
        }

        /// <summary>
        /// These are the component types the support test checks; the stream and the device
        /// connection among them are also fetched in CreateComponent.
        /// </summary>
        private static Type[] GetRequiredCommandTypes()
        {
            return new[]
            {
                typeof(IPiccoloStream),
                typeof(IPiccoloEventNotificationServiceNotifier),
                typeof(IDeviceConnection),
            };
        }

        // Assume that the only RTD mechanism that will ever be created by this factory is for Piccolo,
        // which uses a context ID of 61.
        private const ushort PiccoloRealTimeDataContextId = 61;
    }
}
