/*
 * Holds a status notification whose five flags are packed into one byte, and converts it to and
 * from bytes. The wire form is a leading byte of 10, the sub-command id 1, a length byte and the
 * flag byte, with the flags in bits 0 to 4. The constructor decodes through FromBytes, keeps the
 * consumed bytes for GetBytes and hands back whatever follows. ToBytes builds the same layout from
 * flags. The two CanDeserialize overloads test a notification or a byte list before construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IRicStatusChangedV1Notification
    {
        /// <summary>
        ///    Length in bytes of sub command. Size: 1 Byte.
        /// </summary>
        byte Length { get; }

        /// <summary>
        ///    RIC state machine ready. Size: 1 Bit.
        /// </summary>
        bool Ready { get; }

        /// <summary>
        ///    NVM read/write error. Size: 1 Bit.
        /// </summary>
        bool NvmError { get; }

        /// <summary>
        ///    Informs the protocol layer if a ric has been detected. Note: This flag does NOT mean that the ric is valid. Valid means the ric is within its lifetime. Size: 1 Bit.
        /// </summary>
        bool RicDetected { get; }

        /// <summary>
        ///    Optical Sensor Error flag. Size: 1 Bit.
        /// </summary>
        bool OpticalSensorError { get; }

        /// <summary>
        ///    Temperature Sensor Error flag. Size: 1 Bit.
        /// </summary>
        bool TemperatureSensorError { get; }

        /// <summary>
        ///     Return the raw bytes from the de-serialization. Might include non-contract bytes.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }

    /// <summary>
    /// Event notification that a new status is available
    /// </summary>
    internal class RicStatusChangedV1Notification : IRicStatusChangedV1Notification
    {
        /// <summary>
        /// Command id for the command.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RIC;

        /// <summary>
        /// Sub-command id for the command.
        /// </summary>
        public static byte SubcmdId { get; } = 1;

        /// <summary>
        /// The bytes this instance was built from, excluding any trailing data returned through
        /// remainingBytes.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        ///    Length in bytes of sub command. Size: 1 Byte.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        ///    RIC state machine ready. Size: 1 Bit.
        /// </summary>
        public bool Ready { get; }

        /// <summary>
        ///    NVM read/write error. Size: 1 Bit.
        /// </summary>
        public bool NvmError { get; }

        /// <summary>
        ///    Informs the protocol layer if a ric has been detected. Note: This flag does NOT mean that the ric is valid. Valid means the ric is within its lifetime. Size: 1 Bit.
        /// </summary>
        public bool RicDetected { get; }

        /// <summary>
        ///    Optical Sensor Error flag. Size: 1 Bit.
        /// </summary>
        public bool OpticalSensorError { get; }

        /// <summary>
        ///    Temperature Sensor Error flag. Size: 1 Bit.
        /// </summary>
        public bool TemperatureSensorError { get; }

        /// <summary>
        /// FromBytes throws PiccoloProtocolCommandException on a wrong leading byte or sub-command
        /// id, so construction fails on input that CanDeserialize(bytes) would reject for those
        /// reasons.
        /// </summary>
        public RicStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var field = FromBytes(rawBytes, out remainingBytes);
            // When data follows, the Offset of remainingBytes serves as the count of consumed
            // bytes and only that prefix is copied; otherwise the caller's list is kept without
            // copying.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            Ready = field.ready;
            NvmError = field.nvmError;
            RicDetected = field.ricDetected;
            OpticalSensorError = field.opticalSensorError;
            TemperatureSensorError = field.temperatureSensorError;
        }

        /// <summary>
        ///     Return the raw bytes from the de-serialization. Might include non-contract bytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        ///     Encodes the properties into byte stream.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            bool ready,
            bool nvmError,
            bool ricDetected,
            bool opticalSensorError,
            bool temperatureSensorError)
        {
            var rawBytes = new List<byte>();

            // The literal 10 here is the leading byte that FromBytes and CanDeserialize check for.
            rawBytes.AddRange(((int)10).ToBigEndianBytes(1));
            rawBytes.Add((byte)1);
            // The flags fill one byte, so the length is always 1.
            var subcommandLength = (byte)1;
            rawBytes.Add(subcommandLength);
            // Each true flag sets its own bit; ready and ricDetected give 0b00101, which is 5, so
            // the full result is [10, 1, 1, 5].
            byte field = 0;
            if (ready)
            {
                field |= (byte)(1 << 0);
            }
            if (nvmError)
            {
                field |= (byte)(1 << 1);
            }
            if (ricDetected)
            {
                field |= (byte)(1 << 2);
            }
            if (opticalSensorError)
            {
                field |= (byte)(1 << 3);
            }
            if (temperatureSensorError)
            {
                field |= (byte)(1 << 4);
            }

            rawBytes.Add((byte)field);

            return rawBytes;
        }

        /// <summary>
        ///     Decodes the parameters.
        /// </summary>
        public static (byte subcommandLength, bool ready, bool nvmError, bool ricDetected, bool opticalSensorError, bool temperatureSensorError) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first two bytes must be 10 and the sub-command id; any other header throws.
            if (bytes[0] != (byte)(byte)10)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }            

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }            

            var subcommandLength = bytes[2];

            // A three-byte list has no flag byte, so every flag decodes as false instead of
            // throwing; bits 5 to 7 are ignored.
            var ready = bytes.Count >= 4 && (bytes[3] & (1 << 0)) != 0;
            var nvmError = bytes.Count >= 4 && (bytes[3] & (1 << 1)) != 0;
            var ricDetected = bytes.Count >= 4 && (bytes[3] & (1 << 2)) != 0;
            var opticalSensorError = bytes.Count >= 4 && (bytes[3] & (1 << 3)) != 0;
            var temperatureSensorError = bytes.Count >= 4 && (bytes[3] & (1 << 4)) != 0;

            // Anything past the three header bytes and the declared length is returned; with
            // length 1, [10, 1, 1, 5, 9] leaves [9], and exactly four bytes leave the empty array.
            remainingBytes = bytes.Count > subcommandLength + 3 ? bytes.SliceArray(subcommandLength + 3, bytes.Count - (subcommandLength + 3)) : PiccoloProtocolExtensions.EmptyByteArray; return (subcommandLength, ready, nvmError, ricDetected, opticalSensorError, temperatureSensorError);
        }

        /// <summary>
        /// Returns whether the event notification is intended to be deserialized into this type
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // Notifications from any group other than Receiver are never this type.
            if (notification.GroupId != PiccoloEventGroupId.Receiver)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }

            // At least two argument bytes are required.
            if (notification.ArgumentBytes.Count < 2)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns whether the event notification is intended to be deserialized into this type
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // The byte-list check demands four bytes, so accepted input always reaches the flag
            // byte in FromBytes.
            if (bytes.Count < 4)
            {
                return false;
            }

            if (bytes[0] != (byte)10)
            {
                return false;
            }

            if (bytes[1] != SubcmdId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Returns a string that represents the message.
        /// </summary>
        public override string ToString()
        {
            // Gives one line with the sub-command id and every property, in declaration order.
            var str = new StringBuilder("RicStatusChangedV1Notification(");
            str.Append($"SubcmdId: {SubcmdId}");
            str.Append($", Length: {Length}");
            str.Append($", Ready: {Ready}");
            str.Append($", NvmError: {NvmError}");
            str.Append($", RicDetected: {RicDetected}");
            str.Append($", OpticalSensorError: {OpticalSensorError}");
            str.Append($", TemperatureSensorError: {TemperatureSensorError}");
            str.Append(")");

            return str.ToString();
        }
    }
}
