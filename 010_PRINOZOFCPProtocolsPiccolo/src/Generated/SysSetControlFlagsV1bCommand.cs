using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

// Generated code; do not modify. 
// Instead, modify the command interface file and run protocol_builder .\generation-definition.cs
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Sys.SetControlFlagsV1b command
    /// </summary>
    internal class SysSetControlFlagsV1bCommand : ISysSetControlFlagsV1bCommand, IIsSupportedCommand
    {
        /// <summary>
        /// Sys.SetControlFlagsV1b command service id
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Sys.SetControlFlagsV1b command cmd id
        /// </summary>
        public static byte CmdId { get; } = 16;

        /// <summary>
        /// Sys.SetControlFlagsV1b command sub cmd id
        /// </summary>
        public static byte SubcmdId { get; } = 4;

        /// <summary>
        /// Capability bit identification
        /// </summary>
        public const int CapabilityBitIndex = 36;

        /// <summary>
        /// Is the command supported?
        /// </summary>
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysSetControlFlagsV1bCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability bit 36 selects this two-byte layout; it shares CmdId 16 and SubcmdId 4
            // with the V1 and V1a commands.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Changes static control flag bits.
        /// </summary>
        /// <param name="setBitsToOne">
        ///     If set, the requested bits are set. Otherwise, the requested bits are cleared.
        ///     
        ///     Note: Only the 'Receipt printing allowed' flag will get modified by this command.
        /// </param>
        /// <param name="controlFlags">Flags value that indicates which control bits get changed.</param>
        public System.Threading.Tasks.Task SetControlFlagsAsync(bool setBitsToOne, SysSetControlFlagsV1bControlFlags controlFlags)
        {
            var command = CreateCommand(setBitsToOne, controlFlags);
            _logger?.Debug($"Executing SysSetControlFlagsV1b(setBitsToOne: {setBitsToOne}, controlFlags: SysSetControlFlagsV1bControlFlags.{controlFlags})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        /// <summary>
        /// Changes static control flag bits.
        /// </summary>
        /// <param name="setBitsToOne">
        ///     If set, the requested bits are set. Otherwise, the requested bits are cleared.
        ///     
        ///     Note: Only the 'Receipt printing allowed' flag will get modified by this command.
        /// </param>
        /// <param name="controlFlags">Flags value that indicates which control bits get changed.</param>
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, SysSetControlFlagsV1bControlFlags controlFlags)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating SysSetControlFlagsV1b(setBitsToOne: {setBitsToOne}, controlFlags: SysSetControlFlagsV1bControlFlags.{controlFlags})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(setBitsToOne, controlFlags), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, SysSetControlFlagsV1bControlFlags controlFlags)
        {
            var result = new List<byte>() { CmdId, SubcmdId };
            // 0x03 here counts the set/clear byte and the two flag bytes.
            byte cFInfo = 0x03;
            result.Add(cFInfo);
            byte tempByte = 0;
            if (setBitsToOne)
                tempByte |= 0x01;
            result.Add(tempByte);
            // This variant sends control flags as two big-endian bytes, six message bytes in all.
            result.AddRange(((int)controlFlags).ToBigEndianBytes(2));
            return result;
        }
        public static (byte flags, bool setBitsToOne, SysSetControlFlagsV1bControlFlags controlFlags) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // The low four bits of the third byte give how many field bytes follow it.
            var flags = (byte)(bytes.Array[bytes.Offset + 2] & 15);
            var setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;
            // Flags are read big-endian from offsets 4 and 5 and only when six bytes are present;
            // otherwise they decode as zero.
            var controlFlags = (SysSetControlFlagsV1bControlFlags)(bytes.Count < 6 ? 0 : ((IReadOnlyList<byte>)bytes).GetUInt16(4, true));
            // Remaining bytes start after flags + 3; for 0x03 that is offset 6.
            remainingBytes = bytes.Count > flags + 3 ? bytes.Skip(flags + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (flags, setBitsToOne, controlFlags);
        }
    }
}
