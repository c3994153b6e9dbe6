/*
 * Sends a block of bytes to the device and returns the data it sends back. EchoAsync goes through
 * CreateCommand, which checks the capability flag and the buffer size and serializes the data with
 * ToBytes. CreateCommand also attaches ResponseDecoder, so the command processor can turn the
 * reply into the byte array of the returned task. Unlike the copy, delay and erase commands, the
 * echo command is built without the programming lock. FromBytes parses the request layout that
 * ToBytes writes, and DecodeResponseFromAid handles the reply.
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
using ExtendedPacketizationPiccoloCommand = PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommand<byte[]>;
using ExtendedPacketizationPiccoloCommandWithNullResponse = PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse;

#pragma warning disable CS1591

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>Requests the AMP returns data to the AID</summary> 
    /// <remarks><para> On Piccolo. Not supported on FW version less than 2.06</para></remarks>
    internal class InternalSysEchoV1Command : IInternalSysEchoV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 23;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger       _logger;
        
        public bool IsSupported { get; }
        
        /// <summary>
        /// False, so echo requests are created without needing the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        
        public static byte  ServiceId { get; } = 2;
        public static byte  CmdId     { get; } = 16;
        public static byte  SubcmdId  { get; } = CapabilityBitIndex;
        
        public InternalSysEchoV1Command(IPiccoloCommandProcessor   commandProcessor,
                                        ISet<int>                  capabilities,
                                        ICategorizedLogger         logger)
        {
            _commandProcessor = commandProcessor;
            _logger           = logger;
            
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        public Task<byte[]> EchoAsync(IReadOnlyList  inputData)
        {
            var command = CreateCommand(inputData);
            
            _logger?.Debug($"Executing SysEchoV1(inputData: {inputData.ToHexString(" ")})");
            
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        /// <summary>
        /// Instance wrapper that binds the class logger to the static decoder, giving the command a
        /// delegate with the expected shape.
        /// </summary>
        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        
        public static byte[] DecodeResponseFromAid(ArraySegment<byte>  responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The whole reply is taken as output data with no header stripped, so remainingBytes
            // is always the empty array.
            var outputData = responseFromAid.Skip(0).ToArray<byte>();
            
            logger?.Debug($"Decoded SysEchoV1Response(outputData: {outputData.ToHexString(" ")})");
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            return outputData;
        }
        
        public IPiccoloCommand<byte[]> CreateCommand(IReadOnlyList  inputData)
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            
            // Checked before Count is read, since the length test below dereferences inputData.
            inputData.ThrowIfNull(nameof(inputData));
            
            // Count cannot be negative, so the real limit is 65535 bytes, the most the 2-byte
            // length field in ToBytes can state; an empty buffer is allowed.
            if (inputData.Count < 0 || inputData.Count > 65535) throw new ArgumentOutOfRangeException(nameof(inputData),  FormattableString.Invariant($"Invalid data length of '{inputData.Count}'. The buffer should have at least 0 byte(s) and at most 65535 byte(s)."));

            _logger?.Debug($"Creating SysEchoV1(inputData: {inputData.ToHexString(" ")})");

            return new ExtendedPacketizationPiccoloCommand((PiccoloServiceType) ServiceId,
                                                           ToBytes(inputData),
                                                           _isProgrammingLockRequired,
                                                           ResponseDecoder);
        }
        
        public static IReadOnlyList ToBytes(IReadOnlyList  inputData)
        {
            var payload = new List<byte>();
            payload.Add(CmdId);
            payload.Add(CapabilityBitIndex);
            // The length prefix counts the data bytes; for data AA BB the frame is 10 17 00 02 AA
            // BB.
            var length = (ushort)inputData.Count;
            payload.AddRange(length                .ToBigEndianBytes(2));
            // ToBytes is public and static and can be called without CreateCommand, so it repeats
            // the size check itself.
            if (inputData.Count < 0 || inputData.Count > 65535) throw new ArgumentOutOfRangeException(nameof(inputData),  FormattableString.Invariant($"Invalid data length of '{inputData.Count}'. The buffer should have at least 0 byte(s) and at most 65535 byte(s)."));
            payload.AddRange(inputData);
            return payload;
        }
        
        public static IReadOnlyList FromBytes(System.ArraySegment<byte> bytes, out System.ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)    throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // The declared length comes from offsets 2 and 3, and the data is taken from offset 4,
            // at most that many bytes.
            var length = bytes.GetUInt16(2, true);
            // A segment shorter than 4 bytes yields an empty array.
            var outputData = bytes.Count < 4 ? Array.Empty<byte>() : bytes.Skip(4).Take(length).ToArray();
            // Data beyond the four header bytes plus the declared length is returned as remaining
            // bytes.
            remainingBytes = bytes.Count > (length + 4) ? bytes.Skip(length + 4) : PiccoloProtocolExtensions.EmptyByteArray;
            return outputData;
        }
        
    }
}
