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
    /// Implements the NfmiGetRadioInfoV1Command command
    /// </summary>
    internal class NfmiGetRadioInfoV1Command : INfmiGetRadioInfoV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Bit index in the capability data this command is supported
        /// </summary>
        public const int CapabilityBitIndex = 5;

        /// <summary>Constructor</summary>
        /// <param name="commandProcessor"></param>
        /// <param name="capabilities"></param>
        /// <param name="logger"></param>
        public NfmiGetRadioInfoV1Command(
            IPiccoloCommandProcessor                commandProcessor,
            ISet<Int32>                 capabilities,
            ICategorizedLogger          logger)
        {
            _commandProcessor                  = commandProcessor;
            _logger                            = logger;

            // Bit 5 of the reported capabilities gates this query. When the bit is missing,
            // CreateCommand throws.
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
        public static Byte SubcmdId { get; } = 5;

        /// <summary>
        /// Radio info can be read without the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;


        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger          _logger;

        /// <summary>
        /// Execute the NfmiGetRadioInfoV1 command on the device associated with this instance
        /// </summary>
        public Task<INfmiGetRadioInfoV1Response> GetRadioInfoAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing NfmiGetRadioInfoV1()");
            // The returned task carries any decoding exception raised by ResponseDecoder.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        private INfmiGetRadioInfoV1Response ResponseDecoder(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
             => DecodeResponseFromAid(responseFromAid,
                                out remainingBytes,
                                _logger);

        /// <summary>
        /// Attempt to decode a response returned by the device
        /// </summary>
        public static INfmiGetRadioInfoV1Response DecodeResponseFromAid(
            ArraySegment<byte>            responseFromAid,
            out ArraySegment<byte>           remainingBytes,
            ICategorizedLogger                                      logger = null)
        {
            // This type is not shown here. Its parse sets remainingBytes for whatever follows the
            // frame.
            var rtnVal = new NfmiGetRadioInfoV1Response(
                responseFromAid,
                out remainingBytes);
            logger?.Debug($"Decoded {rtnVal}");
            return rtnVal;
        }

        /// <summary>
        /// Creates a piccolo command with the correct packetization support for 
        /// executing the NfmiGetRadioInfoV1 command on a device
        /// </summary>
        public IPiccoloCommand<INfmiGetRadioInfoV1Response> CreateCommand()
        {
            // The support check comes first, so an unsupported device is never sent the request.
            if (!this.IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating NfmiGetRadioInfoV1()");
            return new ExtendedPacketizationPiccoloCommand<INfmiGetRadioInfoV1Response>(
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
            // Both ID bytes are indexed without a length check, so input shorter than two bytes
            // throws from the indexer.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset+1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 
                ? bytes.Skip(2) 
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
