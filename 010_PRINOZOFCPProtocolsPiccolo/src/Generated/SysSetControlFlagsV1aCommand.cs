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
    /// Sys.SetControlFlagsV1a command
    /// </summary>
    internal class SysSetControlFlagsV1aCommand : ISysSetControlFlagsV1aCommand, IIsSupportedCommand
    {
        /// <summary>
        /// Sys.SetControlFlagsV1a command service id
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Sys.SetControlFlagsV1a command cmd id
        /// </summary>
        public static byte CmdId { get; } = 16;

        /// <summary>
        /// Sys.SetControlFlagsV1a command sub cmd id
        /// </summary>
        public static byte SubcmdId { get; } = 4;

        /// <summary>
        /// Capability bit identification
        /// </summary>
        public const int CapabilityBitIndex = 33;

        /// <summary>
        /// Is the command supported?
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Unlike boot partition and date-time, this command is sent with the programming lock
        /// required.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysSetControlFlagsV1aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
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
        /// <param name="force">
        ///     0 = do not override safety.
        ///     1 = override safety to cancel non-idle operation prior to changing system control flags
        ///     
        ///     Logical game must be disabled before use and otherwise the command will return an error response.
        /// </param>
        public System.Threading.Tasks.Task SetControlFlagsAsync(bool setBitsToOne, SysSetControlFlagsV1aControlFlags controlFlags, byte force = 0)
        {
            var command = CreateCommand(setBitsToOne, controlFlags, force);
            _logger?.Debug($"Executing SysSetControlFlagsV1a(setBitsToOne: {setBitsToOne}, controlFlags: SysSetControlFlagsV1aControlFlags.{controlFlags}, force: {force})");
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
        /// <param name="force">
        ///     0 = do not override safety.
        ///     1 = override safety to cancel non-idle operation prior to changing system control flags
        ///     
        ///     Logical game must be disabled before use and otherwise the command will return an error response.
        /// </param>
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, SysSetControlFlagsV1aControlFlags controlFlags, byte force = 0)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            // The range 0 to 255 covers every byte, so this check never fails for this type.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(force, nameof(force), 0, 255);
            _logger?.Debug($"Creating SysSetControlFlagsV1a(setBitsToOne: {setBitsToOne}, controlFlags: SysSetControlFlagsV1aControlFlags.{controlFlags}, force: {force})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(setBitsToOne, controlFlags, force), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, SysSetControlFlagsV1aControlFlags controlFlags, byte force)
        {
            var result = new List<byte>() { CmdId, SubcmdId };
            // 0x03 declares three field bytes after it: the set/clear byte, the control flags and
            // force.
            byte cFInfo = 0x03;
            result.Add(cFInfo);
            byte tempByte = 0;
            if (setBitsToOne)
                tempByte |= 0x01;
            result.Add(tempByte);
            // Control flags are sent as one byte, so only the low eight bits of the enum value
            // reach the device.
            result.AddRange(((int)controlFlags).ToBigEndianBytes(1));
            result.AddRange(force.ToBigEndianBytes(1));
            return result;
        }
        public static (byte flags, bool setBitsToOne, SysSetControlFlagsV1aControlFlags controlFlags, byte force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // The low four bits of the third byte give how many field bytes follow it.
            var flags = (byte)(bytes.Array[bytes.Offset + 2] & 15);
            // Fields missing from a short message fall back to false or zero instead of throwing.
            var setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;
            var controlFlags = (SysSetControlFlagsV1aControlFlags)(bytes.Count < 5 ? 0 : bytes.Array[bytes.Offset + 4]);
            var force = bytes.Count < 6 ? (byte)0 : bytes.Array[bytes.Offset + 5];
            // The skip uses the declared field count plus the three header bytes; with 0x03 that
            // is six bytes.
            remainingBytes = bytes.Count > flags + 3 ? bytes.Skip(flags + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (flags, setBitsToOne, controlFlags, force);
        }
    }
}
