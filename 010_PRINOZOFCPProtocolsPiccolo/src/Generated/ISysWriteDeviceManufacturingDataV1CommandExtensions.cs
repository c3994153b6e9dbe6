#pragma warning disable SA1507 // Code should not contain multiple blank lines in a row
#pragma warning disable SA1508 // Closing braces should not be preceded by blank line
#pragma warning disable IDE0090 // Use 'new(...)'

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.LogicalDefinitions;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;

    /// <summary>
    /// *** START KNOWN_ISSUE_HANDWRITTEN ***
    /// The purpose of this file is to extend the result of code generation.
    /// The file must be in the "Generated" folder to cause build generation failure on handwritten name collisions.
    /// This file is similar to a partial class for a handwritten class except that it must be "static partial class".
    /// A partial class is not practical since the class is implemented in the interface definition file.
    /// *** END KNOWN_ISSUE_HANDWRITTEN ***
    /// </summary>
    public static class ISysWriteDeviceManufacturingDataV1CommandExtensions
    {
        /// <summary>
        /// Serial number and circuit ID are stored in fixed 20-byte fields.
        /// </summary>
        private const int MaxStringLengthInBytes = 0x14;

        private const int MinimumNfmiDeviceId = 0;

        /// <summary>
        /// 1048575 is 2^20 - 1, the largest 20-bit value.
        /// </summary>
        private const int MaximumNfmiDeviceId = 1048575;

        private const int NfmiDeviceIdLength = 4;

        /// <summary>
        /// Each gain range runs from -66.25 to -0.0625, in steps of 0.0625.
        /// ConvertDecimationValuesToBytes relies on this range.
        /// </summary>
        private const double FrontMicDecimationFilterGainMinimumValue = -66.25;

        private const double FrontMicDecimationFilterGainMaximumValue = -0.0625;

        private const double RearMicDecimationFilterGainMinimumValue = -66.25;

        private const double RearMicDecimationFilterGainMaximumValue = -0.0625;

        private const double TelecoilDecimationFilterGainMinimumValue = -66.25;

        private const double TelecoilDecimationFilterGainMaximumValue = -0.0625;

        /// <summary>
        /// -2048..2047 is the range of a signed 12-bit value, matching the 12-bit
        /// IntegerElementDefinition below.
        /// </summary>
        private const int MinimumAdcOffsetTrimValue = -2048;

        private const int MaximumAdcOffsetTrimValue = 2047;

        /// <summary>
        /// Write the serial number.
        /// </summary>
        /// <param name="command">command.</param>
        /// <param name="serialNumber">serialNumber.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteSerialNumberAsync(this ISysWriteDeviceManufacturingDataV1Command command, string serialNumber)
        {
            // Length is measured in UTF-8 bytes, not characters, so non-ASCII text uses more of
            // the 20 bytes.
            serialNumber.ThrowIfNull("serialNumber");
            var serialNumberAsBytes = Encoding.UTF8.GetBytes(serialNumber);
            // Shorter values are padded with zero bytes, and an empty string becomes 20 zero
            // bytes.
            if (serialNumberAsBytes.Length < MaxStringLengthInBytes)
            {
                Array.Resize(ref serialNumberAsBytes, MaxStringLengthInBytes);
            }
            // Minimum and maximum are both 20, so after padding this only throws for input longer
            // than 20 bytes. Such input is rejected, not truncated.
            serialNumberAsBytes.Length.ThrowIfOutOfBounds("serialNumberAsBytes", MaxStringLengthInBytes, MaxStringLengthInBytes);

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.SerialNumber, serialNumberAsBytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the Circuit ID string.
        /// </summary>
        /// <param name="command">command.</param>
        /// <param name="circuitId">circuitId.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteCircuitIdAsync(this ISysWriteDeviceManufacturingDataV1Command command, string circuitId)
        {
            circuitId.ThrowIfNull("circuitId");
            var circuitIdAsBytes = Encoding.UTF8.GetBytes(circuitId);
            // Shorter values are padded with zero bytes up to the fixed field size.
            if (circuitIdAsBytes.Length < MaxStringLengthInBytes)
            {
                Array.Resize(ref circuitIdAsBytes, MaxStringLengthInBytes);
            }
            // After padding, only input longer than 20 bytes fails this check.
            circuitIdAsBytes.Length.ThrowIfOutOfBounds("circuitIdAsBytes", MaxStringLengthInBytes, MaxStringLengthInBytes);

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.CircuitId, circuitIdAsBytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Write calibration status of the microphone sensitivity.
        /// HearingAid and MapApp will be using the same enum to set and fetch the calibration status.
        /// </summary>
        /// <param name="command">command.</param>
        /// <param name="isCalibrationComplete">Status of the calibration completed status.</param>
        /// <returns>awaitable Task.</returns>
        public static Task WriteCalibrateMicrophoneSensitivityCompletedAsync(this ISysWriteDeviceManufacturingDataV1Command command, bool isCalibrationComplete)
        {
            // The field is a single byte: 1 when calibration is complete, 0 otherwise.
            var microphoneSensitivityCalCompleted = Convert.ToByte(isCalibrationComplete);
            var data = new byte[] { microphoneSensitivityCalCompleted };
            return command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.CalibrateMicrophoneSensitivityCompleted, data);
        }

        /// <summary>
        /// Write the 20-bit NFMI Device ID.
        /// </summary>
        /// <param name="command">command.</param>
        /// <param name="nfmiDeviceId">Range: 0 to 1048575.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteNfmiDeviceIdAsync(this ISysWriteDeviceManufacturingDataV1Command command, int nfmiDeviceId)
        {
            // Range check before encoding, so only a 20-bit ID reaches the 4-byte field.
            nfmiDeviceId.ThrowIfOutOfBounds("nfmiDeviceId", MinimumNfmiDeviceId, MaximumNfmiDeviceId);
            // The ID is written as 4 big-endian bytes. For example, 1048575 becomes 00 0F FF FF.
            var bigEndianNfmiDeviceId = nfmiDeviceId.ToBigEndianBytes(NfmiDeviceIdLength);

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.NfmiDeviceId, bigEndianNfmiDeviceId).ConfigureAwait(false);
        }

        /// <summary>
        /// Write the BLE MAC address.
        /// </summary>
        /// <param name="command">command.</param>
        /// <param name="address">Must be 6 bytes in length.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteBleMacAddressAsync(this ISysWriteDeviceManufacturingDataV1Command command, DeviceAddress address)
        {
            // Checked here so a wrong-length address is never sent to the device.
            if (address.Count != 6)
            {
                throw new InvalidOperationException("The address provided must be 6 bytes in length.");
            }

            // The address bytes are passed on exactly as GetAddressBytes returns them.
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.BleMacAddress, address.GetAddressBytes()).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the microphone calibration gain for the front mic.
        /// Range: [-66.25..-.0625].
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="frontMicDecimationFilterGain">The decimation filter gain for the front mic.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteFrontMicDecimationFilterGainAsync(this ISysWriteDeviceManufacturingDataV1Command command, double frontMicDecimationFilterGain)
        {
            // The range check must run first, because ConvertDecimationValuesToBytes assumes a
            // negative value no lower than -66.25.
            frontMicDecimationFilterGain.ThrowIfOutOfBounds("frontMicDecimationFilterGain", FrontMicDecimationFilterGainMinimumValue, FrontMicDecimationFilterGainMaximumValue);

            // Serial format: 00 0000 0000 0000
            var bytes = ConvertDecimationValuesToBytes(frontMicDecimationFilterGain);
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.FrontMicDecimationFilterGain, bytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the microphone calibration gain for the rear mic.
        /// Range: [-66.25..-.0625].
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="rearMicDecimationFilterGain">The decimation filter gain for the rear mic.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteRearMicDecimationFilterGainAsync(this ISysWriteDeviceManufacturingDataV1Command command, double rearMicDecimationFilterGain)
        {
            // The range check must run first, because the conversion assumes the documented
            // negative range.
            rearMicDecimationFilterGain.ThrowIfOutOfBounds("rearMicDecimationFilterGain", RearMicDecimationFilterGainMinimumValue, RearMicDecimationFilterGainMaximumValue);

            // Serial format: 00 0000 0000 0000
            var bytes = ConvertDecimationValuesToBytes(rearMicDecimationFilterGain);
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.RearMicDecimationFilterGain, bytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the microphone calibration gain for the telecoil mic.
        /// Range: [-66.25..-.0625].
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="telecoilDecimationFilterGain">The decimation filter gain for the telecoil mic.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteTelecoilDecimationFilterGainAsync(this ISysWriteDeviceManufacturingDataV1Command command, double telecoilDecimationFilterGain)
        {
            // The range check must run first, because the conversion assumes the documented
            // negative range.
            telecoilDecimationFilterGain.ThrowIfOutOfBounds("telecoilDecimationFilterGain", TelecoilDecimationFilterGainMinimumValue, TelecoilDecimationFilterGainMaximumValue);

            // Serial format: 00 0000 0000 0000
            var bytes = ConvertDecimationValuesToBytes(telecoilDecimationFilterGain);
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.TelecoilDecimationFilterGain, bytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the amp gain setting for the front mic.
        /// Each device and input configuration will have a specific amp gain setting selected to sufficiently accommodate the input level.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="frontMicAmpGain">The amp gain setting for the front mic.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteFrontMicAmpGainAsync(this ISysWriteDeviceManufacturingDataV1Command command, InputSourceAmpGain frontMicAmpGain)
        {
            // The enum value is sent as one byte, so only its low 8 bits reach the device.
            var bytes = new[] { (byte)frontMicAmpGain };
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.FrontMicAmpGain, bytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the amp gain setting for the rear mic.
        /// Each device and input configuration will have a specific amp gain setting selected to sufficiently accommodate the input level.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="rearMicAmpGain">The amp gain setting for the rear mic.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteRearMicAmpGainAsync(this ISysWriteDeviceManufacturingDataV1Command command, InputSourceAmpGain rearMicAmpGain)
        {
            var bytes = new[] { (byte)rearMicAmpGain };
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.RearMicAmpGain, bytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the amp gain setting for the telecoil mic.
        /// Each device and input configuration will have a specific amp gain setting selected to sufficiently accommodate the input level.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="telecoilAmpGain">The amp gain setting for the telecoil mic.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteTelecoilAmpGainAsync(this ISysWriteDeviceManufacturingDataV1Command command, InputSourceAmpGain telecoilAmpGain)
        {
            var bytes = new[] { (byte)telecoilAmpGain };
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.TelecoilAmpGain, bytes).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the IRK.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="identityResolvingKey">The IRK.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WriteIdentityResolvingKeyAsync(this ISysWriteDeviceManufacturingDataV1Command command, IReadOnlyCollection<byte> identityResolvingKey)
        {
            // Both security keys must be exactly 16 bytes. Any other length throws before anything
            // is written.
            if (identityResolvingKey.Count != 16)
            {
                throw new InvalidOperationException("The identity resolving key must be 16 bytes in length.");
            }

            // The key is copied into a list and written in collection order.
            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.IdentityResolvingKey, identityResolvingKey.ToList(identityResolvingKey.Count)).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the PUK.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="piccoloPrivateUniqueKey">The PUK.</param>
        /// <returns>awaitable Task.</returns>
        public static async Task WritePiccoloPrivateUniqueKeyAsync(this ISysWriteDeviceManufacturingDataV1Command command, IReadOnlyCollection<byte> piccoloPrivateUniqueKey)
        {
            // Exactly 16 bytes are required, the same rule as for the IRK.
            if (piccoloPrivateUniqueKey.Count != 16)
            {
                throw new InvalidOperationException("The piccolo private unique key must be 16 bytes in length.");
            }

            await command.WriteDeviceManufacturingDataAsync(DeviceManufacturingDataIds.PiccoloPrivateUniqueKey, piccoloPrivateUniqueKey.ToList(piccoloPrivateUniqueKey.Count)).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates an <see cref="IPiccoloCommand"/> that can be sent to a device with <see cref="IConnection.SendCommandAsync"/>, to write an ADC offset trim value to device manufacturing data.
        /// </summary>
        /// <param name="command"><see cref="ISysWriteDeviceManufacturingDataV1Command"/>.</param>
        /// <param name="dataElement">The DeviceManufacturingDataIds element to write.</param>
        /// <param name="adcOffsetTrimValue">ADC offset trim value.</param>
        /// <returns>The ADC trim command.</returns>
        public static IPiccoloCommand<INullResponse> CreateWriteAdcOffsetTrimCommand(this ISysWriteDeviceManufacturingDataV1Command command, DeviceManufacturingDataIds dataElement, int adcOffsetTrimValue)
        {
            // The ID is validated first, so this method can only build commands for trim elements.
            // Other IDs throw.
            if (!dataElement.IsAdcOffsetTrim())
            {
                throw new InvalidOperationException($"The {nameof(CreateWriteAdcOffsetTrimCommand)} method only supports writing to ADC offset trim data elements, but {dataElement} was provided.");
            }

            // The value range matches the signed 12-bit width of the definition below.
            adcOffsetTrimValue.ThrowIfOutOfBounds("adcOffsetTrimValue", MinimumAdcOffsetTrimValue, MaximumAdcOffsetTrimValue);
            // 12-bit signed integer definition bounded by the same minimum and maximum as the
            // range check above.
            ElementDefinition<int> adcOffsetTrimDefinition = new IntegerElementDefinition(0, 0, 0, 0, 12, true, MinimumAdcOffsetTrimValue, MaximumAdcOffsetTrimValue, false, false);
            // The encoded value is trimmed to the bytes after the first two, then reversed into
            // the order the command expects.
            byte[] bytes = adcOffsetTrimDefinition.EncodeValue(adcOffsetTrimValue, null).Skip(2).Reverse().ToArray();
            // This only builds the command and does not send it. The caller sends it through the
            // connection.
            return command.CreateCommand(dataElement, bytes);
        }

        /// <summary>
        /// Packs a negative gain into two bytes. The integer part sits above bit 4 and the
        /// fraction, in sixteenths, is held in the low 4 bits. For example, -1.5 gives 0F E8.
        /// </summary>
        private static byte[] ConvertDecimationValuesToBytes(double decimationFilterGain)
        {
            // The cast truncates toward zero, so -1.5 gives -1.
            int onesValue = (int)decimationFilterGain; // whole number
            // A negative integer wraps to a large ushort. For example, -1 becomes 0xFFFF, so only
            // its low byte is used later.
            ushort fieldValue = (ushort)onesValue; // Value needs to always be a positive number so there are no conversion issues

            // Create the HIB portion of the HettDec value
            decimationFilterGain -= onesValue; // Remove the integer portion of the data
            decimationFilterGain *= -1; // Convert to a positive number
            // The fraction is now counted in sixteenths. For example, 0.5 / 0.0625 = 8.
            decimationFilterGain /= 0.0625; // Normalize value
            // Rounding to the nearest sixteenth absorbs floating point error before the bit tests
            // below.
            decimationFilterGain = Math.Round(decimationFilterGain, MidpointRounding.AwayFromZero) * 0.0625; // Round the value to avoid floating point errors

            byte setting = 0;
            // This is the complement of the fraction, in sixteenths. For example, 1 - 0.5 = 0.5,
            // which is 8 sixteenths, so the bits become 8. A whole number gives 16 sixteenths,
            // which is encoded as a fraction code of 0 with no borrow from the integer.
            var setAmt = 1.0 - decimationFilterGain;
            setAmt /= 0.0625;

            int borrow = 1;
            if (setAmt >= 16.0)
            {
                setAmt = 0.0;
                borrow = 0;
            }

            // The four checks peel off 8, 4, 2 and 1 in turn, building a 4-bit value from setAmt.
            if (setAmt >= 8.0)
            {
                setting |= 8;
                setAmt -= 8.0;
            }

            if (setAmt >= 4.0)
            {
                setting |= 4;
                setAmt -= 4.0;
            }

            if (setAmt >= 2.0)
            {
                setting |= 2;
                setAmt -= 2.0;
            }

            if (setAmt >= 1.0)
            {
                setting |= 1;
            }

            // The integer byte minus the borrow goes above bit 4 and the 4-bit fraction code sits
            // below it. For -1.5 this is (0xFF - 1) << 4 | 8 = 0xFE8.
            fieldValue = (ushort)(((setting & 15) & 0xF) | ((fieldValue.LowByte() - borrow) << 4));
            // The high byte is sent first, so 0xFE8 is sent as 0F E8.
            var bytes = new[] { fieldValue.HighByte(), fieldValue.LowByte() };
            return bytes;
        }
    }
}
