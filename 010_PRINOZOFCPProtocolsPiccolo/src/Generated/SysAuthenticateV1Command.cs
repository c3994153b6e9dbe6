using System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

//
//*************************************************************************************************
//
// File:    SysAuthenticateV1Command
//
// Summary: A cmd with cmdId=16
//
//*************************************************************************************************
//
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region Command Definition

    /// <summary>A command with the following characteristics</summary>
	/// <remarks>
	///subcmdId       = 30 <br />
	///cmdDescription = Allows a configuration tool to verify authenticity during a flashing session without UIM (user interface module) involvement. Supported by Legacy with BootLoaderService. Requires that the user has login first to do the service tool atempt.(not needed for LMMini architecture).<br />
	///cmdId          = 16 <br />
	///commandOnlyParams = No param <br />
	///osv            = 1 <br />
	///parentServiceId = STANDARD_APPLICATION_SERVICEID <br />
	///responseDescription = AUTHENTICATION_RETURN_CODES <br />
	///See FC:155029 for API Documentation.
	///</remarks>
    internal class SysAuthenticateV1Command : ISysAuthenticateV1Command, IIsSupportedCommand
    {

        /// <summary>
        /// Unlike the Sup commands, this one requests the programming lock when it is sent.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        /// <summary>The capability bit index for command '16'</summary>
        public const int CapabilityBitIndex = 30;


        /// <summary>
        /// Capability bit 30 matches the subcmdId, not the cmdId 16.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

		/// <summary><c>true</c> if the command is supported, otherwise <c>false</c></summary>
        public bool IsSupported { get; }

        /// <summary>Service Id</summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>Command Id</summary>
        public static byte CmdId { get; } = 16;

        /// <summary>Subcommand Id</summary>
        public static byte SubcmdId { get; } = 30;



        /// <summary>Initializes a new instance of <see cref="SysAuthenticateV1Command"/></summary>
        /// <param name="commandProcessor">Used to send commands</param>
        /// <param name="capabilities">Set of AID capabilities</param>
        /// <param name="logger">The logger</param>
        public SysAuthenticateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
		    
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is read from capability bit 30 once, at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
		    
        }




        /// <summary>Sends the <c>Authenticate</c> command and returns AuthenticationReturnCodes</summary>
        /// <param name="response">IReadOnlyList&lt;byte&gt;</param>
		/// <returns>The result of the command execution</returns>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the command is unsupported</exception> 
		/// <exception cref="IPiccoloAidErrorException">Thrown if a NACK is received from the AID</exception>
		/// <exception cref="PiccoloProtocolException">Thrown if a protocol level error occurs</exception>
        public System.Threading.Tasks.Task<AuthenticationReturnCodes> AuthenticateAsync(IReadOnlyList<byte> response)
		{
		    // Validation runs before the log line, so a null response throws in CreateCommand, not
		    // from the hex formatting.
		    var command = CreateCommand(response);
			_logger?.Debug($"Executing SysAuthenticateV1(response: {response.ToHexString(" ")})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

		/// <summary>
		/// Instance wrapper so the decoder uses this instance's logger.
		/// </summary>
		private AuthenticationReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);          
        }

        /// <summary>Decodes response to AuthenticationReturnCodes</summary>
        /// <param name="responseFromAid">Response from the Aid</param>
        /// <param name="remainingBytes">Bytes remaining after decoding</param>
        /// <param name="logger">The logger</param>
        /// <returns>Decoded response object</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown if insufficient data is returned from the AID</exception>
        /// <exception cref="System.FormatException">Thrown if unable to format the decoded data</exception>
        public static AuthenticationReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
			// read from data from aid - concrete
			if(responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to SysAuthenticateV1");



			// Read - field - number type npo byte
			if(responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SysAuthenticateV1");

            // Only the first byte is read as the return code.
            var returnCode = (AuthenticationReturnCodes)(responseFromAid.Array[responseFromAid.Offset]);
            // A byte outside the enum is rejected rather than passed on as an undefined code.
            if (!Enum.IsDefined(typeof(AuthenticationReturnCodes), returnCode))
            {
                throw new ArgumentOutOfRangeException(nameof(returnCode), FormattableString.Invariant($"Unsupported enum value {returnCode}"));
            }


            logger?.Debug($"Decoded SysAuthenticateV1Response(returnCode: AuthenticationReturnCodes.{returnCode})");

            // Consumes exactly one byte.
            remainingBytes = responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }


        /// <summary>Creates the SysAuthenticateV1 command ready to be sent</summary>
        /// <param name="response">IReadOnlyList&lt;byte&gt;</param>
        /// <returns>The command ready to be sent</returns>
        public IPiccoloCommand<AuthenticationReturnCodes> CreateCommand(IReadOnlyList<byte> response)
		{
		    // Order: the support check, then the null check, then the length check, all before
		    // anything is built.
		    if (!IsSupported)
		    {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

			response.ThrowIfNull(nameof(response));

            // The response must be exactly 16 bytes, which matches the subcmdSize byte written by
            // ToBytes.
            if (response.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(response), FormattableString.Invariant($"Invalid data length of '{response.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }

			_logger?.Debug($"Creating SysAuthenticateV1(response: {response.ToHexString(" ")})");

            // Sent on service 2, not service 1 like the Sup commands.
            return new ExtendedPacketizationPiccoloCommand<AuthenticationReturnCodes>((PiccoloServiceType)ServiceId, ToBytes(response), _isProgrammingLockRequired, ResponseDecoder);
        }

		/// <summary>Converts the specified parameters into a list of bytes that can be written to the AID</summary>
		/// <param name="response">IReadOnlyList&lt;byte&gt;</param>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> response)
        {
            var result = new List<byte>();

            // Literal values that equal CmdId and SubcmdId; they must stay in step with those
            // properties.
            result.Add(16);
            result.Add(30);

            // Size byte for the payload that follows; FromBytes reads it back through a 5-bit
            // mask.
            byte subcmdSize = 16;
            result.Add(subcmdSize);
            
            // Repeated here because ToBytes is public and can be called without CreateCommand.
            if (response.Count != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(response), FormattableString.Invariant($"Invalid data length of '{response.Count}'. The buffer should have at least 16 byte(s) and at most 16 byte(s)."));
            }

            // Total frame is 3 header bytes plus 16, so 19 bytes.
            result.AddRange(response);


            return result;
        }

        /// <summary>Converts the specified list of bytes to the individual parameters</summary>
        /// <param name="bytes">List of bytes read from the AID</param>
        /// <param name="remainingBytes">Remaining bytes after decoding has finished</param>
        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Reads bytes 0 to 2 without checking Count, so a segment shorter than three bytes
            // throws from the indexer.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Keeps only the low 5 bits of the size byte, so the largest size it can give is 31.
            var subcmdSize = (byte)(bytes.Array[bytes.Offset + 2] & 0b00011111);

            // A frame shorter than 19 bytes yields an empty argument rather than an error.
            var argresponse = bytes.Count < 19 ? Array.Empty<byte>() : bytes.TakeRange(3, 19).ToArray();

            // Uses the decoded size, not the fixed 16 bytes. Example: size 16 consumes 19 bytes.
            remainingBytes = bytes.Count > (subcmdSize + 3) ? bytes.Skip(subcmdSize + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return argresponse;
        }
    }

    #endregion // Command Definition
}
