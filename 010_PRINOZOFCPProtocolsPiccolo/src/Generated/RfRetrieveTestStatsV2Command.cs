namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// RF Calibration Get Latest Test Stats
    /// </summary>
    internal class RfRetrieveTestStatsV2Command : IRfRetrieveTestStatsV2Command, IIsSupportedCommand
    {
        /// <summary>
        /// HasCapability CapabilityBitIndex for the RfRetrieveTestStatsV2Command command
        /// </summary>
        public const int CapabilityBitIndex = 27;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Running this command needs the programming lock, and the flag is handed to the command
        /// object in CreateCommand.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        /// <summary>
        /// Gets a value indicating whether the command is supported by the AID due to the supported capability
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Support is decided once, here, from the capability set. Later changes to that set are
        /// not seen by this instance.
        /// </summary>
        public RfRetrieveTestStatsV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Determine if we are supported:
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Method RetrieveTestStatsAsync to execute the RetrieveTestStatsAsync command
        /// </summary>
        /// <returns>Task that the command will execute on</returns>
        public Task RetrieveTestStatsAsync()
        {
            // CreateCommand throws PiccoloProtocolCommandException when unsupported, so nothing is
            // logged or sent in that case.
            IPiccoloCommand<INullResponse> command = this.CreateCommand();

            this._logger?.Debug($"Executing RfRetrieveTestStatsV2()");
            
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Method CreateCommand to create the command object without executing it
        /// </summary>
        /// <returns>The command object for the command</returns>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug($"Creating RfRetrieveTestStatsV2()");
            
            // The service id goes to the command object apart from the payload, because ToBytes
            // leaves it out.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType) ServiceId, ToBytes(), this._isProgrammingLockRequired);
        }

        /// <summary>
        /// Service Id for the command being: RfRetrieveTestStatsV2
        /// </summary>
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// Command Id for the command being: RfRetrieveTestStatsV2
        /// </summary>
        public static byte CmdId { get; } = 19;
        /// <summary>
        /// Sub Command Id for the command being: RfRetrieveTestStatsV2
        /// </summary>
        public static byte SubcmdId { get; } = 13;
        /// <summary>
        /// Gets the test ID for the command
        /// </summary>
        public static RfTestIds TestId { get; } = RfTestIds.RetrieveRfTestResults;

        /// <summary>
        /// Returns the command bytes to be packetized on send for the RfRetrieveTestStatsV2 command
        /// </summary>
        /// <returns>A readonly list of the command bytes</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The payload is four bytes: cmdId 19, subCmdId 13, a length byte of 1, then the
            // one-byte test id 0x0A.
            List<byte> result = new List<byte>
            {
                // Service Id is not included in the command itself
                
                // RfRetrieveTestStatsV2 constants
                
                // 19 RfRetrieveTestStatsV2 cmdIdValue
                19,
                // 13 RfRetrieveTestStatsV2 subCmdIdValue
                13,
                // 1 RfRetrieveTestStatsV2 testId length
                0x01,
                //0A RfRetrieveTestStatsV2 testId
                0x0A
            };

            return result;
        }

        /// <summary>
        /// Given the bytes from packetized on the return, decode them into RfRetrieveTestStatsV2 command
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // RfRetrieveTestStatsV2 command has no response   
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            
            // The indexing reads from the backing array with no check against bytes.Count, so a
            // segment shorter than four bytes may read past its end.
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            
            // The length byte counts the test id bytes that follow it. In the sent form it is 1.
            byte length = bytes.Array[bytes.Offset + 2];

            if (bytes.Array[bytes.Offset + 3] != 0x0A)
            {
                throw new PiccoloProtocolCommandException("Unexpected testId value");
            }
            
            // Examine RemainingBytes for Any unused bytes:
            if (bytes.Count > length + 3)
            {
                // This skips length + 3 bytes. With length 1 that is 4, which is cmdId, subCmdId,
                // the length byte and the test id, so any bytes after those are handed back.
                remainingBytes = bytes.Skip(length + 3);
            }
            else
            {
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }
        }
 
    }
}
