/*
 * Builds and decodes the request that makes the device pause for a given period. DelayAsync calls
 * CreateCommand, which checks the capability flag and serializes the period with ToBytes. The
 * payload is wrapped in a command that expects no response payload and is run by the command
 * processor. FromBytes reverses the 4-byte layout that ToBytes writes.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using IReadOnlyList = System.Collections.Generic.IReadOnlyList<byte>;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using ExtendedPacketizationPiccoloCommandWithNullResponse = PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse;

#pragma warning disable CS1591

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>Allows a delay to be injected into the thread of code execution</summary> 
    /// <remarks><para> On Piccolo. Not supported on FW version less than 2.06</para></remarks>
    internal class SysDelayV1Command : ISysDelayV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 11;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger       _logger;
        
        public bool IsSupported { get; }
        
        /// <summary>
        /// Every delay command is built with the programming lock flag set.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        
        public static byte  ServiceId { get; } = 2;
        public static byte  CmdId     { get; } = 16;
        public static byte  SubcmdId  { get; } = CapabilityBitIndex;
        
        public SysDelayV1Command(IPiccoloCommandProcessor   commandProcessor,
                                 ISet<int>                  capabilities,
                                 ICategorizedLogger         logger)
        {
            _commandProcessor = commandProcessor;
            _logger           = logger;
            
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        public Task DelayAsync(ushort period)
        {
            // The command is built first, so an unsupported device throws before anything is
            // logged or sent.
            var command = CreateCommand(period);
            
            _logger?.Debug($"Executing SysDelayV1(period: {period})");
            
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        public IPiccoloCommand<INullResponse> CreateCommand(ushort period)
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            
            // The bounds span the whole ushort range, so no period value falls outside them.
            period.ThrowIfOutOfBounds(nameof(period), (ushort)0, (ushort)65535);

            _logger?.Debug($"Creating SysDelayV1(period: {period})");

            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType) ServiceId,
                                                                           ToBytes(period),
                                                                           _isProgrammingLockRequired);
        }
        
        public static IReadOnlyList ToBytes(ushort period)
        {
            // The frame is command byte 16, subcommand byte 11, then the period as two big-endian
            // bytes; a period of 1000 gives 10 0B 03 E8.
            var payload = new List<byte>()
            {
                CmdId,                     // CmdId Value override
                CapabilityBitIndex         // SubcmdId Value override
            };
            payload.AddRange(period                .ToBigEndianBytes(2));
            return payload;
        }
        
        public static ushort FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)    throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // The period is read from offsets 2 and 3, where ToBytes puts it.
            var period = bytes.GetUInt16(2, true);
            // Bytes beyond the four of this frame are passed on as remaining bytes.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
            return period;
        }
        
    }
}
