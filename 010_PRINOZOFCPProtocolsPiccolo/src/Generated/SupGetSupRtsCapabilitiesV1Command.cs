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
// File:    SupGetSupRtsCapabilitiesV1Command
//
// Summary: A cmd with cmdId=1
//
//*************************************************************************************************
//
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region Command Definition

    /// <summary>A command with the following characteristics</summary>
	/// <remarks>
	///Directive         = applyRegistry('true') <br />
	///cmdDescription = Returns status of all RTS (service 3) capability settings.(Not supported in LMMini/LMMac) <br />
	///cmdId          = 1 <br />
	///commandOnlyParams = No param <br />
	///osv            = 1 <br />
	///parentServiceId = STANDARD_APPLICATION <br />
	///responseDescription = list of all bit positions that have been set in the Bitset object. Ordering of positions returned is unspecified.
	///</remarks>
    internal class SupGetSupRtsCapabilitiesV1Command : ISupGetSupRtsCapabilitiesV1Command, IIsSupportedCommand
    {

        /// <summary>The capability bit index for command '1'</summary>
        public const int CapabilityBitIndex = 6;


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
        public static byte CmdId { get; } = 1;

        /// <summary>Command Id2</summary>
        public static byte CmdId2 { get; } = 5;



        /// <summary>Initializes a new instance of <see cref="SupGetSupRtsCapabilitiesV1Command"/></summary>
        /// <param name="commandProcessor">Used to send commands</param>
        /// <param name="capabilities">Set of AID capabilities</param>
        /// <param name="logger">The logger</param>
        public SupGetSupRtsCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
		    
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Uses capability bit 6, not the cmdId value 1.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
		    
        }

        /// <summary>Sends the <c>GetSupRtsCapabilities</c> command and returns ISet&lt;int&gt;</summary>
		/// <returns>The result of the command execution</returns>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if the command is unsupported</exception> 
		/// <exception cref="IPiccoloAidErrorException">Thrown if a NACK is received from the AID</exception>
		/// <exception cref="PiccoloProtocolException">Thrown if a protocol level error occurs</exception>
        public System.Threading.Tasks.Task<ISet<int>> GetSupRtsCapabilitiesAsync()
		{
		    var command = CreateCommand();
			_logger?.Debug($"Executing SupGetSupRtsCapabilitiesV1()");

            return _commandProcessor.ExecuteCommandAsync(command);
        }



		/// <summary>Creates the SupGetSupRtsCapabilitiesV1 command ready to be sent</summary>
        /// <returns>The command ready to be sent</returns>
        public IPiccoloCommand<ISet<int>> CreateCommand()
		{
		    if (!IsSupported)
		    {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

			_logger?.Debug($"Creating SupGetSupRtsCapabilitiesV1()");

            // Decoding is done by the set-of-ints command type, so this class has no response
            // decoder of its own.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

		/// <summary>Converts the specified parameters into a list of bytes that can be written to the AID</summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The wire order is cmdId 1, cmdId2 5, then the target service byte 3. FromBytes
            // checks all three in this order.
            var result = new List<byte>() { CmdId, CmdId2 };
            result.AddRange(3.ToBigEndianBytes(1));

            return result;
        }

        /// <summary>Converts the specified list of bytes to the individual parameters</summary>
        /// <param name="bytes">List of bytes read from the AID</param>
        /// <param name="remainingBytes">Remaining bytes after decoding has finished</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != CmdId2)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId2 value");
            }
            // The third byte must be 3, matching the fixed value written by ToBytes.
            if (bytes.Array[bytes.Offset + 2] != 3)
            {
                throw new PiccoloProtocolCommandException("Unexpected serviceId value");
            }

            // Exactly 3 header bytes are consumed; anything after them is returned as remaining.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }

    #endregion // Command Definition
}
