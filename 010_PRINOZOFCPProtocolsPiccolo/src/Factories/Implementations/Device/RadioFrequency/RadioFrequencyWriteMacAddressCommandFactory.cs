/*
 * Builds the Programming-service command that writes a six-byte MAC address to the radio, with a
 * flag marking it as the recovery address. No reply data is expected.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    /// <inheritdoc cref="IRadioFrequencyWriteMacAddressCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.WriteMacAddressV1 instead.")]
    public class RadioFrequencyWriteMacAddressCommandFactory : DeviceSubCommandFactory, IRadioFrequencyWriteMacAddressCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(DeviceAddress macAddress, bool isRecoveryAddress)
        {
            // Materializes the address bytes into an array so their count can be checked and the
            // bytes copied.
            byte[] macAddressBytes = macAddress.GetAddressBytes().ToArray();
            // Any length other than six is refused before the command is built, so a shorter or
            // longer address never reaches the device.
            if (macAddressBytes.Length != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(macAddress), "MAC address must be 6 bytes long.");
            }

            // Byte 0 is 1 for the recovery address and 0 otherwise. Bytes 1–6 are the address in
            // the order GetAddressBytes returns it. For example, a recovery address becomes 01
            // followed by its six address bytes.
            var data = new byte[7];
            data[0] = (byte) (isRecoveryAddress ? 0x01 : 0x00);
            Array.Copy(macAddressBytes, 0, data, 1, macAddressBytes.Length);
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(data), true);
        }

        /// <inheritdoc />
        public override byte CommandCode => 0x06;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 6;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;
    }
}
