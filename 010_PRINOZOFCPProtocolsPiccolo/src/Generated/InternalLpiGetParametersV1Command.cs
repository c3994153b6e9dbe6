/*
 * Sends the LogicalParam request that reads several parameters at once, using service 2 and
 * command 69. The caller supplies a spec bitstream that is sent unchanged after the command byte.
 * The reply comes back as a raw byte array with no field parsing. GetParametersAsync goes through
 * CreateCommand, which needs capability bit 5 and a non-null bitstream. The processor feeds the
 * reply to ResponseDecoder and on to DecodeResponseFromAid. FromBytes splits a raw request payload
 * back into its bitstream.
 */
using PRINOZO.Common.Extensions.System;
#pragma warning disable 1591
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Logging;

    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    // Command Referenz:LogicalParam Service ID:2 Cmd ID:69 
    internal class InternalLpiGetParametersV1Command : IInternalLpiGetParametersV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 5;

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 69;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public InternalLpiGetParametersV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            _logger = logger;
            // Read once from the capability set given to the constructor.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<byte[]> GetParametersAsync(
            IReadOnlyList<byte> specBitstream)
        {
            // Created before logging, so a null bitstream throws inside CreateCommand before the
            // log line would call ToHexString on it.
            var command = CreateCommand(specBitstream);

            this._logger?.Debug($"Executing LpiGetParametersV1(specBitstream: {specBitstream.ToHexString(" ")})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        private byte[] ResponseDecoder(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);

        public static byte[] DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes,
            ICategorizedLogger logger = null)
        {
            // Copies the whole reply into a new array, so the result does not share storage with
            // the received buffer.
            var valueBitstream = responseFromAid.Skip( 0).ToArray();

            logger?.Debug($"Decoded LpiGetParametersV1Response(valueBitstream: {valueBitstream.ToHexString(" ")})");

            // The whole reply is taken as the bitstream, so nothing is left over for a following
            // response.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            return valueBitstream;
        }

        // packed byte
        public IPiccoloCommand<byte[]> CreateCommand(
            IReadOnlyList<byte> specBitstream)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            specBitstream.ThrowIfNull(nameof(specBitstream));

            this._logger?.Debug($"Creating LpiGetParametersV1(specBitstream: {specBitstream.ToHexString(" ")})");
            return new ExtendedPacketizationPiccoloCommand<byte[]>(
                (PiccoloServiceType) ServiceId,
                ToBytes(specBitstream),
                this._isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(
            IReadOnlyList<byte> specBitstream)
        {

            // 0x45 is 69, the CmdId that FromBytes checks. Example: bitstream 0A 0B becomes 45 0A
            // 0B, and an empty bitstream gives just 45.
            var retVal = new List<byte> { 0x45 };
            retVal.AddRange(specBitstream);

            return retVal;
        }

        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Everything after the command byte is taken as the bitstream, since the request
            // carries no length field.
            var valueBitstream = bytes.Skip( 1).ToArray();

            remainingBytes = bytes.Count > 1 + valueBitstream.Length ? bytes.Skip( (1 + valueBitstream.Length)) : PiccoloProtocolExtensions.EmptyByteArray;

            return valueBitstream;
        }
    }
}
