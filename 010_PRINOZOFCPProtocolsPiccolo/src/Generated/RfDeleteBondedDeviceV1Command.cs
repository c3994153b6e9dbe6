/*
 * Builds and sends a command carrying one index byte and decodes a one-byte return code from the
 * response. DeleteBondedDeviceAsync calls CreateCommand, which needs capability 36 and an index
 * from 0 to 15. The command processor executes the four-byte packet from ToBytes and decodes the
 * reply through ResponseDecoder. DecodeResponseFromAid is public and static, so a reply can be
 * decoded without an instance. FromBytes reads a request packet back into its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfDeleteBondedDeviceV1Command : IRfDeleteBondedDeviceV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability index looked up once in the constructor to set IsSupported.
        /// </summary>
        public const Int32 CapabilityBitIndex = 36;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public RfDeleteBondedDeviceV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<DevReturnCodes> DeleteBondedDeviceAsync(Byte index)
        {
            var command = CreateCommand(index);

            _logger?.Debug($"Executing RfDeleteBondedDeviceV1(index: {index})");

            return _commandProcessor.ExecuteCommandAsync<DevReturnCodes>(command);
        }

        /// <summary>
        /// Passed as the response callback in CreateCommand, so decoding logs through this
        /// instance's logger.
        /// </summary>
        private DevReturnCodes ResponseDecoder(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static DevReturnCodes DecodeResponseFromAid(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            // Byte 0 counts the parameter bytes after it and byte 1 is the return code; fewer than
            // two bytes throws.
            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to RfDeleteBondedDeviceV1");
            }

            var remainingParamLen = responseFromAid.Array[responseFromAid.Offset];

            // A zero length, or a length exceeding what was received, throws; for example, length
            // 2 needs three bytes.
            if (remainingParamLen < 1 || responseFromAid.Count < remainingParamLen + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for RfDeleteBondedDeviceV1");
            }

            var returnCode = (DevReturnCodes)(responseFromAid.Count >= 2 ? responseFromAid.Array[responseFromAid.Offset + 1] : 0);

            logger?.Debug($"Decoded RfDeleteBondedDeviceV1Response(returnCode: DevReturnCodes.{returnCode})");

            // Trailing data begins at the larger of 2 and length + 1. For 02 00 11 22 the code is
            // 0, 11 is skipped as a parameter byte, and only 22 is remaining.
            remainingBytes = responseFromAid.Count > Math.Max(2, remainingParamLen + 1) ?
                responseFromAid.Skip(Math.Max(2, remainingParamLen + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return returnCode;
        }

        public IPiccoloCommand<DevReturnCodes> CreateCommand(Byte index)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // Only indexes 0 to 15 are accepted, unlike the full byte range allowed by the
            // accessory delete command.
            index.ThrowIfOutOfBounds(nameof(index), (Byte)0, (Byte)15);

            _logger?.Debug($"Creating RfDeleteBondedDeviceV1(index: {index})");

            return new ExtendedPacketizationPiccoloCommand<DevReturnCodes>((PiccoloServiceType)ServiceId,
                ToBytes(index),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// The packet is command 19, subcommand 21, length 1 and the index; for example, index 3
        /// gives 13 15 01 03.
        /// </summary>
        public static IReadOnlyList<Byte> ToBytes(Byte index)
        {
            var byteList = new List<Byte>
            {
                19,
                21
            };

            var length = (Byte)1;

            byteList.Add(length);

            byteList.AddRange(index.ToBigEndianBytes(1));

            return byteList;
        }

        public static Byte FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The length is masked to its low four bits before locating trailing data after length
            // + 3.
            var remainingParamLen = (Byte)(bytes.Array[bytes.Offset + 2] & (Byte)0xf);

            // The index defaults to 0 when the buffer holds only the three header bytes, and it is
            // not range-checked here.
            var index = bytes.Count < 4 ? (Byte)0x0 : bytes.Array[bytes.Offset + 3];

            remainingBytes = bytes.Count > remainingParamLen + 3
                ? bytes.Skip(remainingParamLen + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;

            return index;
        }

        /// <summary>
        /// Same service and command as the other commands here, distinguished by subcommand 21.
        /// </summary>
        public static Byte ServiceId { get; } = 2;
        public static Byte CmdId { get; } = 19;

        public static Byte SubcmdId { get; } = 21;
    }
}
