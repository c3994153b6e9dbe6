/*
 * Wraps the RIC no-op request on service 2 (command byte 22, subcommand 0). It sends a two-byte
 * payload and expects no typed reply. Support is decided in the constructor from capability index
 * 0, and CreateCommand throws when that index is absent, so NoOpAsync fails before anything is
 * sent on an unsupported device. The returned task is the one the command processor gives back for
 * executing the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
#pragma warning disable 618

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RicNoOpV1Command : IRicNoOpV1Command, IIsSupportedCommand
    {

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 22;

        public static byte SubcmdId { get; } = 0;

        public const int CapabilityBitIndex = 0;

        /// <summary>
        /// The no-op is sent without taking the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }
        public RicNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Asynchronously executes the command/response RicNoOpV1
        /// </summary>
        public Task NoOpAsync()
        {
            var command = CreateCommand();
            (_logger)?.Debug($"Executing RicNoOpV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        ///  Create the command for RicNoOpV1. If the command is not supported, this 
        ///  method will throw an exception.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            (_logger)?.Debug($"Creating RicNoOpV1()");

            // Uses the null-response command type, so no decoder is supplied and no result is
            // parsed from the reply.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Command byte 22 and subcommand 0, with no arguments.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>() { 22, 0 };
        }

        /// <summary>
        /// Checks the command byte against CmdId and the subcommand against 0. The segment must
        /// hold at least two bytes, and anything after them is handed back as remainingBytes.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != 0)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
