using System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;

//
//*************************************************************************************************
//
// File:    SupResetServicesV1Command
//
// Summary: A cmd with cmdId=3
//
//*************************************************************************************************
//
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region Command Definition

    /// <summary>A command with the following characteristics</summary>
	/// <remarks>
	///cmdDescription = Resets all the services running on LM. This will reset all tasks to a baseline starting point. The assumption of this message would be that the proper NACK timing parameters are set. FC:155238<br />
	///cmdId          = 3 <br />
	///commandOnlyParams = No param <br />
	///osv            = 1 <br />
	///parentServiceId = STANDARD_APPLICATION <br />
	///responseDescription = No payload <br />
	///The purpose of this message is to supply a known good baseline synchronization that can be accomplished by the AID without
	///a monitor. 
	///</remarks>
    internal class SupResetServicesV1Command : ISupResetServicesV1Command, IIsSupportedCommand
    {

        /// <summary>The capability bit index for command '3'</summary>
        public const int CapabilityBitIndex = 3;


        /// <summary>
        /// Never assigned, so it stays false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

		/// <summary><c>true</c> if the command is supported, otherwise <c>false</c></summary>
        public bool IsSupported { get; }

        /// <summary>Service Id</summary>
        public static byte ServiceId { get; } = 1;

        /// <summary>Command Id</summary>
        public static byte CmdId { get; } = 3;



        /// <summary>Initializes a new instance of <see cref="SupResetServicesV1Command"/></summary>
        /// <param name="commandProcessor">Used to send commands</param>
        /// <param name="capabilities">Set of AID capabilities</param>
        /// <param name="logger">The logger</param>
        public SupResetServicesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
		    
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Support is read from capability bit 3 once, at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
		    
        }

        /// <summary>Sends the <c>ResetServices</c> command</summary>
		/// <returns>A task that represents the asynchronous operation</returns>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the command is unsupported</exception> 
		/// <exception cref="IPiccoloAidErrorException">Thrown if a NACK is received from the AID</exception>
		/// <exception cref="PiccoloProtocolException">Thrown if a protocol level error occurs</exception>
        public System.Threading.Tasks.Task ResetServicesAsync()
		{
		    var command = CreateCommand();
			_logger?.Debug($"Executing SupResetServicesV1()");

            // Resets every service on the device, so callers should not rely on any service state
            // held before this call.
            return _commandProcessor.ExecuteCommandAsync(command);
        }



		/// <summary>Creates the SupResetServicesV1 command ready to be sent</summary>
        /// <returns>The command ready to be sent</returns>
        public IPiccoloCommand<INullResponse> CreateCommand()
		{
		    if (!IsSupported)
		    {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

			_logger?.Debug($"Creating SupResetServicesV1()");

            // Sent on service 1 with no response payload to decode.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }



		/// <summary>Converts the specified parameters into a list of bytes that can be written to the AID</summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // A single cmdId byte with no parameters.
            return new List<byte>() { CmdId };
        }

        /// <summary>Converts the specified list of bytes to the individual parameters</summary>
        /// <param name="bytes">List of bytes read from the AID</param>
        /// <param name="remainingBytes">Remaining bytes after decoding has finished</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Reads byte 0 without checking Count, so an empty segment throws from the indexer.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Only the cmdId byte is consumed; anything after it is returned as remaining.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }

    #endregion // Command Definition
}
