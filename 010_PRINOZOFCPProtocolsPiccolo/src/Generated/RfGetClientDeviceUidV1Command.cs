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


        GetClientDeviceUidV1
        ---------------------
        AidNetwork/Config/IProtocol/RfGetClientDeviceUidV1


        Parent Method: AidNetworkConfigIprotocolRfGetClientDeviceUidV1 

        Service ID: AidNetwork/Config/IProtocol

        Command ID: 19 - 0x13
        SubCommand ID: 20 - 0x14

        Response

            ReturnCode==0: SuccessResponse (Length, ReturnCode, Id (uint32))
            ReturnCode==1: FailedResponse (Length, ReturnCode)
            Otherwise:     DefaultResponse (Length, ReturnCode, Id (uint32))
    */
    /// <summary>Command for AidNetwork/Config/IProtocol/RfGetClientDeviceUidV1</summary>
    internal class RfGetClientDeviceUidV1Command : IRfGetClientDeviceUidV1Command, IIsSupportedCommand
    {
        /// <summary>Service Id for this command</summary>
        public static byte ServiceId { get; } = 0x02;
        /// <summary>Command Id for this command</summary>
        public static byte CmdId { get; } = 0x13;
        /// <summary>Sub Command Id for this command</summary>
        public static byte SubcmdId { get; } = 0x14;

        /// <summary>Capability bit to control whether this command is supported.</summary>
        public const int CapabilityBitIndex = 35;
        /// <summary>
        /// Never assigned, so commands are always created with programmingLockRequired false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;


        /// <summary>Gets a value indicating whether the command is supported</summary>
        public bool IsSupported { get; }

        /// <summary>Initializes a new instance of the RfGetClientDeviceUidV1Command class.</summary>
        /// <param name="commandProcessor">The processor for running piccolo commands</param>
        /// <param name="capabilities">The bitmap of capabilities supported by the AID</param>
        /// <param name="logger">An optional logger</param>
        public RfGetClientDeviceUidV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            // Neither the processor nor the capability set is null-checked here. A null capability
            // set throws in the next lines.
            this._commandProcessor = commandProcessor;
            this._logger = logger;   
            // Support is fixed at construction. A later change in capabilities does not affect an
            // existing instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex); 
        }

        /// <summary>Execute the command.</summary>      
        /// <returns>The response from the AID</returns>
        public Task<IRfGetClientDeviceUidV1BaseResponse> GetClientDeviceUidAsync()
        {
            // CreateCommand throws PiccoloProtocolCommandException when unsupported, before
            // anything is logged or sent.
            var command = CreateCommand();
            _logger?.Debug($"Executing RfGetClientDeviceUidV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc />
        private IRfGetClientDeviceUidV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // This is handed to the packetized command as its decoder. It adds the instance logger
            // to the shared static path.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <inheritdoc />
        public static IRfGetClientDeviceUidV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // Immediately overwritten by the constructor. It only satisfies definite assignment.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            // The base response can throw on short or inconsistent data. Such exceptions go to
            // whoever invokes the decoder.
            var response = new RfGetClientDeviceUidV1BaseResponse(responseFromAid, out remainingBytes);
            // Interpolation calls ToString, which tries each typed conversion. Decoding work is
            // repeated just to log.
            logger?.Debug($"Decoded {response}");
            return response;
        }

        /// <inheritdoc />
        public IPiccoloCommand<IRfGetClientDeviceUidV1BaseResponse> CreateCommand()
        {
            // This is checked on every creation, so unsupported devices fail fast without any I/O.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating RfGetClientDeviceUidV1()");
            return new ExtendedPacketizationPiccoloCommand<IRfGetClientDeviceUidV1BaseResponse>(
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
        /// SrzId                                   |      |            |          2|CmdId                          |          1|            |                                                                |
        /// SrzOpcode                               |      |            |          2|SubcmdId                       |          1|            |                                                                |
        /// </summary>
        /// Creates request in byte form for sending request.
        public static IReadOnlyList<byte> ToBytes()
        {   
            // The request is only two bytes, the command and sub-command ids. The service id
            // travels separately as serviceId.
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
            // Indexes without checking Count, so an input shorter than 2 bytes can read past the
            // segment or throw.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Returns only what follows the two id bytes. The empty shared array stands for
            // nothing left.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
