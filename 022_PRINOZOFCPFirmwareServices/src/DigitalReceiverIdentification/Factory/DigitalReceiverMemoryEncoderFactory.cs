using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.Protocols.Piccolo;
using System;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification.Factory
{
    /// <summary>
    /// Represents a factory that creates a digital receiver memory encoder.
    /// </summary>
    public class DigitalReceiverMemoryEncoderFactory : DeviceComponentFactory
    {
        /// <summary>
        /// Gets the component type that this factory creates.
        /// </summary>
        public override Type ComponentType => typeof(IDigitalReceiverMemoryEncoder);

        /// <summary>
        /// Creates a digital receiver memory encoder for the provided context.
        /// </summary>
        /// <param name="context">Context for which to create the digital receiver memory encoder.</param>
        /// <returns>The new digital receiver memory encoder.</returns>
        public override object CreateComponent(IDeviceContext context)
        {
            var rootLogger = context.Log.BindCategory(ComponentType);
            // Unlike the identification factory, there is no Piccolo check here; callers rely on
            // IsComponentSupportedFor returning true first.
            var piccolo = context.Piccolo.Protocol;
            var sysReadMemoryCommand = piccolo.Services.Programming.Device.System.ReadMemoryV1;
            // The read command is passed along with the write command, which the encoder uses for
            // its reads.
            return new DigitalReceiverMemoryEncoder(piccolo.Services.Programming.Device.System.WriteMemoryV1,
                    sysReadMemoryCommand,
                    rootLogger,
                    ReceiverDataTypeLengthValueCodecFactory.Common);
        }

        /// <summary>
        /// Gets a value indicating if the factory can create a digital receiver memory encoder.
        /// </summary>
        /// <param name="context">Current device context to test.</param>
        /// <returns>True if the context can supply this component.</returns>
        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            context.ThrowIfNull(nameof(context));
            // Only the protocol kind is checked here, not whether the device supports receiver
            // memory commands.
            if (!context.IsPiccolo)
            {
                context.Log.BindCategory(ComponentType)
                        .Info("Digital receiver memory encoder requires a Piccolo protocol.");
                return false;
            }

            return true;
        }
    }
}
