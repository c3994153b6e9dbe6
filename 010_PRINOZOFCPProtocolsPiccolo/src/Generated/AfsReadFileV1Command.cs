using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;

// ReSharper disable CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Piccolo command AfsReadFileV1.
    /// This command reads the contents of a file
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    internal class AfsReadFileV1Command : IAfsReadFileV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This bit in the device's capability set decides IsSupported; CreateCommand throws when
        /// the bit is absent.
        /// </summary>
        public const int CapabilityBitIndex = 14;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsReadFileV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
    
        /// <inheritdoc />
        public bool IsSupported { get; }

        /// <summary>
        /// Identifier value of ServiceId, always 2
        /// </summary>
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedMember.Global
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// Identifier value of CmdId, always 46
        /// </summary>
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once UnusedMember.Global
        public static byte CmdId { get; } = 46;
    	
        /// <summary>
        /// The command is sent with this flag set, so the read is issued as requiring the
        /// programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
    	/// <inheritdoc />
        public Task<byte[]> ReadFileAsync(uint length, uint offset)
        {
            var command = CreateCommand(length, offset);
            _logger?.Debug($"Executing AfsReadFileV1(length: {length}, offset: {offset})");
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The whole response becomes the file data with no length prefix or header checked,
            // and everything is consumed.
            var data = responseFromAid.Skip(0).ToArray();
            logger?.Debug($"Decoded AfsReadFileV1Response(data: {data.ToHexString(" ")})");
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            return data;
        }
    	
        /// <inheritdoc />
        public IPiccoloCommand<byte[]> CreateCommand(uint length, uint offset)
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            // Both values are limited to 24 bits because ToBytes writes each in 3 bytes.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(length, nameof(length), 0u, 16777215u);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(offset, nameof(offset), 0u, 16777215u);
            _logger?.Debug($"Creating AfsReadFileV1(length: {length}, offset: {offset})");
            // The packet is sent under the service id, and the command id travels as the first
            // payload byte written by ToBytes.
            return new ExtendedPacketizationPiccoloCommand<byte[]>((PiccoloServiceType)ServiceId, ToBytes(length, offset), _isProgrammingLockRequired, ResponseDecoder);
        }
    	
    	/// <summary>
    	/// Creates bytes from raw values
    	/// </summary>
    	/// <param name="length">0..16777215 consuming 3 bytes</param>
    	/// <param name="offset">0..16777215 consuming 3 bytes</param>
    	/// <returns>Byte representation of values</returns>
    	public static IReadOnlyList<byte> ToBytes(uint length, uint offset)
    	{
    	    // The layout is a 1-byte command id, then length and offset as 3-byte big-endian
    	    // values, for 7 bytes in all.
    	    var result = new List<byte>() { (byte)46 };
    	    result.AddRange(length.ToBigEndianBytes(3));
    	    result.AddRange(offset.ToBigEndianBytes(3));
    		return result;
    	}
    	
    	/// <summary>
    	/// Decode bytes into expected values for command
    	/// </summary>
        /// <param name="bytes">Bytes to decode</param>
    	/// <param name="remainingBytes">Bytes remaining after decode</param>
        /// <returns>
        /// A tuple containing
        ///   length (unsigned 24-bits integer)
        ///   offset (unsigned 24-bits integer)
        /// </returns>
    	public static (uint Length, uint Offset) FromBytes(ArraySegment<byte> bytes , out ArraySegment<byte> remainingBytes)
        {
            // Fixed data deserialization example = 46
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
    
            var length = bytes.GetUInt24(1,true);
            
            var offset = bytes.GetUInt24(4,true);
    
            // Anything after the fixed 7 bytes is returned unconsumed.
            remainingBytes = bytes.Count > 7 ? bytes.Skip(7) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, offset);
        }
    }
}
