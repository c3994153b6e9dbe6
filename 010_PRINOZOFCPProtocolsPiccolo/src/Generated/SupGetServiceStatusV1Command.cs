using System;
using System.Text;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;

//
//*************************************************************************************************
//
// File:    SupGetServiceStatusV1Command
//
// Summary: A cmd with cmdId=2
//
//*************************************************************************************************
//
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region Command Definition

    /// <summary>A command with the following characteristics</summary>
	/// <remarks>
	///cmdDescription = Returns service status for all services as an ARRAY.(Not supported in LMMini/LMMac) <br />
	///cmdId          = 2 <br />
	///commandOnlyParams = QueryableServiceIds serviceId <br />
	///osv            = 1 <br />
	///parentServiceId = STANDARD_APPLICATION <br />
	///responseDescription = A length byte followed by the status byte(s), holding the busy and not-supported status bits.
	///</remarks>
    internal class SupGetServiceStatusV1Command : ISupGetServiceStatusV1Command, IIsSupportedCommand
    {

        /// <summary>The capability bit index for command '2'</summary>
        public const int CapabilityBitIndex = 2;


        /// <summary>
        /// Never assigned, so it stays false and commands from this class are built without the
        /// programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

		/// <summary><c>true</c> if the command is supported, otherwise <c>false</c></summary>
        public bool IsSupported { get; }

        /// <summary>Service Id</summary>
        public static byte ServiceId { get; } = 1;

        /// <summary>Command Id</summary>
        public static byte CmdId { get; } = 2;



        /// <summary>Initializes a new instance of <see cref="SupGetServiceStatusV1Command"/></summary>
        /// <param name="commandProcessor">Used to send commands</param>
        /// <param name="capabilities">Set of AID capabilities</param>
        /// <param name="logger">The logger</param>
        public SupGetServiceStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
		    
            // No null check is done here; a null processor only fails when a command is executed.
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is fixed at construction; later changes to the capabilities set are not seen
            // by this instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
		    
        }

        /// <summary>Sends the <c>GetServiceStatus</c> command and returns ISupGetServiceStatusV1Response</summary>
        /// <param name="serviceId">Service identifier</param>
		/// <returns>The result of the command execution</returns>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the command is unsupported</exception> 
		/// <exception cref="IPiccoloAidErrorException">Thrown if a NACK is received from the AID</exception>
		/// <exception cref="PiccoloProtocolException">Thrown if a protocol level error occurs</exception>
        public System.Threading.Tasks.Task<ISupGetServiceStatusV1Response> GetServiceStatusAsync(QueryableServiceIds serviceId)
		{
		    // CreateCommand throws before anything is logged or sent when the command is
		    // unsupported.
		    var command = CreateCommand(serviceId);
			_logger?.Debug($"Executing SupGetServiceStatusV1(serviceId: QueryableServiceIds.{serviceId})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }



		/// <summary>
		/// Instance wrapper so the decoder passed to the command carries this instance's logger.
		/// </summary>
		private ISupGetServiceStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);          
        }

        /// <summary>Decodes response to ISupGetServiceStatusV1Response</summary>
        /// <param name="responseFromAid">Response from the Aid</param>
        /// <param name="remainingBytes">Bytes remaining after decoding</param>
        /// <param name="logger">The logger</param>
        /// <returns>Decoded response object</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown if insufficient data is returned from the AID</exception>
        /// <exception cref="System.FormatException">Thrown if unable to format the decoded data</exception>
        public static ISupGetServiceStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor does the parsing and throws ArgumentOutOfRangeException on
            // short data.
            var response = new SupGetServiceStatusV1Response(responseFromAid, out remainingBytes);
           
            logger?.Debug($"Decoded {response}");
            
            return response;
        }


        /// <summary>Creates the SupGetServiceStatusV1 command ready to be sent</summary>
        /// <param name="serviceId">Service identifier</param>
        /// <returns>The command ready to be sent</returns>
        public IPiccoloCommand<ISupGetServiceStatusV1Response> CreateCommand(QueryableServiceIds serviceId)
		{
		    // Checked first, so an unsupported command never reaches the processor.
		    if (!IsSupported)
		    {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

			_logger?.Debug($"Creating SupGetServiceStatusV1(serviceId: QueryableServiceIds.{serviceId})");

            // The payload is the cmdId byte followed by the service id, sent on service 1.
            return new ExtendedPacketizationPiccoloCommand<ISupGetServiceStatusV1Response>((PiccoloServiceType)ServiceId, ToBytes(serviceId), _isProgrammingLockRequired, ResponseDecoder);
        }



		/// <summary>Converts the specified parameters into a list of bytes that can be written to the AID</summary>
		/// <param name="serviceId">Service identifier</param>
		public static IReadOnlyList<byte> ToBytes(QueryableServiceIds serviceId)
        {
            // The cmdId must come first because FromBytes checks byte 0 against it.
            var result = new List<byte>() { CmdId };
            // The service id is truncated to one big-endian byte, so enum values above 255 lose
            // their high bits.
            result.AddRange(((int)serviceId).ToBigEndianBytes(1));

            return result;
        }

        /// <summary>Converts the specified list of bytes to the individual parameters</summary>
        /// <param name="bytes">List of bytes read from the AID</param>
        /// <param name="remainingBytes">Remaining bytes after decoding has finished</param>
        public static QueryableServiceIds FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Reads byte 0 and byte 1 without checking Count, so a segment shorter than two bytes
            // throws from the array indexer.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var serviceId = bytes.Array[bytes.Offset + 1];
            // Example: with 5 bytes, the last 3 are handed back as remaining; with exactly 2,
            // remaining is empty.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;

            return (QueryableServiceIds)serviceId;
        }
    }

    #endregion // Command Definition

    #region Response

    /* 
	* A decoded SupGetServiceStatusV1 response
	*
	* ResponseLayout - 
	reponsePayloadFields: '[name=length, fieldLength=1, fundamentalType=uint]' '[name=busy, fieldLength=0, fundamentalType=boolean]' '[name=notSupported, fieldLength=0, fundamentalType=boolean]' 
	*
	*/
    internal class SupGetServiceStatusV1Response : ISupGetServiceStatusV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;



        /// <summary>Length of the response payload</summary>
        public byte Length { get; }

        /// <summary>Busy status</summary>
        public bool Busy { get; }

        /// <summary>NotSupported status</summary>
        public bool NotSupported { get; }



        /// <summary>Initializes a new instance of <see cref="SupGetServiceStatusV1Response"/></summary>
        /// <param name="rawBytes">Bytes to parse</param>
        /// <param name="remainingBytes">Remaining bytes not parsed</param>
        public SupGetServiceStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
          
            (var length, var busy, var notSupported) = FromBytes(rawBytes, out remainingBytes);

            // Set the raw bytes to what is actually consumed by the decoder - useful when we're processing responses formed by concatenating responses from the AID
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            // Length is the value reported by the device, not the number of bytes that were
            // actually read.
            Length = length;
            Busy = busy;
            NotSupported = notSupported;

		}

		

		/// <summary>Converts the specified parameters into a list of bytes that can be written to the AID</summary>
		/// <param name="busy">Busy status</param>
		/// <param name="notSupported">NotSupported status</param>
		public static IReadOnlyList<byte> ToBytes(bool busy, bool notSupported)
		{
		    // Layout: one length byte, then one status byte with busy in bit 0 and notSupported in
		    // bit 1.
		    var result = new List<byte>();

            // write - length field - only supports fixed - serialize with fixed values.
            byte toBytesLength1Value = (byte)1;
            // Always 1, because only a single status byte follows.
            result.Add(toBytesLength1Value);
	
            // write - optional field - create container for field values - DefaultValue(0) Value(0) Bits(8) - Begin
            // write - optional field - field description - DefaultValue(0) Value(0) Bits(8)
            byte toBytesStatus2ByteValue = (byte)0; // This is set to zero in case a default value is not specified and but we want to mask bits
  
            // write - optional field - boolean type - value driven by busy
            if(busy)
            {
              // Example: busy only gives status 0x01; with notSupported as well it gives 0x03.
              toBytesStatus2ByteValue |= (byte)1U;
            }

            // write - optional field - boolean type - value driven by notSupported
            if(notSupported)
            {
              toBytesStatus2ByteValue |= (byte)2U;
            }

            // The status byte is written even when both flags are false, so the output is always 2
            // bytes.
            result.Add(toBytesStatus2ByteValue);
            // write - optional field - create container for field values - DefaultValue(0) Value(0) Bits(8) - End
		    // write - collection - The greater than equal to value is 1.
            if(result.Count < 1)
            {                
              // Unreachable here: the list already holds 2 bytes at this point.
              result.AddRange(new byte[1 - result.Count]);
            }

            return result;
		}

		/// <summary>Converts the specified list of bytes to the individual parameters</summary>
		/// <param name="bytes">List of bytes read from the AID</param>
		/// <param name="remainingBytes">Remaining bytes after decoding has finished</param>
		public static (byte, bool, bool) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
		    // Read - field - number type npo byte
		    if(bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for SupGetServiceStatusV1");

            // Declared payload length; the check below needs at least length+1 bytes in total.
            var length = bytes.Array[bytes.Offset];

            // response min reads
            if(bytes.Count < (1 * length) + 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for SupGetServiceStatusV1");



			// Read - field - responseStatus1ByteBits

            var busy = (bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & (byte)1U) > 0);
		    // Read - field - responseStatus1ByteBits

            var notSupported = (bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & (byte)2U) > 0);
		
            // Consumes the length byte plus the declared payload. Example: length 1 in 4 bytes
            // leaves the last 2 as remaining. A length of 0 consumes only 1 byte, while the flags
            // still read byte 1 if it exists.
            remainingBytes = bytes.Count > Math.Max(1, (length + 1)) ? bytes.Skip(Math.Max(1, (length + 1))) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, busy, notSupported);
		}

		/// <summary>Returns the string representation of the instance of <see cref="SupGetServiceStatusV1Response"/></summary>
        public override string ToString()
		{
			// Includes the consumed raw bytes as hex so log lines can be matched against the wire
			// data.
			var sb = new StringBuilder($"SupGetServiceStatusV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Busy: {Busy}");
            sb.Append($", NotSupported: {NotSupported}");
            sb.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");
            sb.Append(")");

			return sb.ToString();
		}

        /// <summary>Returns the response as the raw bytes read from the Aid</summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }


    #endregion // Response
}
