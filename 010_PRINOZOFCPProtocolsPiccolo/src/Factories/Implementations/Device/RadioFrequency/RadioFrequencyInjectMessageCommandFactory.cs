namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    using global::System;
    using global::System.Collections.Generic;
    using Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Factory to create RF Inject Message command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.InjectMessageV1 instead.")]
    public class RadioFrequencyInjectMessageCommandFactory : DeviceSubCommandFactory, IRadioFrequencyInjectMessageCommandFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadioFrequencyInjectMessageCommandFactory"/> class.
        /// </summary>
        public RadioFrequencyInjectMessageCommandFactory()
            : base(null)
        {
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode { get; } = 0x05;

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex { get; } = 5;

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.RadioFrequency;

        /// <summary>
        /// Create a command to inject a message over radio.
        /// </summary>
        /// <param name="isFromRadio">A direction for the intended message.</param>
        /// <param name="messageCode">The message code of the message.</param>
        /// <param name="messagePayload">The message payload.</param>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<INullResponse> CreateCommand(bool isFromRadio, int messageCode, IReadOnlyList<byte> messagePayload)
        {
            // The message code is limited to 0 through 255 so it fits in one byte.
            messageCode.ThrowIfOutOfBounds(nameof(messageCode), 0, byte.MaxValue);

            // The payload may hold 0 to 13 bytes, so the packet is at most 17 bytes.
            messagePayload.Count.ThrowIfOutOfBounds("messagePayload length", 0, 0x0D);

            var bytes = new byte[4 + messagePayload.Count];
            // A value of 0x00 means the message comes from the radio, and 0x01 means it goes to
            // it.
            bytes[0] = isFromRadio ? (byte)0x00 : (byte)0x01;
            bytes[1] = (byte)messageCode;
            // The length counts the code byte, the two length bytes and the payload. For example,
            // a 5-byte payload gives 8, sent as 00 08.
            var length = (short)(3 + messagePayload.Count);
            bytes[2] = length.HighByte();
            bytes[3] = length.LowByte();

            // apend the message payload
            Array.Copy(messagePayload.AsArray(), 0, bytes, 4, messagePayload.Count);
            // The payload starts at offset 4, right after the direction, code and length bytes.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(bytes),
                isRequestRequiringAcceptance: true);
        }
    }
}
