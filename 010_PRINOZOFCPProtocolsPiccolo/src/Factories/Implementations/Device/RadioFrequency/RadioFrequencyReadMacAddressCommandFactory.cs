namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Factory to create RF ReadMacAddress command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.ReadMacAddressV1 instead.")]
    public class RadioFrequencyReadMacAddressCommandFactory : DeviceSubCommandFactory, IRadioFrequencyReadMacAddressCommandFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadioFrequencyReadMacAddressCommandFactory"/> class.
        /// </summary>
        public RadioFrequencyReadMacAddressCommandFactory()
            : base(null)
        {
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode { get; } = 0x07;

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex { get; } = 7;

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.RadioFrequency;

        /// <summary>
        /// Create a command to read an Mac Address.
        /// </summary>
        /// <param name="isRecoveryAddress">Indicates if the mac address is a recovery address.</param>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<DeviceAddress> CreateCommand(bool isRecoveryAddress)
        {
            // A single flag byte is sent, with 1 requesting the recovery address and 0 the normal
            // one.
            var bytes = new[] { isRecoveryAddress ? (byte)1 : (byte)0 };

            return new ExtendedPacketizationPiccoloCommand<DeviceAddress>(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(bytes),
                false,
                this.DecodeResponse);
        }

        private DeviceAddress DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var response = responseFromAid as IReadOnlyCollection<byte>;

            // Fewer than 6 bytes is rejected with the raw bytes in hex. Extra bytes are left for
            // the caller.
            if (response.Count < 6)
            {
                throw new InvalidOperationException($"The aid returned insufficient data in response to a GetFirmwareVersion command: {responseFromAid.ToHexString(" ")}");
            }

            // Exactly 6 bytes are consumed for the address, in the order received.
            remainingBytes = ArraySegmentExtensions.Skip(responseFromAid, 6);
            return new DeviceAddress(response.Take(6));
        }
    }
}
