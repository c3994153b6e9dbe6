/*
 * Builds the capability-9 variant of the RIC set-control-flags request. It uses the same service
 * 2, command byte 22 and subcommand 4 as RicSetControlFlagsV1Command, but carries a two-byte
 * big-endian flag field and no force byte. Support is fixed in the constructor from the capability
 * set, and CreateCommand throws when index 9 is absent. SetControlFlagsAsync sends the encoded
 * payload through the command processor with the programming lock required and no typed reply.
 * FromBytes reads back what ToBytes writes.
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
    internal class RicSetControlFlagsV1aCommand : IRicSetControlFlagsV1aCommand, IIsSupportedCommand
    {

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 22;

        public static byte SubcmdId { get; } = 4;

        /// <summary>
        /// Index 9 rather than 4 selects this variant. A device advertising only index 4 cannot use
        /// it, even though the wire identifiers match.
        /// </summary>
        public const int CapabilityBitIndex = 9;

        private readonly bool _isProgrammingLockRequired = true;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }
        public RicSetControlFlagsV1aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Asynchronously executes the command/response RicSetControlFlagsV1a
        /// </summary>
        public Task SetControlFlagsAsync(bool setBitsToOne, RicSetControlFlagsV1aControlFlags controlFlags)
        {
            var command = CreateCommand(setBitsToOne, controlFlags);
            (_logger)?.Debug($"Executing RicSetControlFlagsV1a(setBitsToOne: {setBitsToOne}, controlFlags: RicSetControlFlagsV1aControlFlags.{controlFlags})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        ///  Create the command for RicSetControlFlagsV1a. If the command is not supported, this 
        ///  method will throw an exception.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, RicSetControlFlagsV1aControlFlags controlFlags)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            (_logger)?.Debug($"Creating RicSetControlFlagsV1a(setBitsToOne: {setBitsToOne}, controlFlags: RicSetControlFlagsV1aControlFlags.{controlFlags})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType)ServiceId, ToBytes(setBitsToOne, controlFlags), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, RicSetControlFlagsV1aControlFlags controlFlags)
        {
            // The layout is [22, 4, 3, mode, flagsHigh, flagsLow]. For example, setBitsToOne false
            // and a flags value of 0x0102 give [22, 4, 3, 0, 1, 2].
            var bytes = new List<byte>(){ 22, 4 };
            var length = (byte)3;
            bytes.Add(length);
            byte helper1 = 0;
            // setBitsToOne sets bit 0 of the mode byte; the other bits stay 0.
            if (setBitsToOne)
                helper1 = (byte)(helper1 | 1);
            bytes.Add(helper1);
            bytes.AddRange(IntExtensions.ToBigEndianBytes((int)controlFlags, 2));
            return bytes;
        }

        public static (byte Length, bool SetBitsToOne, RicSetControlFlagsV1aControlFlags ControlFlags) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != 4)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            // Only the low four bits of the third byte give the length, as in the one-byte
            // variant.
            var length = (byte)(bytes.Array[bytes.Offset + 2] & 0xf);
            var setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 1) != 0;
            // The two flag bytes are read only when both are present, meaning six bytes or more.
            // Otherwise the flags decode as 0.
            var helper1 = bytes.Count >= 6 ? (int)ReadOnlyListExtensions.GetUInt16(bytes, 4, true) : 0;
            RicSetControlFlagsV1aControlFlags controlFlags = (RicSetControlFlagsV1aControlFlags)helper1;
            // With length 3 the payload ends at index 5, and anything after it is returned as
            // remainingBytes.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, setBitsToOne, controlFlags);
        }
    }
}
