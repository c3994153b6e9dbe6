/*
 * Asks the device which IMU-related stream ids it supports and returns them as a set of ints.
 * GetStreamCapabilitiesAsync gets a command from CreateCommand, which requires capability bit 33.
 * The request names the queried enumeration by its id. Decoding is left to a command type that
 * returns a set of ints, so no decoder is defined here. FromBytes validates a request frame and
 * returns the bytes after it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class IssGetStreamCapabilitiesV1Command: IIssGetStreamCapabilitiesV1Command
    {
        /// <summary>
        /// Capability bit that gates this query.
        /// </summary>
        public const int CapabilityBitIndex = 33;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 10;
        /// <summary>
        /// Names the enumeration being queried; ToBytes writes it and FromBytes checks it.
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.IssStreamId;
        
        public IssGetStreamCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            this._commandProcessor = commandProcessor; 
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task<ISet<int>> GetStreamCapabilitiesAsync()
        {
            var command =  CreateCommand();
            _logger?.Debug($"Executing IssGetStreamCapabilitiesV1()");
            // No response decoder is involved; the processor's result comes from the set-returning
            // command type.
            return _commandProcessor.ExecuteCommandAsync(command, default);
        }


        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported) throw  new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating IssGetStreamCapabilitiesV1()");
            // Unlike the other requests, no decoder delegate is passed, because this command type
            // parses the reply into a set itself.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired);
        }
        
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>{CmdId};
            // The enumeration id takes two big-endian bytes after the command byte, giving a
            // 3-byte frame.
            bytes.AddRange(((int)(IssGetStreamCapabilitiesV1Command.EnumItemId)).ToBigEndianBytes(2));
            return bytes;
        }
        
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] !=  CmdId) throw new PiccoloProtocolCommandException( "Unexpected cmdId value");
            // The two bytes at offset 1 must equal the enumeration id, or the frame is rejected.
            if (bytes.GetUInt16(1, true) != (int) EnumItemId) throw new PiccoloProtocolCommandException( "Unexpected enumItemId value");
            
            // The request is a fixed 3 bytes, so everything after them is the remainder.
            remainingBytes = bytes.Count > 3 ? bytes.Skip( 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
