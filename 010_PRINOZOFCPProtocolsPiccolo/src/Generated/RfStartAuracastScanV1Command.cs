/*
 * Starts an Auracast broadcast scan over Piccolo and decodes the device's one-byte return code.
 * StartAuracastScanAsync calls CreateCommand, which checks the capability fixed at construction.
 * CreateCommand wraps the ToBytes payload in a command whose response passes through
 * ResponseDecoder to DecodeResponseFromAid, so the processor's task yields the decoded
 * DevReturnCodes. FromBytes is the static reverse of ToBytes for the request frame.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #nullable disable
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols;

    public interface IRfStartAuracastScanV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Looked up in the constructor's capability set to fix IsSupported.
        /// </summary>
        const int CapabilityBitIndex = 76;

        /// <summary>
        /// Starts an Auracast broadcast scan.
        /// </summary>
        /// <param name="timeout">The amount of time (ms) the aid should scan before timing out if no broadcasts are found.</param>
        /// <returns></returns>
        Task<DevReturnCodes> StartAuracastScanAsync(ushort timeout);

        IPiccoloCommand<DevReturnCodes> CreateCommand(ushort timeout);
    }

    internal class RfStartAuracastScanV1Command : IRfStartAuracastScanV1Command
    {
        public const int CapabilityBitIndex = IRfStartAuracastScanV1Command.CapabilityBitIndex;

        /// <summary>
        /// Handed unchanged to every command this class creates.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly PRINOZO.Common.Logging.ICategorizedLogger _logger;

        public RfStartAuracastScanV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            PRINOZO.Common.Logging.ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this.IsSupported = capabilities.Contains(RfStartAuracastScanV1Command.CapabilityBitIndex);
            this._logger = logger;
        }

        public bool IsSupported { get; }

        public static byte ServiceId { get; } = (byte)PiccoloServiceType.Programming;

        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x1a;

        public Task<DevReturnCodes> StartAuracastScanAsync(ushort timeout)
        {
            // CreateCommand runs first, so an unsupported device makes this call throw directly
            // rather than through the returned task.
            var command = this.CreateCommand(timeout);
            this._logger?.Debug($"Executing RfStartAuracastScanV1(timeout: {timeout})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Bound into each command so that the instance logger is used when the reply is decoded.
        /// </summary>
        private DevReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => RfStartAuracastScanV1Command.DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);

        /// <summary>
        /// Static so that a reply can be decoded without an instance; the logger is optional.
        /// </summary>
        public static DevReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, PRINOZO.Common.Logging.ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 2)
            {
            throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to RfStartAuracastScanV1");
            }

            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for RfStartAuracastScanV1");
            }

            // The first byte gives how many bytes follow it. It must be at least 1 and the segment
            // must hold all of those bytes, otherwise ArgumentOutOfRangeException is thrown.
            byte dataLength = (byte)responseFromAid.Array[responseFromAid.Offset];
            if (dataLength < 1 || responseFromAid.Count < dataLength + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data for RfStartAuracastScanV1");
            }

            // The return code is the byte right after the length byte, cast through int to the
            // enum without a range check.
            DevReturnCodes returnCode = responseFromAid.Count < 2 ? default(DevReturnCodes) : (DevReturnCodes)(int)responseFromAid.Array[responseFromAid.Offset + 1];
            logger?.Debug($"Decoded RfStartAuracastScanV1Response(returnCode: DevReturnCodes.{returnCode})");
            // At least two bytes are consumed even when the length byte says 1. For 01 rc AA BB,
            // two bytes are skipped and AA BB remain; for 03 rc xx yy zz, four are skipped and zz
            // remains.
            remainingBytes =
                (responseFromAid.Count > Math.Max(2, dataLength + 1)) ?
                    responseFromAid.Skip(Math.Max(2, dataLength + 1)) :
                    PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }

        public IPiccoloCommand<DevReturnCodes> CreateCommand(ushort timeout)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException(
                    $"Command not supported");
            }

            // The bounds span the whole ushort range, so any timeout passes, including 0.
            timeout.ThrowIfOutOfBounds(nameof(timeout), (ushort)0, (ushort)65535);
            this._logger?.Debug($"Creating RfStartAuracastScanV1(timeout: {timeout})");
            return new ExtendedPacketizationPiccoloCommand<DevReturnCodes>((PiccoloServiceType)RfStartAuracastScanV1Command.ServiceId, RfStartAuracastScanV1Command.ToBytes(timeout), this._isProgrammingLockRequired, this.ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(ushort timeout)
        {
            var bytes = new List<byte>() { RfStartAuracastScanV1Command.CmdId, RfStartAuracastScanV1Command.SubcmdId };
            // Only the two timeout bytes follow the length byte, so the frame is five bytes; a
            // timeout of 1000 ms is written as 03 E8.
            byte remainingBytesLength = 2;
            bytes.Add(remainingBytesLength);
            bytes.AddRange(timeout.ToBigEndianBytes(2));
            return bytes;
        }

        public static ushort FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first three bytes are read without checking Count. A cmd id or subcmd id
            // mismatch throws, and this frame has no test id byte.
            if (bytes.Array[bytes.Offset] != RfStartAuracastScanV1Command.CmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != RfStartAuracastScanV1Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            }

            // Only the low four bits of the length byte are kept, so the declared 2 stays 2, and a
            // byte such as 0x12 would also read as 2.
            byte remainingBytesLength = (byte)((byte)bytes.Array[bytes.Offset + 2] & 0x0f);
            // The timeout is read from offsets 3–4 and defaults to 0 when the segment is shorter
            // than five bytes.
            ushort timeout = bytes.Count < 5 ? default(ushort) : (ushort)bytes.GetUInt16(3, true);
            // The frame ends after the three header bytes plus the masked length; any later bytes
            // are returned, otherwise the shared empty array is returned.
            remainingBytes =
                (bytes.Count > remainingBytesLength + 3) ?
                    bytes.Skip(remainingBytesLength + 3) :
                    PiccoloProtocolExtensions.EmptyByteArray;
            return timeout;
        }
    }
}
