/*
 * Builds, sends and parses the Sys.SetBootPartitionV1 command, which selects the device's boot
 * partition. The constructor records once whether the device advertises capability bit 14.
 * CreateCommand rejects the call when that bit is missing or the partition is not a defined enum
 * value. It then wraps the ToBytes payload in a packet that expects no response data, with the
 * programming-lock flag off. SetBootPartitionAsync builds through CreateCommand and hands the
 * packet to the processor. FromBytes reverses ToBytes over the three-byte payload of cmd id,
 * subcmd id and partition.
 */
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
    /// Sys.SetBootPartitionV1 command
    /// </summary>
    internal class SysSetBootPartitionV1Command : ISysSetBootPartitionV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Sys.SetBootPartitionV1 command service id
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Sys.SetBootPartitionV1 command cmd id
        /// </summary>
        public static byte CmdId { get; } = 16;

        /// <summary>
        /// Sys.SetBootPartitionV1 command sub cmd id
        /// </summary>
        public static byte SubcmdId { get; } = 14;

        /// <summary>
        /// Capability bit identification
        /// </summary>
        public const int CapabilityBitIndex = 14;

        /// <summary>
        /// Is the command supported?
        /// </summary>
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired = false;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysSetBootPartitionV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Only the result of the lookup is kept, so later changes to the capability set are
            // not seen by this instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Sets the device's boot partition.
        /// </summary>
        /// <param name="bootPartition">Partition to set as the boot partition.</param>
        public System.Threading.Tasks.Task SetBootPartitionAsync(SetBootPartitionV1 bootPartition)
        {
            // CreateCommand runs before the "Executing" log line, so an unsupported or invalid
            // call throws before anything is logged or sent.
            var command = CreateCommand(bootPartition);
            _logger?.Debug($"Executing SysSetBootPartitionV1(bootPartition: SetBootPartitionV1.{bootPartition})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        /// <summary>
        /// Sets the device's boot partition.
        /// </summary>
        /// <param name="bootPartition">Partition to set as the boot partition.</param>
        public IPiccoloCommand<INullResponse> CreateCommand(SetBootPartitionV1 bootPartition)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            // Without this check, any integer cast to the enum would be accepted and written into
            // the payload byte.
            if (!Enum.IsDefined(typeof(SetBootPartitionV1), bootPartition))
                throw new ArgumentException(FormattableString.Invariant($"Unsupported enum value {bootPartition}"), nameof(bootPartition));
            _logger?.Debug($"Creating SysSetBootPartitionV1(bootPartition: SetBootPartitionV1.{bootPartition})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(bootPartition), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Performs no validation itself, so callers that bypass CreateCommand can encode any enum
        /// value.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(SetBootPartitionV1 bootPartition)
        {
            var result = new List<byte>() { CmdId, SubcmdId };
            // The partition is written as a single byte; a partition value of 1 gives the payload
            // 16, 14, 1.
            result.AddRange(((int)bootPartition).ToBigEndianBytes(1));
            return result;
        }
        public static SetBootPartitionV1 FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first two bytes must match this command's ids, otherwise the bytes belong to
            // another command and parsing stops with an exception.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // The raw third byte is cast first and checked afterwards, so an undefined value
            // throws rather than being returned.
            var bootPartition = (SetBootPartitionV1)bytes.Array[bytes.Offset + 2];
            if (!Enum.IsDefined(typeof(SetBootPartitionV1), bootPartition))
                throw new ArgumentOutOfRangeException(nameof(bootPartition), FormattableString.Invariant($"Unsupported enum value {bootPartition}"));
            // Bytes after the three-byte payload are handed back for further parsing; with exactly
            // three bytes the shared empty array is returned.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
            return bootPartition;
        }
    }
}
