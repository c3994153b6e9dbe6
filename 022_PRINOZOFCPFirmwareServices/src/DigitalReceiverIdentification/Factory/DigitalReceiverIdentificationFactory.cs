using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification.Factory
{
    /// <summary>
    /// Factory for the implementation of the digital receiver identification service.
    /// </summary>
    public class DigitalReceiverIdentificationFactory : DeviceComponentFactory
    {
        /// <summary>
        /// Creates an instance of the digital receiver identification service
        /// using the specified context.
        /// </summary>
        /// <param name="context">Context to create an identification service.</param>
        /// <returns>The new digital receiver identification service component.</returns>
        public override object CreateComponent(IDeviceContext context)
        {
            // The logger is bound before the Piccolo check, so the check fails only after logging
            // is set up.
            var logger = context.Log.BindCategory(ComponentType);
            // This mirrors IsComponentSupportedFor; calling CreateComponent without Piccolo throws
            // instead of returning null.
            if (context.Piccolo == null)
            {
                throw new System.ArgumentException("The FirmwareProtocol must be a PiccoloProtocol.");
            }

            var protocol = context.Piccolo.Protocol;

            // deviceConnection may come back null, and the identification constructor rejects it
            // with ArgumentNullException.
            var deviceConnection = protocol.GetComponent<IDeviceConnection>();
            IPiccoloEventNotificationServiceNotifier eventNotifier = protocol.PacketTransport;
            IRicGetStatusV1Command readReceiverStatusCommand = protocol.Services.Programming.Device.Receiver.GetStatusV1;
            IEnsSubscribeV1Command subscribeToEventsCommand =
                    protocol.Services.Programming.Device.EventNotification.SubscribeV1;
            ISysReadMemoryV1Command systemReadMemoryCommand =
                    protocol.Services.Programming.Device.System.ReadMemoryV1;
            var systemWriteMemoryCommand = protocol.Services.Programming.Device.System.WriteMemoryV1;
            var receiverSetControlFlagsCommand =
                    protocol.Services.Programming.Device.Receiver.SetControlFlagsV1a;

            // No decoder or encoder is passed, so the identification builds its own from the same
            // read and write commands and the shared codec factory.
            return new Implementation.LamarrDigitalReceiverIdentification(readReceiverStatusCommand,
                    subscribeToEventsCommand,
                    eventNotifier,
                    systemReadMemoryCommand,
                    systemWriteMemoryCommand,
                    receiverSetControlFlagsCommand,
                    logger: logger,
                    deviceConnection: deviceConnection,
                    tlvCodecFactory: ReceiverDataTypeLengthValueCodecFactory.Common);
        }

        /// <summary>
        /// Gets a value indicating if DigitalReceiverIdentification is supported.
        /// </summary>
        /// <param name="context">Current device context.</param>
        /// <returns>True if the context supports the service.</returns>
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            context.ThrowIfNull(nameof(context));
            if (!context.IsPiccolo)
            {
                context.Log.BindCategory(ComponentType).Info(
                        "Digital receiver identification requires a Piccolo protocol.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the component type the factory will create and return.
        /// </summary>
        public override System.Type ComponentType => typeof(IDigitalReceiverIdentification);
    }
}
