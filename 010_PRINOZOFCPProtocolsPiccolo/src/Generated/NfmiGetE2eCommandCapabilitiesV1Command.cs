using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implements the NfmiGetE2eCommandCapabilitiesV1Command command
    /// </summary>
    internal class NfmiGetE2eCommandCapabilitiesV1Command : INfmiGetE2eCommandCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Bit index in the capability data this command is supported
        /// </summary>
        public const int CapabilityBitIndex = 32;

        /// <summary>Constructor</summary>
        /// <param name="commandProcessor"></param>
        /// <param name="capabilities"></param>
        /// <param name="logger"></param>
        public NfmiGetE2eCommandCapabilitiesV1Command(
            IPiccoloCommandProcessor                commandProcessor,
            ISet<Int32>                 capabilities,
            ICategorizedLogger          logger)
        {
            _commandProcessor                  = commandProcessor;
            _logger                            = logger;

            // Bit 32 of the reported capabilities gates this query.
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
        public static Byte CmdId { get; } = 10;

        /// <summary>
        /// Returns the value of the enumeration item returned by this query
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.E2eCommandId;

        /// <summary>
        /// This query needs no programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;


        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger          _logger;

        /// <summary>
        /// Execute the NfmiGetE2eCommandCapabilitiesV1 command on the device associated with this instance
        /// </summary>
        public Task<ISet<Int32>> GetE2eCommandCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing NfmiGetE2eCommandCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Creates a piccolo command with the correct packetization support for 
        /// executing the NfmiGetE2eCommandCapabilitiesV1 command on a device
        /// </summary>
        public IPiccoloCommand<ISet<Int32>> CreateCommand()
        {
            if (!this.IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating NfmiGetE2eCommandCapabilitiesV1()");
            // The reply decodes into a set of ints, so no per-command response class is used.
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
            // This request has no subcommand byte. It is the command byte followed by a 2-byte
            // enumeration item ID, for three bytes in all.
            var rtnVal = new List<Byte>
                         {
                             CmdId
                         };
            // 1006 is written as two big-endian bytes and must match the check in FromBytes. The
            // EnumItemId property is not used to build the packet.
            rtnVal.AddRange(1006.ToBigEndianBytes(2));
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
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            // The ID is read big-endian from offset 1 of the segment, as written by ToBytes.
            if (bytes.GetUInt16(1, true) != 1006) throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
            // The three header bytes are consumed, and anything after them is returned as
            // remaining.
            remainingBytes = bytes.Count > 3 
                ? bytes.Skip(3) 
                : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
