/*
 * Builds, sends and parses the Afs open-file command, which carries a 24-bit file spec and an open
 * mode. The constructor fixes IsSupported once from the capability set. OpenFileAsync calls
 * CreateCommand, which checks support and the spec range, then wraps ToBytes output in a
 * packetized command with no response payload for the command processor to run. FromBytes reverses
 * ToBytes for an incoming byte segment and hands back the bytes after this command so the caller
 * can keep parsing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Service: Afs - Service ID: 2 - Version: 1
    /// Class:   AfsOpenFileV1Command - CmdId: 42 - DF:OpenFileV1(uint24 filespec, AfsOpenModesV1 mode):Empty
    /// </summary>
    internal partial class AfsOpenFileV1Command : IAfsOpenFileV1Command, IIsSupportedCommand
    {
        #region Constructing

        public bool IsSupported { get; }

        /// <summary>
        /// Passed to every command this class creates, so each open-file request asks for the
        /// programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        
        public AfsOpenFileV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Bit index 10 is fixed in the other part of this class; if it is absent,
            // CreateCommand throws before building any bytes.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion
        #region Methods
        public Task OpenFileAsync(uint filespec, AfsOpenModesV1 mode)
        {
            var command = CreateCommand(filespec, mode);
            _logger?.Debug($"Executing AfsOpenFileV1(filespec: {filespec}, mode: AfsOpenModesV1.{mode})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        public IPiccoloCommand<INullResponse> CreateCommand(uint filespec, AfsOpenModesV1 mode)
        {
            // Checked on every call, not just at construction, so a command is never built for a
            // device that lacks the capability.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // Limits filespec to the 24 bits ToBytes writes; a larger value throws instead of
            // losing its top byte.
            filespec.ThrowIfOutOfBounds(nameof(filespec),0, 0x00FFFFFF);

            _logger?.Debug($"Creating AfsOpenFileV1(filespec: {filespec}, mode: AfsOpenModesV1.{mode})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(filespec, mode), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(uint filespec, AfsOpenModesV1 mode)
        {
            var result = new List<byte> { CmdId };
            // The format byte goes right after the command id; FromBytes reads its low four bits
            // back as the payload length.
            byte commandFormatVersion = 4;
            result.Add(commandFormatVersion);
            // Example: filespec 0x000105 with mode value 2 gives 2A 04 00 01 05 02.
            result.AddRange(filespec.ToBigEndianBytes(3));
            result.AddRange(((int)mode).ToBigEndianBytes(1));
            return result;
        }

        public static (byte cmdId, uint filespec, AfsOpenModesV1 mode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            // Named cmdId but holds the low nibble of the second byte, 4 for bytes made by
            // ToBytes, and is used below as the number of payload bytes.
            var cmdId = (byte)(bytes.Array[bytes.Offset+1]&0x0F);
            // Short input yields 0 rather than throwing: fewer than 5 bytes gives a filespec of 0,
            // and fewer than 6 gives a mode of 0.
            var filespec = bytes.Count < 5 ? 0 : new ReadOnlyCollection<byte>(bytes).GetUInt24(2);
            var mode = bytes.Count >= 6 ? (AfsOpenModesV1)bytes.Array[bytes.Offset+5] : 0;
            // Skips the two header bytes plus cmdId payload bytes, so 4 skips 6; if nothing
            // follows, the shared empty array is returned.
            remainingBytes = bytes.Count > (cmdId + 2) ? bytes.Skip(cmdId + 2) : PiccoloProtocolExtensions.EmptyByteArray;
            return (cmdId, filespec, mode);
        }
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x2A;
        
        #endregion
    }
}
