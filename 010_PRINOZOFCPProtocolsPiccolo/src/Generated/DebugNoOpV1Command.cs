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
    /// Issues a command to the firmware to perform no operation.
    /// </summary>
    internal class DebugNoOpV1Command : IDebugNoOpV1Command, IIsSupportedCommand
    {
        // Data members
        #region private data members
        private readonly bool _isProgrammingLockRequired = false;
        /// <summary>
        /// Only used through ExecuteCommandAsync; the constructor stores it without a null check.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;    // Component that actually executes the command (will implement Dispatch() or QueryDispatch())
        private readonly ICategorizedLogger _logger; //! System logger
        #endregion    // private data members

        /// <summary>
        /// Id of the Capability bit indicating if the command is supported
        /// </summary>
        public const int CapabilityBitIndex = 0;

        /// <summary>
        /// Returns true if this command is supported by the server
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor for DebugNoOpV1Command
        /// </summary>
        /// <param name="commandProcessor">Implementation where the command is being executed (will implement Dispatch() or QueryDispatch())</param>
        /// <param name="capabilities">Server capabilities</param>
        /// <param name="logger">System logger</param>
        public DebugNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // The capability set must not be null. The result is fixed once it is set here.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes a DebugNoOpV1 command with the command processor passed into the constructor
        /// </summary>
        public Task NoOpAsync()
        {
            // An unsupported command throws before anything is logged or dispatched.
            var iPiccoloCommand = CreateCommand();
            _logger?.Debug("Executing DebugNoOpV1()");
            return _commandProcessor.ExecuteCommandAsync(iPiccoloCommand);
        }

        /// <summary>
        /// Creates an DebugNoOpV1Command that can be sent by itself or as part of a multi-command piccolo packet
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating DebugNoOpV1()");
            // The command has no response payload, so no decoder is passed. The programming lock
            // is not required.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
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
        public static byte SubcmdId { get; } = ((byte)0);

        /// <summary>
        /// returns the  packed bytes in the appropriate structure
        /// </summary>
        #region marshalling DebugNoOpV1Command
        public static IReadOnlyList<byte> ToBytes()
        {
            // Must match CmdId 23 and SubcmdId 0, which FromBytes checks.
            return new List<byte>
            {
                (byte)23,    // cmdId gets packed
                (byte)0,    // subcmdId gets packed
            };
        }

        // DebugNoOpV1Command
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The count is not checked, so input shorter than 2 bytes makes the reads go out of
            // range.
            if (bytes.Array[bytes.Offset + 0] != CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }    // cmdId
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }// subcmdId
            // Only the 2-byte header is consumed. Any further bytes are left for the next command.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        #endregion    // marshalling DebugNoOpV1Command
    }
    #endregion    // Command Implementation

}    // namespace PRINOZO.FCP.Protocols.Piccolo.Generated
