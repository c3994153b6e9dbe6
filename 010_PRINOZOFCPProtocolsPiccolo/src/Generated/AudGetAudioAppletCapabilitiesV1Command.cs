using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Queries the enumeration capabilities of the AudioApplet item; the reply is a set of ints.
    /// </summary>
    internal class AudGetAudioAppletCapabilitiesV1Command : IAudGetAudioAppletCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Index into the adapter capability set that gates this command.
        /// </summary>
        public const int CapabilityBitIndex = 10;
        /// <summary>
        /// Gets whether or not this command is supported by the connected Piccolo
        /// </summary>
        public bool IsSupported { get; }
        /// <summary>
        /// Gets the serviceId of the command
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        /// <summary>
        /// Gets the cmdId of the command
        /// </summary>
        public static byte CmdId { get; } = 0x0A;
        /// <summary>
        /// Gets the enumeration item id of the command
        /// </summary>
        public static QueryableEnumerationDefinitionIds EnumItemId { get; } = QueryableEnumerationDefinitionIds.AudioApplet;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AudGetAudioAppletCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Reads the enumeration capabilities for the audio applets.
        /// </summary>
        public Task<ISet<int>> GetAudioAppletCapabilitiesAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug($"Executing AudGetAudioAppletCapabilitiesV1()");

            
            return this._commandProcessor.ExecuteCommandAsync(command);
            
        }

        /// <summary>
        /// Takes no arguments; the request is always cmdId 0x0A followed by the AudioApplet id as 2
        /// big-endian bytes.
        /// </summary>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            

            _logger?.Debug($"Creating AudGetAudioAppletCapabilitiesV1()");

            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Creates the raw byte data that makes up the execution portion of a command data packet
        /// </summary>
        /// <returns>Byte data representing the Piccolo adapter command</returns>
        public static IReadOnlyList<byte> ToBytes()
            {
                var buffer = new List<byte>();
                // ========================= CmdId (Bitlength: 8 | BitOffset: 0) ========================= 
                        
                buffer.Add(0x0A);
                // ========================= EnumItemId (Bitlength: 16 | BitOffset: 8) ========================= 
                        
                buffer.AddRange(((int)QueryableEnumerationDefinitionIds.AudioApplet).ToBigEndianBytes( 2));

                return buffer;
            }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
            {
                // ========================= CmdId (Bitlength: 8 | BitOffset: 0) ========================= 
                var cmdIdBits = bytes.Array[bytes.Offset];
                if (cmdIdBits != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
                // ========================= EnumItemId (Bitlength: 16 | BitOffset: 8) ========================= 
                
                var enumItemId = bytes.GetUInt16(1);
                // Rejects a request for any enumeration item other than AudioApplet.
                if (enumItemId != (int)QueryableEnumerationDefinitionIds.AudioApplet) throw new PiccoloProtocolCommandException("Unexpected enumItemId value");
                // The request is 3 bytes: cmdId plus the 16-bit item id.
                remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;


            }

    }
}
