using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implements the NfmiGetAudioQualityTestResultsV1Command command
    /// </summary>
    internal class NfmiGetAudioQualityTestResultsV1Command : INfmiGetAudioQualityTestResultsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Bit index in the capability data this command is supported
        /// </summary>
        public const int CapabilityBitIndex = 13;

        /// <summary>Constructor</summary>
        /// <param name="commandProcessor"></param>
        /// <param name="capabilities"></param>
        /// <param name="logger"></param>
        public NfmiGetAudioQualityTestResultsV1Command(
            IPiccoloCommandProcessor                commandProcessor,
            ISet<Int32>                 capabilities,
            ICategorizedLogger          logger)
        {
            // The logger may be null, since every use of it goes through ?.
            _commandProcessor                  = commandProcessor;
            _logger                            = logger;

            // The capability set is read once, so IsSupported does not change when the device
            // later reports new capabilities.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
         }

        /// <summary>
        /// Returns whether this command is supported by the device (based on
        /// the reported capabilities)
        /// </summary>
        public Boolean IsSupported { get; }


        /// <summary>
        /// Returns the service this command is part of
        /// </summary>
        public static Byte ServiceId { get; } = 2;

        /// <summary>
        /// Returns the hex value of this command
        /// </summary>
        public static Byte CmdId { get; } = 20;

        /// <summary>
        /// Returns the hex value of the subcommand this command represents
        /// </summary>
        public static Byte SubcmdId { get; } = 13;

        /// <summary>
        /// This is the only command in this group that requires the programming lock, so it can
        /// fail where the other NFMI reads succeed.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;


        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger          _logger;

        /// <summary>
        /// Execute the NfmiGetAudioQualityTestResultsV1 command on the device associated with this instance
        /// </summary>
        public Task<INfmiGetAudioQualityTestResultsV1Response> GetAudioQualityTestResultsAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing NfmiGetAudioQualityTestResultsV1()");
            // CreateCommand throws synchronously when the command is unsupported, so that error is
            // raised before any task is returned.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        private INfmiGetAudioQualityTestResultsV1Response ResponseDecoder(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
             => DecodeResponseFromAid(responseFromAid,
                                out remainingBytes,
                                _logger);

        /// <summary>
        /// Attempt to decode a response returned by the device
        /// </summary>
        public static INfmiGetAudioQualityTestResultsV1Response DecodeResponseFromAid(
            ArraySegment<byte>            responseFromAid,
            out ArraySegment<byte>           remainingBytes,
            ICategorizedLogger                                      logger = null)
        {
            // Decoding can throw ArgumentOutOfRangeException on a short response, and the bounds
            // checks in the response constructor can throw too.
            var rtnVal = new NfmiGetAudioQualityTestResultsV1Response(
                responseFromAid,
                out remainingBytes);
            logger?.Debug($"Decoded {rtnVal}");
            return rtnVal;
        }

        /// <summary>
        /// Creates a piccolo command with the correct packetization support for 
        /// executing the NfmiGetAudioQualityTestResultsV1 command on a device
        /// </summary>
        public IPiccoloCommand<INfmiGetAudioQualityTestResultsV1Response> CreateCommand()
        {
            // Support is checked before any bytes are built, so an unsupported device never
            // receives the request.
            if (!this.IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating NfmiGetAudioQualityTestResultsV1()");
            return new ExtendedPacketizationPiccoloCommand<INfmiGetAudioQualityTestResultsV1Response>(
                    (PiccoloServiceType)ServiceId,
                    ToBytes(),
                    _isProgrammingLockRequired,
                    ResponseDecoder);
        }

        /// <summary>
        /// Serialize all command specific items into an command packet representing this instance
        /// </summary>
        /// <returns>A byte list (.NET) suitable for serialization by a call to AIDng.NET</returns>
        public static IReadOnlyList<Byte> ToBytes()
        {
            var rtnVal = new List<Byte> {CmdId, SubcmdId};
            return rtnVal;
        }
        
        /// <summary>
        /// Deserialize the command packet into the values of all arguments in this command packet 
        /// </summary>
        /// <param name="bytes">Serialized bytes received for this command packet</param>
        /// <param name="remainingBytes">Returns any remaining bytes in the bytes array once this object is deserialized</param>
        public static void FromBytes(
            ArraySegment<Byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // Two bytes are read without a length check, so a segment shorter than two bytes
            // throws from the array indexer.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset+1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 
                ? bytes.Skip(2) 
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
