using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
// ReSharper disable once CheckNamespace
// ReSharper disable once PartialTypeWithSinglePart
// ReSharper disable once RedundantNameQualifier
public static partial class PiccoloProtocolExtensions
{
    // <placeholder for piccolo extension methods>
}

    #region Command Implementation
    /// <summary>
    /// Returns debug status flags
    /// </summary>
    internal class DebugGetStatusV1Command : IDebugGetStatusV1Command, IIsSupportedCommand
    {
        // Data members
        #region private data members
        private readonly bool _isProgrammingLockRequired = false;
        /// <summary>
        /// Only used through ExecuteCommandAsync; the constructor stores whatever is passed without
        /// a null check.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;    // Component that actually executes the command (will implement Dispatch() or QueryDispatch())
        private readonly ICategorizedLogger _logger; //! System logger
        #endregion    // private data members

        /// <summary>
        /// Id of the Capability bit indicating if the command is supported
        /// </summary>
        public const int CapabilityBitIndex = 2;

        /// <summary>
        /// Returns true if this command is supported by the server
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor for DebugGetStatusV1Command
        /// </summary>
        /// <param name="commandProcessor">Implementation where the command is being executed (will implement Dispatch() or QueryDispatch())</param>
        /// <param name="capabilities">Server capabilities</param>
        /// <param name="logger">System logger</param>
        public DebugGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            // The capability set is read once here, so IsSupported never changes for the life of
            // this instance.
            _commandProcessor = commandProcessor;
            _logger = logger;
            // The capability set must not be null; Contains is called on it directly. Bit 2 is
            // looked up as a set member, not as a mask.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes a DebugGetStatusV1 command with the command processor passed into the constructor
        /// </summary>
        public Task<byte> GetStatusAsync()
        {
            // CreateCommand runs first, so an unsupported command throws before anything is logged
            // or dispatched.
            var iPiccoloCommand = CreateCommand();
            _logger?.Debug("Executing DebugGetStatusV1()");
            return _commandProcessor.ExecuteCommandAsync(iPiccoloCommand);
        }

        /// <summary>
        /// Maps the bytes to the response class byte
        /// </summary>
        /// <param name="responseFromAid"></param>
        /// <param name="remainingBytes"></param>
        /// <returns>DebugGetStatusV1Response</returns>
        private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // This is the decoder handed to the command object, so responses are decoded with this
            // instance's logger.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Maps the bytes response from the aid to the DebugGetStatusV1Response class
        /// </summary>
        public static byte DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // An empty segment throws before the length byte at index 0 is read.
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException("responseFromAid", "The aid returned insufficient data in response to DebugGetStatusV1");
            }

            if (responseFromAid.Count < 1) { throw new ArgumentOutOfRangeException("responseFromAid", "Data contains less than the minimum number of bytes for DebugGetStatusV1"); }
            // The first byte is the payload length and does not count itself. For example, bytes
            // [1, 0x05] give length 1 and flags 0x05.
            var responseLength = responseFromAid.Array[responseFromAid.Offset];
            // Extra bytes after the declared payload are allowed; only a short payload throws.
            if (responseFromAid.Count < (responseLength + 1)) { throw new ArgumentOutOfRangeException("responseFromAid", "The aid returned insufficient data for DebugGetStatusV1"); }
            const byte flags1Offset = ((byte) 1);
            // A declared length of 0 leaves no flags byte, and flags then decode as 0 instead of
            // throwing.
            var flags1 = responseFromAid.Count < (flags1Offset + 1) ? ((byte) 0) : responseFromAid.Array[responseFromAid.Offset + flags1Offset];
            logger?.Debug($"Decoded DebugGetStatusV1Response(flags: {flags1})");

            // Bytes beyond the length byte plus the payload are returned for the next decoder. For
            // example, with 4 bytes and length 1, the last 2 bytes are left over. The Math.Max
            // call keeps at least the length byte consumed.
            remainingBytes = responseFromAid.Count > Math.Max(1, responseLength + 1) ? responseFromAid.Skip(Math.Max(1, responseLength + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return flags1;
        }

        /// <summary>
        /// Creates an DebugGetStatusV1Command that can be sent by itself or as part of a multi-command piccolo packet
        /// </summary>
        public IPiccoloCommand<byte> CreateCommand()
        {
            // Support is checked here and not only in GetStatusAsync, so commands built for a
            // multi-command packet are rejected too.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating DebugGetStatusV1()");
            // The service id is cast from a byte to the enum, so the value 2 must match a
            // PiccoloServiceType member.
            return new ExtendedPacketizationPiccoloCommand<byte>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// EventGroupIds ID
        /// </summary>
        public static byte ServiceId { get; } = ((byte)2);

        /// <summary>
        /// EnsEventGroupIds ID
        /// </summary>
        public static byte CmdId { get; } = ((byte)23);

        /// <summary>
        /// EnsCmd_DebugCmdIds ID
        /// </summary>
        public static byte SubcmdId { get; } = ((byte)2);

        /// <summary>
        /// returns the  packed bytes in the appropriate structure
        /// </summary>
        #region marshalling DebugGetStatusV1Command
        public static IReadOnlyList<byte> ToBytes()
        {
            // These literals must stay equal to CmdId and SubcmdId, or FromBytes will reject what
            // ToBytes produced.
            return new List<byte>
            {
                (byte)23,    // cmdId gets packed
                (byte)2,    // subcmdId gets packed
            };
        }

        // DebugGetStatusV1Command
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The count is not checked first, so fewer than 2 bytes make the index reads go out of
            // range.
            if (bytes.Array[bytes.Offset + 0] != CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }    // cmdId
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }// subcmdId
            // The header is a fixed 2 bytes with no payload. Anything after it is returned as the
            // remaining bytes.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        #endregion    // marshalling DebugGetStatusV1Command
    }
    #endregion    // Command Implementation

}    // namespace PRINOZO.FCP.Protocols.Piccolo.Generated
