/*
 * Builds, sends and parses the Piccolo frame that writes the rear microphone decimation filter
 * gain as a signed fixed-point value. WriteRearMicDecimationFilterGainAsync gets a command from
 * CreateCommand, which checks support and the gain range before wrapping the bytes from ToBytes,
 * then passes it to the injected command processor. ToBytes and FromBytes share one layout:
 * command 16, sub-command 15, payload length 4, the two-byte id 1412, then two gain bytes. The
 * same bounds and fixed-point format arguments appear in the range check, the encoder and the
 * decoder, so they must change together.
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
    internal class SysWriteRearMicDecimationFilterGainV1Command : ISysWriteRearMicDecimationFilterGainV1Command
    {
        #region consts

        public const int CapabilityBitIndex = 15;

        #endregion consts

        #region static data

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 16;
        public static byte SubcmdId { get; } = 15;
        public static DeviceManufacturingDataIds Id { get; } = DeviceManufacturingDataIds.RearMicDecimationFilterGain;

        #endregion static data

        #region IIsSupportedCommand implementation

        public bool IsSupported { get; }

        #endregion IIsSupportedCommand implementation

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired = true;

        public SysWriteRearMicDecimationFilterGainV1Command(IPiccoloCommandProcessor commandProcessor, 
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Evaluated once from capability bit 15, the same bit the other write commands here
            // use, except the key command.
            IsSupported = capabilities.Contains(CapabilityBitIndex); 
        }

        /// <summary>
        /// The method is not async, so support and range failures from CreateCommand throw from
        /// this call itself, before the "Executing" line is logged.
        /// </summary>
        public Task WriteRearMicDecimationFilterGainAsync(double filterGain)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(filterGain);
            _logger?.Debug($"Executing SysWriteRearMicDecimationFilterGainV1(filterGain: {filterGain})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }


        /// <exception cref="PiccoloProtocolCommandException">Command not supported</exception>
        public IPiccoloCommand<INullResponse> CreateCommand(double filterGain)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // Rejects values outside -66.25..-0.0625 before encoding; the upper bound is one step
            // below zero in the 4-fraction-bit sfixed(7,4) format, so zero and positive gains are
            // refused.
            filterGain.ThrowIfOutOfBounds("filterGain", -66.25, -0.0625);
            _logger?.Debug($"Creating SysWriteRearMicDecimationFilterGainV1(filterGain: {filterGain})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(filterGain),true);
        }

        /// <remarks>
        /// Generated from 'sysWriteRearMicDecimationFilterGainV1[ filterGain[sfixed(7,4):double] ]'
        /// </remarks>
        public static IReadOnlyList<byte> ToBytes(
            double filterGain)
        {
            // Layout: [0]=16 command, [1]=15 sub-command, [2]=payload length, [3..4]=id 1412,
            // [5..6]=gain, seven bytes in all.
            List<byte> bytes = new List<byte>() { 16, 15 };
            // 4 = 2 id bytes + 2 gain bytes following the three header bytes.
            byte payloadLengthByteIndex = 4;
            bytes.Add(payloadLengthByteIndex); // payload length placeholder

            bytes.AddRange(1412.ToBigEndianBytes(2)); // subCommandId

            uint filterGainU = 0;
            // ToFixedPointBytes converts the gain with the same bounds and format arguments;
            // GetUInt24 reads those bytes back as one integer so the next line can emit exactly
            // two big-endian bytes.
            filterGainU |= PiccoloProtocolExtensions.GetUInt24(filterGain.ToFixedPointBytes(-66.25, -0.0625, true, 7, 4), 0, true);
            bytes.AddRange(filterGainU.ToBigEndianBytes(2));

            return bytes;
        }

        /// <remarks>
        /// Generated from 'sysWriteRearMicDecimationFilterGainV1[ filterGain[sfixed(7,4):double] ]'
        /// </remarks><exception cref="PiccoloProtocolCommandException">Unexpected cmdId value</exception><exception cref="PiccoloProtocolCommandException">Unexpected subcmdId value</exception><exception cref="PiccoloProtocolCommandException">Unexpected id value</exception>
        public static double FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Payload length excludes indices 0-2 and is only used to locate the remainder.
            byte payloadLength = bytes.Array[bytes.Offset + 2];

            //Validate SubcmdId
            if (bytes.GetUInt16(3, true) != 1412)
            {
                throw new PiccoloProtocolCommandException("Unexpected id value");
            }


double filterGain;
            // Seven bytes are needed for the two gain bytes at indices 5-6; a shorter segment
            // decodes as 0, which lies outside the range that CreateCommand accepts.
            if (bytes.Count < 1 + 6)
            {
                filterGain = 0;
            }
            else
            {
                // Decodes from index 5 with the same bounds and format arguments used when
                // encoding.
                filterGain = bytes.GetDoubleFromFixedPointBytes(
                 5
                   , -66.25, -0.0625, true, 7, 4);
            }
// Example: a 7-byte segment with payloadLength 4 is not longer than 7, so the remainder is the
// empty array; a 10-byte one leaves 3 bytes.
remainingBytes = bytes.Count > payloadLength + 3
                ? bytes.Skip(payloadLength + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return filterGain;
        }
    }
}
