/*
 * Builds, sends and parses the Piccolo frame that writes the telecoil amplifier gain as a one-byte
 * enum value. WriteTelecoilAmpGainAsync gets a command from CreateCommand, which checks support
 * and wraps the bytes from ToBytes, and hands it to the injected command processor. ToBytes and
 * FromBytes share one layout: command 16, sub-command 15, payload length 3, the two-byte id 1420,
 * then the gain byte. Only the id distinguishes this frame from the rear microphone gain frame.
 */
using System.Collections.Generic;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Linq;

using System.Threading.Tasks;
using System.Threading;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <remarks>
    /// Requires programming lock
    /// </remarks>
    internal class SysWriteTelecoilAmpGainV1Command : ISysWriteTelecoilAmpGainV1Command
    {
        #region consts

        public const int CapabilityBitIndex = 15;

        #endregion consts

        #region static data

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 16;
        public static byte SubcmdId { get; } = 15;
        public static DeviceManufacturingDataIds Id { get; } = DeviceManufacturingDataIds.TelecoilAmpGain;

        #endregion static data

        #region IIsSupportedCommand implementation

        public bool IsSupported { get; }

        #endregion IIsSupportedCommand implementation

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired = true;

        public SysWriteTelecoilAmpGainV1Command(IPiccoloCommandProcessor commandProcessor, 
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Evaluated once from capability bit 15; CreateCommand throws for every call when it
            // is false.
            IsSupported = capabilities.Contains(CapabilityBitIndex); 
        }

        /// <summary>
        /// CreateCommand runs before logging, and the method is not async, so an unsupported device
        /// throws from this call and nothing is logged as executing.
        /// </summary>
        public Task WriteTelecoilAmpGainAsync(InputSourceAmpGains ampGain)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(ampGain);
            _logger?.Debug($"Executing SysWriteTelecoilAmpGainV1(ampGain: InputSourceAmpGains.{ampGain})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }


        /// <exception cref="PiccoloProtocolCommandException">Command not supported</exception>
        public IPiccoloCommand<INullResponse> CreateCommand(InputSourceAmpGains ampGain)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating SysWriteTelecoilAmpGainV1(ampGain: InputSourceAmpGains.{ampGain})");
            // The enum value is not range-checked here; ToBytes encodes whatever is passed.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(ampGain),true);
        }

        /// <remarks>
        /// Generated from 'sysWriteTelecoilAmpGainV1[ ampGain[enum(&lt;anonymous&gt;):byte] ]'
        /// </remarks>
        public static IReadOnlyList<byte> ToBytes(
            InputSourceAmpGains ampGain)
        {
            // Layout: [0]=16 command, [1]=15 sub-command, [2]=payload length, [3..4]=id 1420,
            // [5]=gain, six bytes in all.
            List<byte> bytes = new List<byte>() { 16, 15 };
            // 3 = 2 id bytes + 1 gain byte after the three header bytes.
            byte payloadLengthByteIndex = 3;
            bytes.Add(payloadLengthByteIndex); // payload length placeholder

            bytes.AddRange(1420.ToBigEndianBytes(2)); // subCommandId

            // Written as a single byte from the enum's int value.
            bytes.AddRange(((int)ampGain).ToBigEndianBytes(1));

            return bytes;
        }

        /// <remarks>
        /// Generated from 'sysWriteTelecoilAmpGainV1[ ampGain[enum(&lt;anonymous&gt;):byte] ]'
        /// </remarks><exception cref="PiccoloProtocolCommandException">Unexpected cmdId value</exception><exception cref="PiccoloProtocolCommandException">Unexpected subcmdId value</exception><exception cref="PiccoloProtocolCommandException">Unexpected id value</exception>
        public static InputSourceAmpGains FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Payload length excludes indices 0-2 and only positions the remainder.
            byte payloadLength = bytes.Array[bytes.Offset + 2];

            //Validate SubcmdId
            if (bytes.GetUInt16(3, true) != 1420)
            {
                throw new PiccoloProtocolCommandException("Unexpected id value");
            }


int ampGain;
            // Six bytes are needed to reach index 5; a shorter segment decodes as gain 0 instead
            // of throwing.
            if (bytes.Count >= 1 + 4 + 1)
            {
                ampGain = bytes.Array[bytes.Offset + 5];
            }
            else
            {
                ampGain = 0;
            }
// Example: an 8-byte segment with payloadLength 3 has 8 > 6, so its last 2 bytes are returned;
// exactly 6 bytes gives the empty array.
remainingBytes = bytes.Count > payloadLength + 3
                ? bytes.Skip(payloadLength + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;
            // The cast does not check that the value is a defined member, so any byte value is
            // returned as an InputSourceAmpGains.
            return (InputSourceAmpGains)ampGain;
        }
    }
}
