/*
 * Decodes, encodes and recognises a device-status-changed notification frame. The frame is a
 * three-byte header (command byte 0, SubcmdId, payload length) followed by one flag byte holding
 * six booleans in bits 0 to 5 and three one-byte ids. The constructor runs FromBytes, keeps the
 * consumed bytes for GetBytes and hands any trailing bytes back to the caller through
 * remainingBytes. ToBytes builds the same layout from values, and the two CanDeserialize overloads
 * let callers test a frame before constructing the notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <inheritdoc cref="IDevStatusChangedV1Notification" />
    internal class DevStatusChangedV1Notification : IDevStatusChangedV1Notification
    {
        /// <summary>
        /// Bytes returned by GetBytes: either the whole input, or a trimmed copy when FromBytes
        /// reported trailing data.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="DevStatusChangedV1Notification" /> class.
        /// </summary>
        /// <param name="rawBytes">Raw bytes representation,</param>
        /// <param name="remainingBytes">Segment containing the bytes not used when decoding this notification.</param>
        public DevStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Throws PiccoloProtocolCommandException before any property is set if the header
            // bytes don't match.
            var decoded = FromBytes(rawBytes, out remainingBytes);

            // When trailing bytes exist, copies the first remainingBytes.Offset input bytes into a
            // new array so this object doesn't expose the following data; otherwise it keeps the
            // caller's list as given.
            _rawBytes = remainingBytes.Count > 0
                            ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0,
                                                     remainingBytes.Offset)
                            : rawBytes;

            Length = decoded.Length;
            Ready = decoded.Ready;
            ProgrammingMode = decoded.ProgrammingMode;
            NvmWriteError = decoded.NvmWriteError;
            Exception = decoded.Exception;
            ProgrammingModeForceReinit = decoded.ProgrammingModeForceReinit;
            ProgrammingModeForceExit = decoded.ProgrammingModeForceExit;
            // The three ids come from a nested tuple inside the decoded result.
            ClientId = decoded.Ids.ClientId;
            GrantedId = decoded.Ids.GrantedId;
            PreviousId = decoded.Ids.PreviousId;

            ClientId.ThrowIfOutOfBounds(nameof(ClientId), 0x00, 0xFF);
            GrantedId.ThrowIfOutOfBounds(nameof(GrantedId), 0x00, 0xFF);
            PreviousId.ThrowIfOutOfBounds(nameof(PreviousId), 0x00, 0xFF);
        }

        /// <inheritdoc />
        public byte Length { get; }

        /// <inheritdoc />
        public bool Ready { get; }

        /// <inheritdoc />
        public bool ProgrammingMode { get; }

        /// <inheritdoc />
        public bool NvmWriteError { get; }

        /// <inheritdoc />
        public bool Exception { get; }

        /// <inheritdoc />
        public bool ProgrammingModeForceReinit { get; }

        /// <inheritdoc />
        public bool ProgrammingModeForceExit { get; }

        /// <inheritdoc />
        public byte ClientId { get; }

        /// <inheritdoc />
        public byte GrantedId { get; }

        /// <inheritdoc />
        public byte PreviousId { get; }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the stored list itself, with no copy made on each call.
            return _rawBytes;
        }

        /// <summary>
        /// Gets the bytes that represent this <see cref="DevStatusChangedV1Notification" />.
        /// </summary>
        /// <param name="ready">Ready.</param>
        /// <param name="programmingMode">ProgrammingMode.</param>
        /// <param name="nvmWriteError">NvmWriteError.</param>
        /// <param name="exception">Exception.</param>
        /// <param name="programmingModeForceReinit">ProgrammingModeForceReinit.</param>
        /// <param name="programmingModeForceExit">ProgrammingModeForceExit.</param>
        /// <param name="clientId">Client Id.</param>
        /// <param name="grantedId">Granted Id.</param>
        /// <param name="previousId">Previous Id.</param>
        /// <returns>The list of bytes that represent this <see cref="DevStatusChangedV1Notification" />.</returns>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool programmingMode, bool nvmWriteError,
                                                  bool exception, bool programmingModeForceReinit,
                                                  bool programmingModeForceExit, byte clientId, byte grantedId, byte previousId)
        {
            // Produces seven bytes in all: three header bytes, one flag byte and three id bytes.
            var response = new List<byte>();

            // Writes the command byte as a literal 0 rather than through CmdId; FromBytes and
            // CanDeserialize test for the same literal.
            response.AddRange(0.ToBigEndianBytes(1));       // CmdId

            response.Add((byte)SubcmdId);

            // Payload length excludes the three header bytes and covers the flag byte plus the
            // three ids.
            byte length = 4;
            response.Add(length);

            // Each true flag sets its own bit, so with ready and exception true the byte is 1 | 8
            // = 0x09; bits 6 and 7 stay clear.
            byte byteBooleans = 0;
            if (ready)
            {
                byteBooleans |= (1 << 0); // bit 0
            }

            if (programmingMode)
            {
                byteBooleans |= (1 << 1); // bit 1
            }

            if (nvmWriteError)
            {
                byteBooleans |= (1 << 2); // bit 2
            }

            if (exception)
            {
                byteBooleans |= (1 << 3); // bit 3
            }

            if (programmingModeForceReinit)
            {
                byteBooleans |= (1 << 4); // bit 4
            }

            if (programmingModeForceExit)
            {
                byteBooleans |= (1 << 5); // bit 5
            }

            response.Add(byteBooleans);

            // Each id takes exactly one byte, so a byte value needs no range handling here.
            response.AddRange(clientId.ToBigEndianBytes(1));

            response.AddRange(grantedId.ToBigEndianBytes(1));

            response.AddRange(previousId.ToBigEndianBytes(1));

            return response;
        }

        /// <summary>
        /// Decodes a byte array into the members of an <see cref="DevStatusChangedV1Notification" />.
        /// </summary>
        /// <param name="bytes">Bytes representing this <see cref="DevStatusChangedV1Notification" />.</param>
        /// <param name="remainingBytes">Remaining bytes after the decode.</param>
        /// <returns>.</returns>
        /// <exception cref="PiccoloProtocolCommandException"></exception>
        public static
            (byte Length, bool Ready, bool ProgrammingMode, bool NvmWriteError, bool Exception, bool
            ProgrammingModeForceReinit, bool ProgrammingModeForceExit, (byte ClientId, byte GrantedId, byte
            PreviousId) Ids) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Reads indices 0 to 2 without a count check, so the input needs at least three bytes;
            // CanDeserialize(IReadOnlyList<byte>) requires seven.
            if (bytes[0] != 0)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The length byte is taken as sent and isn't compared with the actual count; it is
            // used only to find where trailing data starts.
            var length = bytes[2];

            // When the flag byte is missing, every flag decodes as false instead of throwing.
            var ready = bytes.Count >= 4 && (bytes[3] & (1 << 0)) != 0; // bit 0
            var programmingMode = bytes.Count >= 4 && (bytes[3] & (1 << 1)) != 0; // bit 1
            var nvmWriteError = bytes.Count >= 4 && (bytes[3] & (1 << 2)) != 0; // bit 2
            var exception = bytes.Count >= 4 && (bytes[3] & (1 << 3)) != 0; // bit 3
            var programmingModeForceReinit = bytes.Count >= 4 && (bytes[3] & (1 << 4)) != 0; // bit 4
            var programmingModeForceExit = bytes.Count >= 4 && (bytes[3] & (1 << 5)) != 0; // bit 5

            // When an id byte is absent, that id decodes as 0.
            var clientId = (byte)(bytes.Count < 5 ? 0 : bytes[4]);

            var grantedId = (byte)(bytes.Count < 6 ? 0 : bytes[5]);

            var previousId = (byte)(bytes.Count < 7 ? 0 : bytes[6]);

            // Anything past length + 3 is returned as remaining; for example, nine input bytes
            // with length 4 leave two bytes from index 7, while seven bytes leave the shared empty
            // array.
            remainingBytes = bytes.Count > length + 3
                                 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
                                 : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, ready, programmingMode, nvmWriteError, exception, programmingModeForceReinit,
                    programmingModeForceExit,
                    (clientId, grantedId, previousId));
        }

        /// <summary>
        /// This call will check whether a notification is the one and if it could be deserialized.
        /// </summary>
        /// <param name="notification">Notification to check.</param>
        /// <returns>True if the notification is the message and can be deserialized, false otherwise.</returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // Only the raw value of GroupId is compared, so the test holds for any group id that
            // casts to 0x00.
            if ((byte)notification.GroupId != 0x00)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }

            // Needs at least five argument bytes after the group and event ids match.
            return notification.ArgumentBytes.Count >= 5;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Seven bytes is the full frame that ToBytes emits, so a frame accepted here supplies
            // every field FromBytes reads.
            if (bytes.Count < 7)
            {
                return false;
            }

            // Repeats the header checks from FromBytes but returns false where FromBytes would
            // throw.
            if (bytes[0] != 0)
            {
                return false;
            }

            if (bytes[1] != SubcmdId)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Shows SubcmdId and the decoded properties only; the raw bytes aren't included.
            var response = new StringBuilder("DevStatusChangedV1Notification(");

            response.Append($"SubcmdId: {SubcmdId}");

            response.Append($", Length: {Length}");

            response.Append($", Ready: {Ready}");

            response.Append($", ProgrammingMode: {ProgrammingMode}");

            response.Append($", NvmWriteError: {NvmWriteError}");

            response.Append($", Exception: {Exception}");

            response.Append($", ProgrammingModeForceReinit: {ProgrammingModeForceReinit}");

            response.Append($", ProgrammingModeForceExit: {ProgrammingModeForceExit}");

            response.Append($", ClientId: {ClientId}");

            response.Append($", GrantedId: {GrantedId}");

            response.Append($", PreviousId: {PreviousId}");

            response.Append(")");

            return response.ToString();
        }

        /// <summary>
        /// CmdId for the DevStatusChangedV1Notification.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Device;

        /// <summary>
        /// SubcmdId for the DevStatusChangedV1Notification.
        /// </summary>
        public static byte SubcmdId { get; } = 0x01;
    }
}
