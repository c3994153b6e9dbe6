using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implements the NfmiGetCapabilitiesV1Command command
    /// </summary>
    internal class NfmiGetCapabilitiesV1Command : INfmiGetCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Bit index in the capability data this command is supported
        /// </summary>
        public const int CapabilityBitIndex = 1;

        /// <summary>Constructor</summary>
        /// <param name="commandProcessor"></param>
        /// <param name="capabilities"></param>
        /// <param name="logger"></param>
        public NfmiGetCapabilitiesV1Command(
            IPiccoloCommandProcessor                commandProcessor,
            ISet<Int32>                 capabilities,
            ICategorizedLogger          logger)
        {
            _commandProcessor                  = commandProcessor;
            _logger                            = logger;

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
        public static Byte SubcmdId { get; } = 1;

        /// <summary>
        /// No programming lock is needed, so capabilities can be read at any time.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;


        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger          _logger;

        /// <summary>
        /// Execute the NfmiGetCapabilitiesV1 command on the device associated with this instance
        /// </summary>
        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            // CapabilityBitIndex 1 is checked against the set given to the constructor, so the set
            // must already hold this bit for capabilities to be readable at all.
            var command = CreateCommand();
            _logger?.Debug("Executing NfmiGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        

        /// <summary>
        /// Creates a piccolo command with the correct packetization support for 
        /// executing the NfmiGetCapabilitiesV1 command on a device
        /// </summary>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!this.IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating NfmiGetCapabilitiesV1()");
            // The response decodes straight into a set of ints, so no response class or decoder is
            // passed in.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                    (PiccoloServiceType)ServiceId,
                    ToBytes(),
                    _isProgrammingLockRequired);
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
            // Both ID bytes are read without a length check, so a segment shorter than two bytes
            // throws from the indexer.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset+1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Any bytes after the two ID bytes count as remaining, and this command has no
            // arguments of its own.
            remainingBytes = bytes.Count > 2 
                ? bytes.Skip(2) 
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
