/*
 * Builds, sends and parses the Piccolo frame that writes the rear microphone amplifier gain as a
 * one-byte enum value. WriteRearMicAmpGainAsync gets a command from CreateCommand, which checks
 * support and wraps the bytes from ToBytes, and hands it to the injected command processor.
 * ToBytes and FromBytes share one layout: command 16, sub-command 15, payload length 3, the
 * two-byte id 1419, then the gain byte. Support is fixed at construction by capability bit 15.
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
    internal class SysWriteRearMicAmpGainV1Command : ISysWriteRearMicAmpGainV1Command
    {
        #region consts

        public const int CapabilityBitIndex = 15;

        #endregion consts

        #region static data

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 16;
        public static byte SubcmdId { get; } = 15;
        public static DeviceManufacturingDataIds Id { get; } = DeviceManufacturingDataIds.RearMicAmpGain;

        #endregion static data

        #region IIsSupportedCommand implementation

        public bool IsSupported { get; }

        #endregion IIsSupportedCommand implementation

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired = true;

        public SysWriteRearMicAmpGainV1Command(IPiccoloCommandProcessor commandProcessor, 
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Evaluated once; CreateCommand throws for every call when this is false.
            IsSupported = capabilities.Contains(CapabilityBitIndex); 
        }

        /// <summary>
        /// CreateCommand runs before logging, and the method is not async, so an unsupported device
        /// throws directly from this call and nothing is logged as executing.
        /// </summary>
        public Task WriteRearMicAmpGainAsync(InputSourceAmpGains ampGain)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(ampGain);
            _logger?.Debug($"Executing SysWriteRearMicAmpGainV1(ampGain: InputSourceAmpGains.{ampGain})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }


        /// <exception cref="PiccoloProtocolCommandException">Command not supported</exception>
        public IPiccoloCommand<INullResponse> CreateCommand(InputSourceAmpGains ampGain)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating SysWriteRearMicAmpGainV1(ampGain: InputSourceAmpGains.{ampGain})");
            // No range check is made on ampGain here; whatever enum value is passed is encoded by
            // ToBytes.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(ampGain),true);
        }

        /// <remarks>
        /// Generated from 'sysWriteRearMicAmpGainV1[ ampGain[enum(&lt;anonymous&gt;):byte] ]'
        /// </remarks>
        public static IReadOnlyList<byte> ToBytes(
            InputSourceAmpGains ampGain)
        {
            // Layout: [0]=16 command, [1]=15 sub-command, [2]=payload length, [3..4]=id 1419,
            // [5]=gain, six bytes in all.
            List<byte> bytes = new List<byte>() { 16, 15 };
            // 3 = 2 id bytes + 1 gain byte, the bytes after the three header bytes.
            byte payloadLengthByteIndex = 3;
            bytes.Add(payloadLengthByteIndex); // payload length placeholder

            bytes.AddRange(1419.ToBigEndianBytes(2)); // subCommandId

            // The enum is converted to int and written as a single byte.
            bytes.AddRange(((int)ampGain).ToBigEndianBytes(1));

            return bytes;
        }

        /// <remarks>
        /// Generated from 'sysWriteRearMicAmpGainV1[ ampGain[enum(&lt;anonymous&gt;):byte] ]'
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
            // Payload length excludes indices 0-2; it is used only to find where the remainder
            // starts.
            byte payloadLength = bytes.Array[bytes.Offset + 2];

            //Validate SubcmdId
            if (bytes.GetUInt16(3, true) != 1419)
            {
                throw new PiccoloProtocolCommandException("Unexpected id value");
            }


int ampGain;
            // Six bytes are needed to reach the gain at index 5; a shorter segment decodes as gain
            // 0 instead of throwing.
            if (bytes.Count >= 1 + 4 + 1)
            {
                ampGain = bytes.Array[bytes.Offset + 5];
            }
            else
            {
                ampGain = 0;
            }
// Example: an 8-byte segment with payloadLength 3 has 8 > 6, so its last 2 bytes are returned; a
// 6-byte segment gives the empty array.
remainingBytes = bytes.Count > payloadLength + 3
                ? bytes.Skip(payloadLength + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;
            // Casting an int to an enum does not check that the value is defined, so any byte
            // value comes back as an InputSourceAmpGains.
            return (InputSourceAmpGains)ampGain;
        }
    }
}
