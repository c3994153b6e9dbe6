/*
 * Builds and parses the wire form of a reboot request and hands it to the command processor. The
 * constructor checks the capability set once to decide whether the command is supported.
 * RebootAsync goes through CreateCommand, which refuses unsupported commands and wraps the ToBytes
 * output in a packet with no response decoder; the processor then executes that packet. ToBytes
 * and FromBytes mirror each other: two id bytes, a version byte, then one byte each for boot type
 * and partition.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System.Collections.Concurrent;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    internal class InternalSysRebootV1Command : IInternalSysRebootV1Command, IIsSupportedCommand {
        /// <summary>
        /// The constructor looks for this index in the capability set; IsSupported is fixed from
        /// that single lookup.
        /// </summary>
        public const int CapabilityBitIndex = 10;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public InternalSysRebootV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// The method is not async, so an unsupported-command exception from CreateCommand is
        /// thrown at the call itself. It does not travel in the returned task, and the execute log
        /// line is skipped.
        /// </summary>
        public Task RebootAsync(SysRebootV1BootType bootType, RebootPartitionsV1 partition) {
            IPiccoloCommand<INullResponse> command = CreateCommand(bootType, partition);
            _logger?.Debug($"Executing SysRebootV1(bootType: SysRebootV1BootType.{bootType}, partition: RebootPartitionsV1.{partition})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        public IPiccoloCommand<INullResponse> CreateCommand(SysRebootV1BootType bootType, RebootPartitionsV1 partition) {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating SysRebootV1(bootType: SysRebootV1BootType.{bootType}, partition: RebootPartitionsV1.{partition})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(bootType, partition), _isProgrammingLockRequired);
        }
        public static IReadOnlyList<byte> ToBytes(SysRebootV1BootType bootType, RebootPartitionsV1 partition) {
            var bytes = new List<byte> { CmdId, SubcmdId };
            // The version byte equals the number of payload bytes that follow (two here).
            // FromBytes uses it to find where the request ends.
            byte subcmdVersion = 2;
            bytes.Add(subcmdVersion);
            bytes.AddRange(((int)bootType).ToBigEndianBytes(1));
            bytes.AddRange(((int)partition).ToBigEndianBytes(1));
            return bytes;
        }
        public static (byte subcmdVersion, SysRebootV1BootType bootType, RebootPartitionsV1 partition) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var subcmdVersion = bytes.Array[bytes.Offset + 2];
            // A missing trailing byte decodes as 0 instead of throwing; only the three header
            // bytes are read unconditionally.
            var bootType = (SysRebootV1BootType)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0);
            var partition = (RebootPartitionsV1)(bytes.Count >= 5 ? bytes.Array[bytes.Offset + 4] : 0);
            // Skips the three header bytes plus as many payload bytes as the version byte gives.
            // For example, version 2 with 7 bytes in hand leaves the last 2 as the remainder,
            // while 5 or fewer bytes give the shared empty array.
            remainingBytes = bytes.Count > subcmdVersion + 3 ? bytes.Skip(subcmdVersion + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (subcmdVersion, bootType, partition);
        }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0xa;
    }
}
