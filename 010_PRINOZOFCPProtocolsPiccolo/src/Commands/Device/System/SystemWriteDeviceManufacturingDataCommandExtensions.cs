/*
 * Encodes single manufacturing-data values into byte forms and writes each with one
 * WriteDeviceManufacturingDataAsync call, tagged by its DeviceManufacturingDataElement. Strings
 * become fixed 20-byte UTF-8 fields, while booleans and amp-gain enums become one byte. The NFMI
 * id becomes a 4-byte big-endian word, and addresses and keys pass through after a length check.
 * The three decimation filter gains share ConvertDecimationValuesToBytes, which turns a negative
 * dB value into a two-byte fixed-point code. Every method stands alone and keeps no state between
 * calls; the one constant is the only shared value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    using System;

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
    public static class SystemWriteDeviceManufacturingDataCommandExtensions
    {
        /// <summary>
        /// Serves both as the pad target and as the exact length required, so every string field
        /// written here is exactly 20 bytes long.
        /// </summary>
        private const int MaxStringLengthInBytes = 20;

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteSerialNumberAsync(this ISystemWriteDeviceManufacturingDataCommand command, string serialNumber)
        {
            // A null serial number fails here, before any encoding or device call.
            serialNumber.ThrowIfNull(nameof(serialNumber));

            // Length is counted in UTF-8 bytes, not characters, so non-ASCII characters use up the
            // 20-byte budget faster.
            var serialNumberAsBytes = Encoding.UTF8.GetBytes(serialNumber);

            if (serialNumberAsBytes.Length < MaxStringLengthInBytes)
            {
                // Array.Resize fills the new tail with zero bytes. For example, "AB123" becomes
                // its 5 bytes followed by 15 zeros.
                Array.Resize(ref serialNumberAsBytes, MaxStringLengthInBytes);
            }

            // Padding only ever grows the array, so this check with equal lower and upper bounds
            // rejects only inputs whose UTF-8 form exceeds 20 bytes. Over-long values are
            // rejected, never truncated.
            serialNumberAsBytes.Length.ThrowIfOutOfBounds(nameof(serialNumberAsBytes), lowerBound: MaxStringLengthInBytes, upperBound: MaxStringLengthInBytes);
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.SerialNumber, serialNumberAsBytes).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteCircuitIdAsync(
            this ISystemWriteDeviceManufacturingDataCommand command, string circuitId)
        {
            // A null circuit id fails before anything is sent.
            circuitId.ThrowIfNull(nameof(circuitId));

            // Uses the same rule as the serial number: UTF-8 bytes are zero-padded to 20, and
            // longer ids fail the exact-length check that follows.
            var circuitIdAsBytes = Encoding.UTF8.GetBytes(circuitId);

            if (circuitIdAsBytes.Length < MaxStringLengthInBytes)
            {
                Array.Resize(ref circuitIdAsBytes, MaxStringLengthInBytes);
            }

            circuitIdAsBytes.Length.ThrowIfOutOfBounds(nameof(circuitIdAsBytes), lowerBound: MaxStringLengthInBytes, upperBound: MaxStringLengthInBytes);

            // The payload is always exactly 20 bytes by this point.
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.CircuitId, circuitIdAsBytes).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static Task WriteCalibrateMicrophoneSensitivityCompletedAsync(this ISystemWriteDeviceManufacturingDataCommand command, bool isCalibrationComplete)
        {
            // Convert.ToByte maps true to 1 and false to 0, giving a one-byte payload.
            var isCalibrationCompleteAsBytes = new[] { Convert.ToByte(isCalibrationComplete) };

            return command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.CalibrateMicrophoneSensitivityCompleted, isCalibrationCompleteAsBytes);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteNfmiDeviceIdAsync(this ISystemWriteDeviceManufacturingDataCommand command, int nfmiDeviceId)
        {
            // The id is bounded to 0 through 1048575 before it is packed into a 4-byte big-endian
            // word, so negative ids never reach the conversion.
            nfmiDeviceId.ThrowIfOutOfBounds(nameof(nfmiDeviceId), 0, 1048575);

            var nfmiDeviceIdAsBytes = nfmiDeviceId.ToBigEndianBytes(wordSize: 4);

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.NfmiDeviceId, nfmiDeviceIdAsBytes).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteBleMacAddressAsync(this ISystemWriteDeviceManufacturingDataCommand command, DeviceAddress address)
        {
            // Only six-byte addresses are accepted. Any other length throws
            // InvalidOperationException, not an argument exception, and nothing is sent.
            if (address.AddressByteCount != 6)
            {
                throw new InvalidOperationException("The address provided must be 6 bytes in length.");
            }

            // The bytes go out in the order GetAddressBytes returns them; nothing is reordered
            // here.
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.BleMacAddress, address.GetAddressBytes()).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteFrontMicDecimationFilterGainAsync(this ISystemWriteDeviceManufacturingDataCommand command,
            double frontMicDecimationFilterGain)
        {
            // From the spec: Valid values are -0.0625dB to -66.25dB with 0.0625dB increments (Ex. -0.0000dB, -0.0625dB...-66.000dB)
            frontMicDecimationFilterGain.ThrowIfOutOfBounds(nameof(frontMicDecimationFilterGain), -66.25, -0.0625);

            // Only gains that passed the bound check reach the shared encoder, which returns two
            // bytes, high byte first.
            var frontMicDecimationFilterGainAsBytes
                = ConvertDecimationValuesToBytes(frontMicDecimationFilterGain);

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.FrontMicDecimationFilterGain,
                frontMicDecimationFilterGainAsBytes).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteRearMicDecimationFilterGainAsync(this ISystemWriteDeviceManufacturingDataCommand command, double rearMicDecimationFilterGain)
        {
            // From the spec: Valid values are -0.0625dB to -66.25dB with 0.0625dB increments (Ex. -0.0000dB, -0.0625dB...-66.000dB)
            rearMicDecimationFilterGain.ThrowIfOutOfBounds(nameof(rearMicDecimationFilterGain), -66.25, -0.0625);

            // Follows the same path as the front microphone gain: bound check, shared two-byte
            // encoding, then one write. Only the element tag differs.
            var rearMicDecimationFilterGainAsBytes
                = ConvertDecimationValuesToBytes(rearMicDecimationFilterGain);

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.RearMicDecimationFilterGain,
                rearMicDecimationFilterGainAsBytes).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteTelecoilDecimationFilterGainAsync(
            this ISystemWriteDeviceManufacturingDataCommand command,
            double telecoilDecimationFilterGain)
        {
            // From the spec: Valid values are -0.0625dB to -66.25dB with 0.0625dB increments (Ex. -0.0000dB, -0.0625dB...-66.000dB)
            telecoilDecimationFilterGain.ThrowIfOutOfBounds(nameof(telecoilDecimationFilterGain), -66.25, -0.0625);

            // Uses the same encoding as the other two decimation gains, tagged as the telecoil
            // element.
            var telecoilDecimationFilterGainAsBytes
                = ConvertDecimationValuesToBytes(telecoilDecimationFilterGain);

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.TelecoilDecimationFilterGain,
                telecoilDecimationFilterGainAsBytes).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteFrontMicAmpGainAsync(this ISystemWriteDeviceManufacturingDataCommand command, InputSourceAmpGain frontMicAmpGain)
        {
            // The enum's underlying value is cast to one byte, so only its low eight bits are
            // sent.
            var frontMicAmpGainAsBytes = new byte[] { (byte)frontMicAmpGain };

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.FrontMicAmpGain,
                frontMicAmpGainAsBytes).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteRearMicAmpGainAsync(this ISystemWriteDeviceManufacturingDataCommand command, InputSourceAmpGain rearMicAmpGain)
        {
            // Uses the same one-byte enum encoding as the front microphone amp gain.
            var rearMicAmpGainAsBytes = new byte[] { (byte)rearMicAmpGain };

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.RearMicAmpGain,
                rearMicAmpGainAsBytes).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteTelecoilAmpGainAsync(this ISystemWriteDeviceManufacturingDataCommand command,
            InputSourceAmpGain telecoilAmpGain)
        {
            // Uses the same one-byte enum encoding, tagged for the telecoil.
            var telecoilAmpGainAsBytes = new byte[] { (byte)telecoilAmpGain };

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.TelecoilAmpGain,
                telecoilAmpGainAsBytes).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WriteIdentityResolvingKeyAsync(this ISystemWriteDeviceManufacturingDataCommand command, IReadOnlyCollection<byte> identityResolvingKey)
        {
            // Exactly 16 bytes are required. A null collection throws NullReferenceException on
            // Count, before the device is contacted.
            if (identityResolvingKey.Count != 16)
            {
                throw new InvalidOperationException("The identity resolving key must be 16 bytes in length.");
            }

            // The collection is passed straight to the write call, with no reordering or padding.
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.IdentityResolvingKey, identityResolvingKey).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        public static async Task WritePiccoloPrivateUniqueKeyAsync(this ISystemWriteDeviceManufacturingDataCommand command, IReadOnlyCollection<byte> piccoloPrivateUniqueKey)
        {
            // Applies the same 16-byte length rule as the identity resolving key, with its own
            // message.
            if (piccoloPrivateUniqueKey.Count != 16)
            {
                throw new InvalidOperationException("The piccolo private unique key must be 16 bytes in length.");
            }

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement.PiccoloPrivateUniqueKey, piccoloPrivateUniqueKey).ConfigureAwait(false);
        }

        [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.", false)]
        private static byte[] ConvertDecimationValuesToBytes(double decimationFilterGain)
        {
            // From the spec:
            // Valid values are -0.0625dB to -66.25dB with 0.0625dB increments (Ex. -0.0000dB, -0.0625dB...-66.000dB)
            // To make this simple, we'll write the decimal, and convert it to the firmware spec within this method
            var mantissa = (int)decimationFilterGain;
            // Casting the negative int to ushort wraps in an unchecked context, so -3 becomes
            // 0xFFFD. Only its low byte is used later.
            var mantissaAsUInt16 = (ushort)mantissa;

            // Result will be -0.0625 to -0.9375dB in 0.0625dB increments
            // We round the result to the nearest increment to get exactly the number we want. Multiply
            // by -1.0 to get the proper value for the devic
            var fraction = Math.Round((decimationFilterGain - mantissa) * -1.0 / 0.0625, MidpointRounding.AwayFromZero) * 0.0625;

            // Convert the fractional into an encoded byte value
            byte fractionAsByteCoded = 0;
            // We're counting down by 0.0625dB, so set up bits for each place value to see which add up to the whole
            var remainingFraction = fraction == 0.0 ? 0.0 : (1.0 - fraction) / 0.0625;

            // remainingFraction counts sixteenths short of a whole dB. A fraction of 0.25 gives (1
            // - 0.25) / 0.0625 = 12, which these steps split into 8 + 4 for code 12. A zero
            // fraction is held at 0, so whole-number gains encode with code 0.
            if (remainingFraction >= 8.0)
            {
                fractionAsByteCoded += 8;
                remainingFraction -= 8.0;
            }

            if (remainingFraction >= 4.0)
            {
                fractionAsByteCoded += 4;
                remainingFraction -= 4.0;
            }

            if (remainingFraction >= 2.0)
            {
                fractionAsByteCoded += 2;
                remainingFraction -= 2.0;
            }

            // The four tests build a code from 0 to 15 out of binary place values. This last one
            // needs no subtraction, since nothing is tested after it.
            if (remainingFraction >= 1.0)
            {
                fractionAsByteCoded += 1;
            }

            // The low nibble holds the fraction code, and the bits above it hold the mantissa low
            // byte minus 1, or the low byte itself for a whole number with code 0. Example: -3.5 gives a mantissa of -3 and a fraction of 0.5, so
            // remainingFraction is 8 and the code is 8. The low byte 0xFD minus 1 is 0xFC, and
            // 0xFC << 4 | 8 gives 0xFC8. Its ushort form is written high byte first, as 0F C8.
            var encodedFraction = (ushort)(
                                            (0x000F & fractionAsByteCoded)
                                            | ((mantissaAsUInt16.LowByte() - (fraction == 0.0 ? 0 : 1)) << 4));

            // For a whole gain, -2.0 gives a low byte of 0xFE, a fraction of 0 and code 0. Nothing
            // is subtracted, and 0xFE << 4 is 0xFE0, written as 0F E0.
            return new[] { encodedFraction.HighByte(), encodedFraction.LowByte() };
        }
    }
}
