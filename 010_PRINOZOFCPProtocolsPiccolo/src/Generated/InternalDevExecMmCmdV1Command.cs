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
    /// Triggers the MM command execution
    /// </summary>
    internal class InternalDevExecMmCmdV1Command : IInternalDevExecMmCmdV1Command, IIsSupportedCommand
    {
        // Data members
        #region private data members
        private readonly bool _isProgrammingLockRequired = false;
        /// <summary>
        /// Only used by ExecuteCommandAsync; it is not checked for null.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;    // Component that actually executes the command (will implement Dispatch() or QueryDispatch())
        private readonly ICategorizedLogger _logger; //! System logger
        #endregion    // private data members

        /// <summary>
        /// Id of the Capability bit indicating if the command is supported
        /// </summary>
        public const int CapabilityBitIndex = 27;

        /// <summary>
        /// Returns true if this command is supported by the server
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor for InternalDevExecMmCmdV1Command
        /// </summary>
        /// <param name="commandProcessor">Implementation where the command is being executed (will implement Dispatch() or QueryDispatch())</param>
        /// <param name="capabilities">Server capabilities</param>
        /// <param name="logger">System logger</param>
        public InternalDevExecMmCmdV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability bit 27 decides support once, at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes a InternalDevExecMmCmdV1 command with the command processor passed into the constructor
        /// </summary>
        public Task ExecMmCmdAsync()
        {
            // CreateCommand throws for an unsupported command before anything is logged.
            var iPiccoloCommand = CreateCommand();
            _logger?.Debug("Executing DevExecMmCmdV1()");
            return _commandProcessor.ExecuteCommandAsync(iPiccoloCommand);
        }

        /// <summary>
        /// Creates an InternalDevExecMmCmdV1Command that can be sent by itself or as part of a multi-command piccolo packet
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating DevExecMmCmdV1()");
            // The command has no response payload, so it uses the null-response command type.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// EventGroupIds ID
        /// </summary>
        public static byte ServiceId { get; } = ((byte)2);

        /// <summary>
        /// EnsEventGroupIds ID
        /// </summary>
        public static byte CmdId { get; } = ((byte)27);

        /// <summary>
        /// returns the  packed bytes in the appropriate structure
        /// </summary>
        #region marshalling DevExecMmCmdV1Command
        public static IReadOnlyList<byte> ToBytes()
        {
            // The frame is a single cmdId byte, and it must equal CmdId 27.
            return new List<byte>
            {
                (byte)27,    // cmdId gets packed
            };
        }

        // DevExecMmCmdV1Command
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The count is not checked, so an empty segment makes the read go out of range.
            if (bytes.Array[bytes.Offset + 0] != CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }    // cmdId
            // The frame is 1 byte; anything after it is returned.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        #endregion    // marshalling DevExecMmCmdV1Command
    }
    #endregion    // Command Implementation

}    // namespace PRINOZO.FCP.Protocols.Piccolo.Generated
