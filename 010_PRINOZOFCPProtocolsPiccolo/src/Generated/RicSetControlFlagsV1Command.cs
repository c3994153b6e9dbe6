/*
 * Builds the RIC set-control-flags request on service 2 (command byte 22, subcommand 4), in the
 * variant with a one-byte flag field and a trailing force byte. The constructor records support
 * from capability index 4. CreateCommand checks that support, validates force and encodes the
 * arguments with ToBytes. SetControlFlagsAsync then passes the command to the processor, with no
 * typed reply expected. FromBytes parses the same six-byte payload back. The command requires the
 * programming lock, unlike the get-status and no-op requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
#pragma warning disable 618

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RicSetControlFlagsV1Command : IRicSetControlFlagsV1Command, IIsSupportedCommand
    {

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 22;

        /// <summary>
        /// Shares subcommand 4 with RicSetControlFlagsV1aCommand. The two differ in capability
        /// index, flag field width and the force byte.
        /// </summary>
        public static byte SubcmdId { get; } = 4;

        public const int CapabilityBitIndex = 4;

        private readonly bool _isProgrammingLockRequired = true;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }
        public RicSetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Asynchronously executes the command/response RicSetControlFlagsV1
        /// </summary>
        public Task SetControlFlagsAsync(bool setBitsToOne, RicSetControlFlagsV1ControlFlags controlFlags, byte force = 0)
        {
            // CreateCommand performs the support check, so an unsupported device throws before
            // anything is sent.
            var command = CreateCommand(setBitsToOne, controlFlags, force);
            (_logger)?.Debug($"Executing RicSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: RicSetControlFlagsV1ControlFlags.{controlFlags}, force: {force})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        ///  Create the command for RicSetControlFlagsV1. If the command is not supported, this 
        ///  method will throw an exception.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, RicSetControlFlagsV1ControlFlags controlFlags, byte force = 0)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(force, "force", (byte)0, (byte)255);

            (_logger)?.Debug($"Creating RicSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: RicSetControlFlagsV1ControlFlags.{controlFlags}, force: {force})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType)ServiceId, ToBytes(setBitsToOne, controlFlags, force), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, RicSetControlFlagsV1ControlFlags controlFlags, byte force)
        {
            // The layout is [22, 4, 3, mode, flags, force], where the length byte 3 counts the
            // three bytes after it. For example, setBitsToOne true, a flags value of 2 and force 0
            // give [22, 4, 3, 1, 2, 0].
            var bytes = new List<byte>(){ 22, 4 };
            var length = (byte)3;
            bytes.Add(length);
            byte helper1 = 0;
            // setBitsToOne sets bit 0 of the mode byte; the other bits stay 0.
            if (setBitsToOne)
                helper1 = (byte)(helper1 | 1);
            bytes.Add(helper1);
            // The flags enum is written as a single byte here, where the V1a variant writes two.
            bytes.AddRange(IntExtensions.ToBigEndianBytes((int)controlFlags, 1));
            bytes.AddRange(force.ToBigEndianBytes(1));
            return bytes;
        }

        public static (byte Length, bool SetBitsToOne, RicSetControlFlagsV1ControlFlags ControlFlags, byte Force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != 4)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            // Only the low four bits of the third byte are taken as the length, so a length byte
            // of 0x13 reads as 3.
            var length = (byte)(bytes.Array[bytes.Offset + 2] & 0xf);
            // Fields past the end of the segment fall back to false or 0 instead of throwing. Only
            // the first three bytes are required.
            var setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 1) != 0;
            var helper1 = bytes.Count >= 5 ? bytes.Array[bytes.Offset + 4] : 0;
            RicSetControlFlagsV1ControlFlags controlFlags = (RicSetControlFlagsV1ControlFlags)helper1;
            byte force = bytes.Count < 6 ? (byte)0 : bytes.Array[bytes.Offset + 5];
            // Everything after the three header bytes and the length-counted payload is returned.
            // With length 3 and eight bytes, the last two come back.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, setBitsToOne, controlFlags, force);
        }
    }
}
