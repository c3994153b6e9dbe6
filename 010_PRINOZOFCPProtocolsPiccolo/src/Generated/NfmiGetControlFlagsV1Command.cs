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
    /// Implements the NfmiGetControlFlagsV1Command command
    /// </summary>
    internal class NfmiGetControlFlagsV1Command : INfmiGetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Bit index in the capability data this command is supported
        /// </summary>
        public const int CapabilityBitIndex = 3;

        /// <summary>Constructor</summary>
        /// <param name="commandProcessor"></param>
        /// <param name="capabilities"></param>
        /// <param name="logger"></param>
        public NfmiGetControlFlagsV1Command(
            IPiccoloCommandProcessor                commandProcessor,
            ISet<Int32>                 capabilities,
            ICategorizedLogger          logger)
        {
            _commandProcessor                  = commandProcessor;
            _logger                            = logger;

            // Bit 3 of the reported capabilities gates this command. When the bit is missing,
            // CreateCommand and GetControlFlagsAsync throw.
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
        public static Byte SubcmdId { get; } = 3;

        /// <summary>
        /// Reading the flags needs no programming lock, unlike the audio quality test results.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;


        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger          _logger;

        /// <summary>
        /// Execute the NfmiGetControlFlagsV1 command on the device associated with this instance
        /// </summary>
        public Task<INfmiGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing NfmiGetControlFlagsV1()");
            // The task completes with a response decoded by ResponseDecoder, which uses this
            // instance's logger.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        /// <summary>
        /// This instance wrapper binds the logger, so the command object can call a two-argument
        /// decoder.
        /// </summary>
        private INfmiGetControlFlagsV1Response ResponseDecoder(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
             => DecodeResponseFromAid(responseFromAid,
                                out remainingBytes,
                                _logger);

        /// <summary>
        /// Attempt to decode a response returned by the device
        /// </summary>
        public static INfmiGetControlFlagsV1Response DecodeResponseFromAid(
            ArraySegment<byte>            responseFromAid,
            out ArraySegment<byte>           remainingBytes,
            ICategorizedLogger                                      logger = null)
        {
            // The constructor throws when the length byte claims more data than was received.
            var rtnVal = new NfmiGetControlFlagsV1Response(
                responseFromAid,
                out remainingBytes);
            logger?.Debug($"Decoded {rtnVal}");
            return rtnVal;
        }

        /// <summary>
        /// Creates a piccolo command with the correct packetization support for 
        /// executing the NfmiGetControlFlagsV1 command on a device
        /// </summary>
        public IPiccoloCommand<INfmiGetControlFlagsV1Response> CreateCommand()
        {
            if (!this.IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating NfmiGetControlFlagsV1()");
            // Extended packetization is used, and the request body is only the command and
            // subcommand bytes.
            return new ExtendedPacketizationPiccoloCommand<INfmiGetControlFlagsV1Response>(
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
            // The first two bytes must match, or a protocol exception is thrown. No count check
            // comes first.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset+1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 
                ? bytes.Skip(2) 
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
