using PRINOZO.Common.Logging;
#nullable enable
#pragma warning disable 1587
/// <summary>
/// Generated using PRINOZO.Common.ComponentFramework.CodeGen tool
/// Version: 9.2.37-pre-g02ba44778b
/// Changes to this file may cause incorrect behavior and will be lost if the code is regenerated.
/// </summary>
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    /// <summary>
    /// Command that ends a running script; it has no capability or version gate, so it can always
    /// be created.
    /// </summary>
    internal class InternalScriptEndV1Command : IInternalScriptEndV1Command
    {
        /// <summary>The service number that identifies a specific service.</summary>
        public static byte ServiceId { get; } = 240;

        /// <summary>
        /// Command id 0 under service 240, the same service used by the script restore commands.
        /// </summary>
        public static byte CmdId { get; } = 0;

        private readonly bool _isProgrammingLockRequired;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        
        private readonly PRINOZO.Common.Logging.ICategorizedLogger? _logger;

        public InternalScriptEndV1Command(IPiccoloCommandProcessor commandProcessor, PRINOZO.Common.Logging.ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;
        }

        /// <summary>
        /// If script is in progress terminates the execution, otherwise returns INVALID_COMMAND.
        /// </summary>
        public Task EndAsync()
        {
            IPiccoloCommand<INullResponse> command = CreateCommand();
            _logger?.Debug("Executing ScriptEndV1()");

            // Whether the aid rejects the command when no script is running is decided on the
            // device, not in this class.
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Create a command object for ScriptEndV1()
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            _logger?.Debug("Creating ScriptEndV1()");

            // Create command object

            var command = new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);

            return command;
        }

        /// <summary>
        /// Convert ScriptEndV1 command parameters to byte collection
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            List<byte> bytesList = new List<byte>
            {
                // convert property cmdId to bytes
                CmdId,

            };

            // The frame is one byte, the command id.
            return bytesList;
        }

        /// <summary>
        /// Convert bytes data to ScriptEndV1 command parameters
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException($@"Unexpected cmdId value");
            }

            // Everything after the single id byte is left for the caller.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
#pragma warning restore 1587
