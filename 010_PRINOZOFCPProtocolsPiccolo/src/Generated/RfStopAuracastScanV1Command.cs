/*
 * Wraps the RF stop-Auracast-scan command, which sends no payload and returns a device return
 * code. StopAuracastScanAsync calls CreateCommand, which refuses to build anything unless
 * capability bit 77 was present at construction, and hands the result to the injected processor.
 * The built command holds the bytes from ToBytes plus ResponseDecoder, which forwards to the
 * static DecodeResponseFromAid with this instance's logger; FromBytes parses the request layout
 * back and reports any bytes after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region RfStopAuracastScanV1Command

    // Command [Host To Aid] - Piccolo Protocol Service ID RF (0x02) - RF Stop Auracast Scan - V1 (Cmd 0x13, Sub-Cmd 0x1C)

    /// <summary>
    /// Capabilities: This Command shall only be used if the Aid supports Capability Bit Index: 77
    /// </summary>
    public interface IRfStopAuracastScanV1Command
    {
        /// <summary>
        /// Stop Auracast scan operation in the AiD.
        /// </summary>
        Task<DevReturnCodes> StopAuracastScanAsync();
		
    }

    // Command [Host To Aid] - Piccolo Protocol Service ID RF (0x02) - RF Stop Auracast Scan - V1 (Cmd 0x13, Sub-Cmd 0x1C)

    internal class RfStopAuracastScanV1Command : IRfStopAuracastScanV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 77;
		public bool IsSupported { get; }
		
        /// <summary>
        /// Passed unchanged into every command this instance creates.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x1C;
    
        public RfStopAuracastScanV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _isProgrammingLockRequired = false;
            _commandProcessor = commandProcessor;
            _logger = logger;
			
			// Computed once from the set given here; the set is not kept, so later changes to it
			// do not affect IsSupported.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

        public Task<DevReturnCodes> StopAuracastScanAsync()
        {
            var command = CreateCommand();
	        _logger?.Debug("Executing RfStopAuracastScanV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        

        /// <summary>
        /// Instance form matching the command's decoder parameter, supplying this instance's logger
        /// to the static decoder.
        /// </summary>
        private DevReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Response layout: byte 0 is a length counting the bytes after it and byte 1 is the return
        /// code. At least two bytes, a length of at least 1 and enough bytes to cover that length
        /// are required, otherwise ArgumentOutOfRangeException is thrown.
        /// </summary>
        public static DevReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 0x02) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to RfStopAuracastScanV1");
            if (responseFromAid.Count < 0x02) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for RfStopAuracastScanV1");
            // Reads through the underlying array at the segment's offset, because the segment may
            // begin partway into a larger buffer.
            var respLen = responseFromAid.Array[responseFromAid.Offset +0];
            if (respLen < 0x01 || responseFromAid.Count < respLen+1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for RfStopAuracastScanV1");
            
			DevReturnCodes returnCodeParsed = (DevReturnCodes)(responseFromAid.Count >= 0x02 ? responseFromAid.Array[responseFromAid.Offset +1] : 0);
			
			
			logger?.Debug($"Decoded RfStopAuracastScanV1Response(returnCode: DevReturnCodes.{returnCodeParsed})");
            // Trailing bytes start after the larger of 2 and respLen+1; for example a response 01
            // 00 AA gives respLen 1, return code 0 and remainingBytes holding only AA.
            remainingBytes = responseFromAid.Count > Math.Max(0x02, respLen+1)
                ? responseFromAid.Skip(Math.Max(0x02, respLen+1))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return returnCodeParsed;	
		}
		

        public IPiccoloCommand<DevReturnCodes> CreateCommand()
        {
            // Throws before logging or building when capability 77 is absent;
            // StopAuracastScanAsync is not an async method, so the exception reaches its caller
            // directly rather than through the returned task.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating RfStopAuracastScanV1()");
            return new ExtendedPacketizationPiccoloCommand<DevReturnCodes>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // Produces exactly three bytes, 0x13 0x1C 0x00, where the zero length means no payload
            // follows.
            var dataBytes = new List<byte> { CmdId, SubcmdId };
			
			byte length = 0x00; // Length values between (0x00)-(0x00)
            dataBytes.Add(length);
			
            return dataBytes;
        }
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset +0] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset +1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			var length = (byte)bytes.Array[bytes.Offset +2];
			// Length 0 makes the frame three bytes, so anything past index 2 becomes
			// remainingBytes.
			remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
		}
		
    }
    #endregion
}
