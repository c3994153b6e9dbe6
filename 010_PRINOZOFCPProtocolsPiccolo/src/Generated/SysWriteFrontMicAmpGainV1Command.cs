/*
 * Writes the front microphone amplifier gain as a one-byte manufacturing data record with id
 * 0x58A. WriteFrontMicAmpGainAsync builds the command through CreateCommand, which only checks the
 * capability. It then passes the command to the processor with the programming lock requested and
 * no response payload. ToBytes produces a fixed six-byte frame. FromBytes checks the command,
 * subcommand and id before it reads the gain back.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class SysWriteFrontMicAmpGainV1Command : ISysWriteFrontMicAmpGainV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 15;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }
        
        private readonly bool _isProgrammingLockRequired = true;
        
        public SysWriteFrontMicAmpGainV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once, so the stored flag does not follow later changes to the capability
            // set.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task WriteFrontMicAmpGainAsync(InputSourceAmpGains ampGain)
        {
            var command = CreateCommand(ampGain);
            // Logged after CreateCommand has run, so an unsupported device throws before this
            // entry appears.
            _logger?.Debug($"Executing SysWriteFrontMicAmpGainV1(ampGain: InputSourceAmpGains.{ampGain})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        public IPiccoloCommand<INullResponse> CreateCommand(InputSourceAmpGains ampGain)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            // ampGain gets no range or enum-definition check, so any value is passed on to
            // ToBytes.
            _logger?.Debug($"Creating SysWriteFrontMicAmpGainV1(ampGain: InputSourceAmpGains.{ampGain})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(ampGain),
                _isProgrammingLockRequired);
        }
        
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 15;
        public static DeviceManufacturingDataIds Id => DeviceManufacturingDataIds.FrontMicAmpGain;

        public static IReadOnlyList<byte> ToBytes(InputSourceAmpGains ampGain)
        {
            var bytes = new List<byte>
            {
                CmdId,
                SubcmdId
            };
            
            // One gain byte plus the two id bytes gives 3, so the whole frame is 6 bytes.
            byte byteCount = (1) + 2;
            bytes.Add(byteCount);
            
            bytes.AddRange(((ushort)0x58A).ToBigEndianBytes(2));
            // The enum is converted to int and written with a width of one byte. This is the
            // single byte FromBytes reads back from position 5.
            bytes.AddRange(((int)ampGain).ToBigEndianBytes(1));
            
            return bytes;
        }
        
        public static InputSourceAmpGains FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var cmdId = bytes.Array[bytes.Offset];
            if (cmdId != CmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            }
            
            var subcmdId = bytes.Array[bytes.Offset + 1];
            if (subcmdId != SubcmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            }
            
            var byteCount = bytes.Array[bytes.Offset + 2];
            
            var id = bytes.GetUInt16(3);
            if (id != 0x58A)
            {
                throw new PiccoloProtocolCommandException($"Unexpected id value");
            }

            // If the segment ends before position 5, the gain falls back to enum value 0 rather
            // than throwing.
            InputSourceAmpGains ampGain = (InputSourceAmpGains)(bytes.Count >= 6 ? bytes.Array[bytes.Offset + 5] : 0);
            
            // With a count of 3 the frame ends at position 6, and anything after that is returned
            // as remainingBytes.
            remainingBytes = bytes.Count > (byteCount + 3) ? bytes.Skip(byteCount + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return ampGain;
        }
    }
}
