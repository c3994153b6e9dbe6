/*
 * Builds the digital receiver identification component for a device whose firmware protocol is
 * Piccolo. It takes the programmer device connection, the packet transport (used as the event
 * notifier) and the status, subscribe, memory read/write and control-flag commands from the
 * protocol, and passes them to a LamarrDigitalReceiverIdentification. Callers should check
 * IsComponentSupportedFor first, since creation throws for a context that is not Piccolo.
 */
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification.Factory
{
    public class DigitalReceiverIdentificationFactory : DeviceComponentFactory
    {
        public override Type ComponentType => typeof(IDigitalReceiverIdentification);

        public override object CreateComponent(IDeviceContext context)
        {
            var logger = context.Log.BindCategory(ComponentType);

            // A context without Piccolo fails here with ArgumentException instead of producing a
            // component.
            if (context.Piccolo == null)
            {
                throw new ArgumentException("The FirmwareProtocol must be a PiccoloProtocol.");
            }
            var protocol = context.Piccolo.Protocol;

            var programmerDeviceConnection = protocol.GetComponent<Programmers.IDeviceConnection>();

            var eventNotifier = protocol.PacketTransport;
            var receiverStatusCommand = protocol.Services.Programming.Device.Receiver.GetStatusV1;
            var eventSubscribeCommand = protocol.Services.Programming.Device.EventNotification.SubscribeV1;
            var sysReadMemory = protocol.Services.Programming.Device.System.ReadMemoryV1;
            var sysWriteMemory = protocol.Services.Programming.Device.System.WriteMemoryV1;
            var receiverSetControlFlagsV1a = protocol.Services.Programming.Device.Receiver.SetControlFlagsV1a;

            // No memory decoder is passed, so the component builds its default decoder from the
            // memory read and write commands given here.
            return new PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification.Implementation.LamarrDigitalReceiverIdentification(
                receiverStatusCommand,
                eventSubscribeCommand,
                eventNotifier,
                sysReadMemory,
                sysWriteMemory,
                receiverSetControlFlagsV1a,
                logger: logger,
                deviceConnection: programmerDeviceConnection);
        }

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            context.ThrowIfNull(nameof(context));

            // Only an exact true accepts the context; anything else is declined after an info log.
            if (context.IsPiccolo == true)
            {
                return true;
            }
            else
            {
                context.Log.BindCategory(ComponentType).Info($"Digital receiver identification requires a Piccolo protocol.");
                return false;
            }
        }
    }
}
