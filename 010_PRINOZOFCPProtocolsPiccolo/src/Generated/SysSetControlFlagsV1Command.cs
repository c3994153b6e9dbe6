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
    /// Sys.SetControlFlagsV1 command
    /// </summary>
    internal class SysSetControlFlagsV1Command : ISysSetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Sys.SetControlFlagsV1 command service id
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Sys.SetControlFlagsV1 command cmd id
        /// </summary>
        public static byte CmdId { get; } = 16;

        /// <summary>
        /// Sys.SetControlFlagsV1 command sub cmd id
        /// </summary>
        public static byte SubcmdId { get; } = 4;

        /// <summary>
        /// Capability bit identification
        /// </summary>
        public const int CapabilityBitIndex = 4;

        /// <summary>
        /// Is the command supported?
        /// </summary>
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = true;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysSetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability bit 4 selects this variant; V1a and V1b use the same command ids with
            // other capability bits.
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
        ///     Logical game must be disabled before using this command with force=1, otherwise the command will return an error response.
        /// </param>
        public System.Threading.Tasks.Task SetControlFlagsAsync(bool setBitsToOne, SysSetControlFlagsV1ControlFlags controlFlags, byte force = 0)
        {
            var command = CreateCommand(setBitsToOne, controlFlags, force);
            _logger?.Debug($"Executing SysSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: SysSetControlFlagsV1ControlFlags.{controlFlags}, force: {force})");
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
        ///     Logical game must be disabled before using this command with force=1, otherwise the command will return an error response.
        /// </param>
        public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, SysSetControlFlagsV1ControlFlags controlFlags, byte force = 0)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            // The byte parameter already limits force to 0 to 255, so this bound cannot be
            // exceeded.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(force, nameof(force), 0, 255);
            _logger?.Debug($"Creating SysSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: SysSetControlFlagsV1ControlFlags.{controlFlags}, force: {force})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(setBitsToOne, controlFlags, force), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, SysSetControlFlagsV1ControlFlags controlFlags, byte force)
        {
            var result = new List<byte>() { CmdId, SubcmdId };
            // 0x03 declares three field bytes: set/clear, one flag byte and force.
            byte cFInfo = 0x03;
            result.Add(cFInfo);
            byte tempByte = 0;
            if (setBitsToOne)
                tempByte |= 0x01;
            result.Add(tempByte);
            // Control flags take a single byte, so enum values above 255 are truncated by the
            // width.
            result.AddRange(((int)controlFlags).ToBigEndianBytes(1));
            result.AddRange(force.ToBigEndianBytes(1));
            return result;
        }
        public static (byte flags, bool setBitsToOne, SysSetControlFlagsV1ControlFlags controlFlags, byte force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Masking with 15 keeps the declared field count in 0 to 15.
            var flags = (byte)(bytes.Array[bytes.Offset + 2] & 15);
            // Each later field is read only if the message is long enough, otherwise it becomes
            // false or zero.
            var setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;
            var controlFlags = (SysSetControlFlagsV1ControlFlags)(bytes.Count < 5 ? 0 : bytes.Array[bytes.Offset + 4]);
            var force = bytes.Count < 6 ? (byte)0 : bytes.Array[bytes.Offset + 5];
            // With 0x03 the skip is six bytes, matching what ToBytes writes.
            remainingBytes = bytes.Count > flags + 3 ? bytes.Skip(flags + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (flags, setBitsToOne, controlFlags, force);
        }
    }
}
