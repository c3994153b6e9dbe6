/*
 * Builds and sends the Sys.SetDateTimeV1 command and decodes the device's DevReturnCodes reply.
 * The time travels as a 32-bit big-endian count of whole seconds since
 * DateTimeElementDefinition.UtcEpoch. CreateCommand checks capability bit 58, then pairs the
 * ToBytes payload with ResponseDecoder so the processor can turn the reply into a return code.
 * SetDateTimeAsync returns that decoding task. A null time is sent as zero seconds, and FromBytes
 * maps zero back to null, so null round-trips. The reply's first byte counts the fields that
 * follow, and the second byte is the return code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

// Generated code; do not modify. 
// Instead, modify the command interface file and run protocol_builder .\generation-definition.cs
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Sys.SetDateTimeV1 command
    /// </summary>
    internal class SysSetDateTimeV1Command : ISysSetDateTimeV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Sys.SetDateTimeV1 command service id
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Sys.SetDateTimeV1 command cmd id
        /// </summary>
        public static byte CmdId { get; } = 16;

        /// <summary>
        /// Sys.SetDateTimeV1 command sub cmd id
        /// </summary>
        public static byte SubcmdId { get; } = 32;

        /// <summary>
        /// Capability bit identification
        /// </summary>
        public const int CapabilityBitIndex = 58;

        /// <summary>
        /// Is the command supported?
        /// </summary>
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = false;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysSetDateTimeV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Sets the current date time.
        /// </summary>
        /// <param name="dateTime">The date time to set, in UTC.</param>
        public System.Threading.Tasks.Task<Generated.DevReturnCodes> SetDateTimeAsync(DateTimeOffset? dateTime)
        {
            var command = CreateCommand(dateTime);
            _logger?.Debug($"Executing SysSetDateTimeV1(dateTime: {dateTime})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        /// <summary>
        /// Instance wrapper that binds this command's logger to the static decoder so it can be
        /// passed to the packet as a method group.
        /// </summary>
        Generated.DevReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        public static Generated.DevReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // A reply needs at least the field-count byte and the return-code byte.
            if (responseFromAid.Count < 2)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to SysSetDateTimeV1");

            if (responseFromAid.Count < (2))
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SysSetDateTimeV1");
            var numOfRespFields = responseFromAid.Array[responseFromAid.Offset];
            // Zero fields is rejected, and the reply must hold every counted field; a count of 3
            // needs at least 4 bytes.
            if (numOfRespFields < 1 || responseFromAid.Count < (numOfRespFields + 1))
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for SysSetDateTimeV1");
            // The byte is cast to DevReturnCodes without checking that the value is defined.
            var returnCode = responseFromAid.Count < 2 ? (Generated.DevReturnCodes)0 : (Generated.DevReturnCodes)responseFromAid.Array[responseFromAid.Offset + 1];
            logger?.Debug($"Decoded SysSetDateTimeV1Response(returnCode: DevReturnCodes.{returnCode})");
            // Consumes the count byte plus every counted field, but never fewer than 2 bytes.
            // Fields beyond the return code are skipped unread: a count of 3 in 6 bytes consumes 4
            // and leaves 2 as remaining.
            remainingBytes = responseFromAid.Count > Math.Max(2, numOfRespFields + 1) ?
                responseFromAid.Skip(Math.Max(2, numOfRespFields + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }

        /// <summary>
        /// Sets the current date time.
        /// </summary>
        /// <param name="dateTime">The date time to set, in UTC.</param>
        public IPiccoloCommand<Generated.DevReturnCodes> CreateCommand(DateTimeOffset? dateTime)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating SysSetDateTimeV1(dateTime: {dateTime})");
            return new ExtendedPacketizationPiccoloCommand<Generated.DevReturnCodes>((PiccoloServiceType)ServiceId,
                                                ToBytes(dateTime), _isProgrammingLockRequired,
                                                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(DateTimeOffset? dateTime)
        {
            var result = new List<byte>() { CmdId, SubcmdId };

            // A missing time is encoded as the epoch itself, which is zero seconds on the wire.
            if (!dateTime.HasValue)
                dateTime = DateTimeElementDefinition.UtcEpoch;
            // The cast to uint drops fractional seconds. A time 90.7 seconds after the epoch gives
            // the payload 16, 32, 0, 0, 0, 90.
            result.AddRange(((uint)dateTime.Value.Subtract(DateTimeElementDefinition.UtcEpoch).TotalSeconds).ToBigEndianBytes(4));
            return result;
        }
        public static DateTimeOffset? FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Reads the four seconds bytes that follow the two ids, relative to the segment start.
            var dateTime = new DateTimeOffset?(DateTimeElementDefinition.UtcEpoch.AddSeconds(((IReadOnlyList<byte>)bytes).GetUInt32(2, true)));
            // Zero seconds decodes to null, mirroring ToBytes, so a genuine epoch time cannot be
            // told apart from null.
            if (dateTime == DateTimeElementDefinition.UtcEpoch)
                dateTime = null;
            // The payload is six bytes: two ids and four seconds bytes; anything after them is
            // left for the caller.
            remainingBytes = bytes.Count > 6 ? bytes.Skip(6) : PiccoloProtocolExtensions.EmptyByteArray;
            return dateTime;
        }
    }
}
