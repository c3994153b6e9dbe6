/*
 * Builds the request that reads a MAC address of a chosen type and decodes the reply as six raw
 * bytes. Support is decided once in the constructor from the capability set. ReadMacAddressAsync
 * checks it through CreateCommand, encodes the request with ToBytes and hands the command, with
 * ResponseDecoder attached, to the command processor. Unlike the statistics commands, neither the
 * request nor the reply has a length byte. FromBytes parses a request back from its three-byte
 * form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfReadMacAddressV1Command : IRfReadMacAddressV1Command, IIsSupportedCommand
    {
        
        /// <summary>
        /// IsSupported is true only when the capability set contains 7.
        /// </summary>
        public const int CapabilityBitIndex = 7;
        /// <summary>
        /// Passed unchanged into every command this class creates.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        public RfReadMacAddressV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// CreateCommand runs synchronously, so an unsupported command throws before any task is
        /// returned.
        /// </summary>
        public System.Threading.Tasks.Task<byte[]> ReadMacAddressAsync(RfMacAddressTypesV1 type)
        {
            var command = this.CreateCommand(type);
            _logger?.Debug($"Executing RfReadMacAddressV1(type: RfMacAddressTypesV1.{type})");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }
        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// The reply is a fixed six-byte value with no length prefix. For example, with 8 bytes the
        /// first 6 are returned and the other 2 become the remainder. Fewer than 6 bytes throws.
        /// </summary>
        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 6)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to RfReadMacAddressV1");
            }
            if (responseFromAid.Count < 6) {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for RfReadMacAddressV1");
            }
            // ToArray gives the caller a new array, separate from the buffer the reply arrived in.
            var data = responseFromAid.TakeRange(0, 6).ToArray();
            if (data.Length < 6) {
                throw new ArgumentOutOfRangeException("data", System.FormattableString.Invariant($"Bytes count is less than expected array length 6."));
            }
            logger?.Debug($"Decoded RfReadMacAddressV1Response(data: {data.ToHexString(" ")})");
            remainingBytes = responseFromAid.Count > 6 ? responseFromAid.Skip(6) : PiccoloProtocolExtensions.EmptyByteArray;
            return data;
        }
        public IPiccoloCommand<byte[]> CreateCommand(RfMacAddressTypesV1 type)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }
            _logger?.Debug($"Creating RfReadMacAddressV1(type: RfMacAddressTypesV1.{type})");
            return new ExtendedPacketizationPiccoloCommand<byte[]>((PiccoloServiceType)ServiceId, ToBytes(type), this._isProgrammingLockRequired, this.ResponseDecoder);
        }

        /// <summary>
        /// The request is cmd 19, sub-cmd 7, then the type as one byte. There is no length byte,
        /// unlike the statistics commands.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(RfMacAddressTypesV1 type)
        {
            var byteArrayInternal = new List<byte>() { 19, 7 };
            byteArrayInternal.AddRange(((int)(type)).ToBigEndianBytes((int)1));
            return byteArrayInternal;
        }
        /// <summary>
        /// Parses a request in the ToBytes layout. For [19, 7, t, x], the type is t and the
        /// remainder starts at x (offset 3).
        /// </summary>
        public static RfMacAddressTypesV1 FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value", null);
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value", null);
            var macAddressTypes = bytes.Array[bytes.Offset + 2];
            remainingBytes = (bytes.Count > 3) ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (RfMacAddressTypesV1)macAddressTypes;
        }

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 19;

        public static byte SubcmdId { get; } = 7;
    }
}
