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
    /// Fee, set or clear control bits. 
    /// </summary>
    internal class DebugSetControlFlagsV1Command : IDebugSetControlFlagsV1Command, IIsSupportedCommand
    {
        // Data members
        #region private data members
        private readonly IPiccoloCommandProcessor _commandProcessor;    // Component that actually executes the command (will implement Dispatch() or QueryDispatch())
        /// <summary>
        /// The logger may be null; every call goes through ?. so logging is optional.
        /// </summary>
        private readonly ICategorizedLogger _logger; //! System logger
        /// <summary>
        /// This is the only command here that asks for the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        #endregion    // private data members

        /// <summary>
        /// Id of the Capability bit indicating if the command is supported
        /// </summary>
        public const int CapabilityBitIndex = 4;

        /// <summary>
        /// Returns true if this command is supported by the server
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor for DebugSetControlFlagsV1Command
        /// </summary>
        /// <param name="commandProcessor">Implementation where the command is being executed (will implement Dispatch() or QueryDispatch())</param>
        /// <param name="capabilities">Server capabilities</param>
        /// <param name="logger">System logger</param>
        public DebugSetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability bit 4 decides support for the life of this instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes a DebugSetControlFlagsV1 command with the command processor passed into the constructor
        /// </summary>
        public Task SetControlFlagsAsync(bool setBitsToOne, byte inhibit = 0, byte force = 0)
        {
            // Building the command runs the support check and the bounds checks before anything is
            // logged.
            var iPiccoloCommand = CreateCommand(setBitsToOne, inhibit, force);
            _logger?.Debug($"Executing DebugSetControlFlagsV1(setBitsToOne: {setBitsToOne}, inhibit: {inhibit}, force: {force})");
            return _commandProcessor.ExecuteCommandAsync(iPiccoloCommand);
        }

        /// <summary>
        /// Creates an DebugSetControlFlagsV1Command that can be sent by itself or as part of a multi-command piccolo packet
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, byte inhibit = 0, byte force = 0)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // The range 0 to 255 covers every byte value, so these checks cannot fail.
            inhibit.ThrowIfOutOfBounds("inhibit", ((byte)0), ((byte)255));
            force.ThrowIfOutOfBounds("force", ((byte)0), ((byte)255));
            _logger?.Debug($"Creating DebugSetControlFlagsV1(setBitsToOne: {setBitsToOne}, inhibit: {inhibit}, force: {force})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(setBitsToOne, inhibit, force), _isProgrammingLockRequired);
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
        public static byte SubcmdId { get; } = ((byte)4);

        /// <summary>
        /// returns the  packed bytes in the appropriate structure
        /// </summary>
        #region marshalling DebugSetControlFlagsV1Command
        public static IReadOnlyList<byte> ToBytes(
            bool setBitsToOne,
            byte inhibit,
            byte force
        )
        {
            // Layout: cmdId, subcmdId, length, bitfield, inhibit, force. That is 6 bytes, and the
            // length counts the last 3.
            var stream = new List<byte>
            {
                (byte)23,    // cmdId gets packed
                (byte)4,    // subcmdId gets packed
            };

            var length = ((byte)3);
            stream.Add(length);    // length field
            var bitfield = ((byte)0);
            if (setBitsToOne)
            {
                // Only bit 0 carries setBitsToOne. The other bits in this byte are always zero.
                bitfield |= ((byte)(1 << 0));
            }
            stream.Add(bitfield);   //  bitfield encodes setBitsToOne
            // Each value is written as a single byte, so byte order has no effect here.
            stream.AddRange(inhibit.ToBigEndianBytes(1));    // inhibit gets packed
            stream.AddRange(force.ToBigEndianBytes(1));    // force gets packed
            return stream;
        }

        // DebugSetControlFlagsV1Command
        public static (byte length, bool setBitsToOne, byte inhibit, byte force) FromBytes(
            ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }    // cmdId
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }// subcmdId
            // Only the low 4 bits of the length byte are used, so a length above 15 is read modulo
            // 16.
            var length = (byte)((bytes.Array[bytes.Offset + 2] >> 0) & 0xF);
            // Missing trailing fields decode as false or 0, so a frame cut short still parses.
            var setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;
            var inhibit = bytes.Count < 5 ? ((byte)(0)) : bytes.Array[bytes.Offset + 4];
            var force = bytes.Count < 6 ? ((byte)(0)) : bytes.Array[bytes.Offset + 5];

            // The frame is 3 header bytes plus the payload. For example, with length 3 and 8
            // bytes, 2 bytes are left over.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, setBitsToOne, inhibit, force);
        }
        #endregion    // marshalling DebugSetControlFlagsV1Command

    }
    #endregion    // Command Implementation

}    // namespace PRINOZO.FCP.Protocols.Piccolo.Generated
