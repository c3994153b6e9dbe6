using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;


using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /**
     * AidNetwork:Config:IProtocol:
     * AidNetwork:Config:IProtocol:dev


        RfGetControlFlagsV1
        --------------------
        AidNetwork/Config/IProtocol/RfGetControlFlagsV1


        Parent Method: AidNetworkConfigIprotocolRfGetControlFlags 

        Service ID: AidNetwork/Config/IProtocol

        Command ID: 19 - 0x13
        SubCommand ID: 3 - 0x3

        Response: {CoreCommonCorewriterAidNetworkConfigIprotocolRfControlFlagsSuccessResponse}
            

                method |Type |Byte Offset |Byte Length |Data Index (of ResponseBytes) |Resolution |Conditions  |Description                                                                                                                                                                        |
                -------|-----|------------|------------|-------------------------------|-----------|------------|-----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------|
                |      |     |            |     Length |                              0|           |            |                                                                                                                                                                                   |
                |    0 |byte |           0|          1|                              1|          1|            |                                                                                                                                                                                   |
                |    0 | bool|      0 bits|    bit mask|                              1|           |            |InhibitWireless                                                                                                                                                                    |
                |    1 | bool|      1 bits|    bit mask|                              1|           |            |InhibitScatternet                                                                                                                                                                  |
                |    1 |byte |           1|          1|                              2|          1|            |                                                                                                                                                                                   |
                |    0 | bool|      0 bits|    bit mask|                              2|           |            |ForceReset                                                                                                                                                                         |
*/
    /// <summary>Command for AidNetwork/Config/IProtocol/RfGetControlFlagsV1</summary>
    internal class RfGetControlFlagsV1Command : IRfGetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>Service Id for this command</summary>
        public static byte ServiceId { get; } = 0x02;
        /// <summary>Command Id for this command</summary>
        public static byte CmdId { get; } = 0x13;
        /// <summary>Sub Command Id for this command</summary>
        public static byte SubcmdId { get; } = 0x03;

        /// <summary>Capability bit to control whether this command is supported.</summary>
        public const int CapabilityBitIndex = 3;
        /// <summary>
        /// Never assigned, so commands are sent with programmingLockRequired false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Kept for the support decision made in the constructor.
        /// </summary>
        private readonly Version _protocolVersion;

        /// <summary>Gets a value indicating whether the command is supported</summary>
        public bool IsSupported { get; }

        /// <summary>Initializes a new instance of the RfGetControlFlagsV1Command class.</summary>
        /// <param name="protocolVersion">Piccolo Protocol version</param>
        /// <param name="commandProcessor">The processor for running piccolo commands</param>
        /// <param name="capabilities">The bitmap of capabilities supported by the AID</param>
        /// <param name="logger">An optional logger</param>
        public RfGetControlFlagsV1Command(
            Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // The protocol version is not null-checked before the comparison below.
            _protocolVersion = protocolVersion;    
            bool versionSupported = this._protocolVersion.CompareProtocolVersions(new Version(0, 9, 1, 3)) >= 0;
            this.IsSupported = !versionSupported && capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>Execute the command.</summary>      
        /// <returns>The response from the AID</returns>
        public Task<IRfGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            // Throws before logging or sending when the command is unsupported.
            var command = CreateCommand();
            _logger?.Debug($"Executing RfGetControlFlagsV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc />
        private IRfGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // This is passed to the packetized command as its decoder and logs through the
            // instance logger.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <inheritdoc />
        public static IRfGetControlFlagsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // Unlike the identifier decoder, this always yields the single flags shape. Errors
            // propagate to the caller.
            var response = new RfGetControlFlagsV1Response(responseFromAid, out remainingBytes);
            // Interpolation calls ToString on the response to log it.
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <inheritdoc />
        public IPiccoloCommand<IRfGetControlFlagsV1Response> CreateCommand()
        {
            // The version and capability decision from construction is checked on every creation.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating RfGetControlFlagsV1()");
            return new ExtendedPacketizationPiccoloCommand<IRfGetControlFlagsV1Response>(
                    service: (PiccoloServiceType) ServiceId,
                    commandBytes: ToBytes(),
                    isProgrammingLockRequired: _isProgrammingLockRequired,
                    ResponseDecoder
                );
        }

        /// <summary>
        /// Command Byte Dissector Map: {'SrzIprotocoldevRequest'}
        ///
        /// method                                  |Type |Byte Offset |Byte Length |Data Index (of Request Bytes) |Resolution |Conditions  |Description                                                     |
        /// ----------------------------------------|-----|------------|------------|-------------------------------|-----------|------------|----------------------------------------------------------------|
        /// SrzId                                   |      |            |          2|0                              |          1|            |                                                                |
        /// SrzOpcode                               |      |            |          2|1                              |          1|            |                                                                |
        /// </summary>
        /// Creates request in byte form for sending request.
        public static IReadOnlyList<byte> ToBytes()
        {   
            // The two-byte request of command id then sub-command id. The service id is sent
            // separately.
            var bytes = new List<byte>(){        
                CmdId,
                SubcmdId
            };
            return bytes;
        }

        /// <summary>Creates request from bytes.</summary>
        /// <param name="bytes">bytes for creating request</param>
        /// <param name="remainingBytes">bytes which not being processed</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        { 
            // Count is not checked first, so a segment shorter than 2 bytes can index past its
            // end.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Anything after the two id bytes is returned as the remainder.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
