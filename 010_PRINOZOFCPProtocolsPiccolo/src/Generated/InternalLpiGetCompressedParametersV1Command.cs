using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of the command InternalLpiGetCompressedParametersV1.
    /// </summary>
    internal class InternalLpiGetCompressedParametersV1Command : IInternalLpiGetCompressedParametersV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x47;
        public bool IsSupported { get; }
        public const int CapabilityBitIndex = 7;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        #region Constructor

        public InternalLpiGetCompressedParametersV1Command(IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion

        #region Methods

        /// <summary>
        /// A helper command to transparently encode/compress normal text parameter descriptions to a compressed output string.
        /// </summary>
        /// <returns></returns>
        public Task<byte[]> GetCompressedParametersAsync(IReadOnlyList<byte> specBitstream)
        {
            var command = CreateCommand(specBitstream);
            // This runs after CreateCommand, so a null bitstream is already rejected and never
            // reaches ToHexString.
            _logger?.Debug($"Executing LpiGetCompressedParametersV1(specBitstream: {specBitstream.ToHexString(" ")})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// A helper command to transparently encode/compress normal text parameter descriptions to a compressed output string.
        /// </summary>
        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes,
                    ICategorizedLogger logger = null)
        {
            // Skip(0) copies the entire reply into a new array, so the result does not share the
            // incoming buffer.
            var response = responseFromAid.Skip(0).ToArray();

                logger?.Debug($"Decoded LpiGetCompressedParametersV1Response(valueBitstream: {response.ToHexString(" ")})");

            // The whole reply is taken as the payload, so there are never any remaining bytes.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            return response;
        }

        /// <summary>
        /// A helper command to transparently encode/compress normal text parameter descriptions to a compressed output string.
        /// </summary>
        public IPiccoloCommand<byte[]> CreateCommand(IReadOnlyList<byte> specBitstream)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            // Null is rejected here. An empty bitstream is allowed and sends only the command id.
            specBitstream.ThrowIfNull(nameof(specBitstream));

            _logger?.Debug($"Creating LpiGetCompressedParametersV1(specBitstream: {specBitstream.ToHexString(" ")})");

            return new PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommand<byte[]>
                ((PiccoloServiceType)ServiceId, ToBytes(specBitstream), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Serialize from command members to bytes for a supported API.
        /// </summary>
        /// <param name="specBitstream"></param>
        /// <returns></returns>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> specBitstream)
        {
            var retVal = new List<byte>
            {
                0x47  // Cmd Id
            };

            // The bitstream has no length prefix. The receiver takes everything after 0x47 as the
            // spec.
            retVal.AddRange(specBitstream);
            return retVal;
        }

        /// <summary>
        /// Deserialize from bytes to command members for a supported API.
        /// </summary>
        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {

            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Everything after the command id is taken as the spec, so remainingBytes below is
            // always empty.
            var specBitstream = bytes.Skip(1).ToArray();

            // Get the subcommand specific bytes in the response.
            remainingBytes = bytes.Count > 1 + specBitstream.Length ?
                bytes.Skip(1 + specBitstream.Length) : PiccoloProtocolExtensions.EmptyByteArray;

            return specBitstream;

        }

        #endregion
    }
}
