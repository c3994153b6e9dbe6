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
// File:    SupGetServicesV1Command
//
// Summary: A cmd with cmdId=4
//
//*************************************************************************************************
//
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region Command Definition

    /// <summary>A command with the following characteristics</summary>
	/// <remarks>
	///cmdDescription = Returns service ids for all the services.(Not supported in LMmini/LMMac) <br />
	///cmdId          = 4 <br />
	///commandOnlyParams = No param <br />
	///osv            = 1 <br />
	///parentServiceId = STANDARD_APPLICATION <br />
	///responseDescription = Service ids list <br />
	///See FC:155029 for API Documentation.
	///</remarks>
    internal class SupGetServicesV1Command : ISupGetServicesV1Command, IIsSupportedCommand
    {

        /// <summary>The capability bit index for command '4'</summary>
        public const int CapabilityBitIndex = 4;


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
        public static byte CmdId { get; } = 4;



        /// <summary>Initializes a new instance of <see cref="SupGetServicesV1Command"/></summary>
        /// <param name="commandProcessor">Used to send commands</param>
        /// <param name="capabilities">Set of AID capabilities</param>
        /// <param name="logger">The logger</param>
        public SupGetServicesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
		    
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Looked up once; the command reports itself supported only if bit 4 is in the set.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
		    
        }

        /// <summary>Sends the <c>GetServices</c> command and returns ServiceIds[]</summary>
		/// <returns>The result of the command execution</returns>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the command is unsupported</exception> 
		/// <exception cref="IPiccoloAidErrorException">Thrown if a NACK is received from the AID</exception>
		/// <exception cref="PiccoloProtocolException">Thrown if a protocol level error occurs</exception>
        public System.Threading.Tasks.Task<ServiceIds[]> GetServicesAsync()
		{
		    var command = CreateCommand();
			_logger?.Debug($"Executing SupGetServicesV1()");

            return _commandProcessor.ExecuteCommandAsync(command);
        }



		private ServiceIds[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);          
        }

        /// <summary>Decodes response to ServiceIds[]</summary>
        /// <param name="responseFromAid">Response from the Aid</param>
        /// <param name="remainingBytes">Bytes remaining after decoding</param>
        /// <param name="logger">The logger</param>
        /// <returns>Decoded response object</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown if insufficient data is returned from the AID</exception>
        /// <exception cref="System.FormatException">Thrown if unable to format the decoded data</exception>
        public static ServiceIds[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
			// read from data from aid - concrete
			if(responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to SupGetServicesV1");



			// Read - field - collection / array type
			if(responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SupGetServicesV1");

            // The first byte counts the service-id bytes that follow, one byte per id.
            var byteCount = responseFromAid.Array[responseFromAid.Offset];

            // response min reads
            if(responseFromAid.Count < ((1 * byteCount) + 1))
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for SupGetServicesV1");


            var serviceIdsList = new List<ServiceIds>();

            // byteCount 0 gives an empty array, not an error.
            for (var serviceIdsIdx = 0; serviceIdsIdx < byteCount; serviceIdsIdx++)
            {
                // The length check above already guarantees the index is in range, so the fallback
                // 0 is never taken.
                serviceIdsList.Add((ServiceIds)(responseFromAid.Count >= 1 + byteCount ? responseFromAid.Array[responseFromAid.Offset + 1 + serviceIdsIdx] : 0));
            }

            var serviceIds = serviceIdsList.ToArray();
            // Interpolating the array prints its type name, not the ids.
            logger?.Debug($"Decoded SupGetServicesV1Response(serviceIds: ServiceIds.{serviceIds})");

            // Example: byteCount 3 in 6 bytes consumes 4 and leaves the final 2 bytes as
            // remaining.
            remainingBytes = responseFromAid.Count > Math.Max(1, byteCount + 1) ? responseFromAid.Skip(Math.Max(1, byteCount + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return serviceIds;
        }


        /// <summary>Creates the SupGetServicesV1 command ready to be sent</summary>
        /// <returns>The command ready to be sent</returns>
        public IPiccoloCommand<ServiceIds[]> CreateCommand()
		{
		    if (!IsSupported)
		    {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

			_logger?.Debug($"Creating SupGetServicesV1()");

            return new ExtendedPacketizationPiccoloCommand<ServiceIds[]>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }



		/// <summary>Converts the specified parameters into a list of bytes that can be written to the AID</summary>
        public static IReadOnlyList<byte> ToBytes()
        {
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

            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }

    #endregion // Command Definition
}
