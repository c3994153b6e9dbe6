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
    /// Asks which audio applets are active; the reply is a bit set returned as a set of ints.
    /// </summary>
    internal class AudGetAppletsV1Command : IAudGetAppletsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Index into the adapter capability set that gates this command.
        /// </summary>
        public const int CapabilityBitIndex = 7;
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
        public static byte CmdId { get; } = 0x11;
        /// <summary>
        /// Gets the subcmdId of the command
        /// </summary>
        public static byte SubcmdId { get; } = 0x07;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AudGetAppletsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets a bit set representing an array of booleans specifying which applets are active (true) or inactive (false). The most significant bit in the bit set corresponds to element 0 of the bool array.
        /// </summary>
        public Task<ISet<int>> GetAppletsAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug($"Executing AudGetAppletsV1()");

            
            return this._commandProcessor.ExecuteCommandAsync(command);
            
        }

        /// <summary>
        /// Builds the 2-byte request (11 07); the reply is parsed by the ReturningSetOfInts command
        /// type.
        /// </summary>
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            

            _logger?.Debug($"Creating AudGetAppletsV1()");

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
                        
                buffer.Add(0x11);
                // ========================= SubCmdId (Bitlength: 8 | BitOffset: 8) ========================= 
                        
                buffer.Add(0x07);

                return buffer;
            }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
            {
                // ========================= CmdId (Bitlength: 8 | BitOffset: 0) ========================= 
                var cmdIdBits = bytes.Array[bytes.Offset];
                if (cmdIdBits != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
                // ========================= SubCmdId (Bitlength: 8 | BitOffset: 8) ========================= 
                var subCmdIdBits = bytes.Array[bytes.Offset + 1];
                if (subCmdIdBits != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
                // The request is 2 bytes, so anything after byte 2 is handed back as remaining
                // bytes.
                remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;


            }

    }
}
