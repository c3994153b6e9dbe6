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
    /// Sys.SetSubsystemV1 command
    /// </summary>
    internal class SysSetSubsystemV1Command : ISysSetSubsystemV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Sys.SetSubsystemV1 command service id
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Sys.SetSubsystemV1 command cmd id
        /// </summary>
        public static byte CmdId { get; } = 16;

        /// <summary>
        /// Sys.SetSubsystemV1 command sub cmd id
        /// </summary>
        public static byte SubcmdId { get; } = 7;

        /// <summary>
        /// Capability bit identification
        /// </summary>
        public const int CapabilityBitIndex = 7;

        /// <summary>
        /// Is the command supported?
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Subsystem changes are sent with the programming lock required.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysSetSubsystemV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Sets the enabled property of non-memory subsystems. The logical game must be disabled, otherwise an error defaults is
        /// returned. On completion of this command, the POST must be rerun to initialize the subsystems to their new state.
        /// </summary>
        /// <param name="subsystem">Identifies the subsystem to enable/disable. Cannot be 'Idle' when disabling (enable = 0). Call Sys.GetSubsystemV1 to get a list of valid subsystem Ids.</param>
        /// <param name="enable">true to enable the specified subsystem, and false to disable it.</param>
	    public System.Threading.Tasks.Task SetSubsystemAsync(SubsystemIdsV1 subsystem, bool enable)
        {
            var command = CreateCommand(subsystem, enable);
            _logger?.Debug($"Executing SysSetSubsystemV1(subsystem: SubsystemIdsV1.{subsystem}, enable: {enable})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        /// <summary>
        /// Sets the enabled property of non-memory subsystems. The logical game must be disabled, otherwise an error defaults is
        /// returned. On completion of this command, the POST must be rerun to initialize the subsystems to their new state.
        /// </summary>
        /// <param name="subsystem">Identifies the subsystem to enable/disable. Cannot be 'Idle' when disabling (enable = 0). Call Sys.GetSubsystemV1 to get a list of valid subsystem Ids.</param>
        /// <param name="enable">true to enable the specified subsystem, and false to disable it.</param>
	    public IPiccoloCommand<INullResponse> CreateCommand(SubsystemIdsV1 subsystem, bool enable)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            // System (0) is refused here; other values, including undefined ones, are passed through
            // unchecked.
            if (subsystem == SubsystemIdsV1.System)
                throw new ArgumentException(FormattableString.Invariant($"{subsystem} is not supported for this command."), nameof(subsystem));
            _logger?.Debug($"Creating SysSetSubsystemV1(subsystem: SubsystemIdsV1.{subsystem}, enable: {enable})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(subsystem, enable), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(SubsystemIdsV1 subsystem, bool enable)
        {
            var result = new List<byte>() { CmdId, SubcmdId };
            // The subsystem id is written as one byte, so its numeric value must stay within 0 to
            // 255.
            result.AddRange(((int)subsystem).ToBigEndianBytes(1));
            byte tempByte = 0;
            if (enable)
                tempByte |= 0x01;
            result.Add(tempByte);
            return result;
        }

        public static (SubsystemIdsV1 subsystem, bool enable) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // The subsystem byte is cast to the enum without checking that it is a defined member.
            var subsystem = bytes.Array[bytes.Offset + 2];
            // This reads the fourth byte without a length check, so the input must hold at least
            // four bytes.
            var enable = (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;
            // Exactly four bytes belong to this message; anything after them is returned as
            // remainingBytes.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
            return ((SubsystemIdsV1)subsystem, enable);
        }
    }
}
