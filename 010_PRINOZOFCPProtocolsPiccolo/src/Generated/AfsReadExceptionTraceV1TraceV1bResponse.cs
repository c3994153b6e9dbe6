using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

// ReSharper disable CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// Response of AfsReadExceptionTraceV1, version 1.2 layout.
    /// Contains the cached contents of the exception trace area.
    internal class AfsReadExceptionTraceV1TraceV1bResponse: IAfsReadExceptionTraceV1TraceV1bResponse
    {
    
        /// <summary>Fixed value of VersionMajor, always 1</summary>
        public static byte VersionMajor { get; } = 1;
    
        /// <summary>Fixed value of VersionMinor, always 2</summary>
        public static byte VersionMinor { get; } = 2;
    
        /// <summary>
        /// Creates a new instance from raw bytes
        /// </summary>
        /// <param name="rawBytes">Bytes to create new instance from</param>
        /// <param name="remainingBytes">Bytes not consumed by this constructor</param>
        public AfsReadExceptionTraceV1TraceV1bResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
            // FromBytes checks the length prefix and both version bytes before any field is
            // copied, so a short frame or a different layout version throws here and no property
            // is set.
            var values = FromBytes(rawBytes , out remainingBytes);
            // The payload keeps only the bytes this response consumed; when nothing follows, the
            // whole input segment is kept as is.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array,rawBytes.Offset,remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            LengthRead = values.LengthRead;
            Partition = values.Partition;
            NfmiError = values.NfmiError;
            Filename = values.Filename;
            StackDepth = values.StackDepth;
            Stack = values.Stack;
            FsmStates = values.FsmStates;
    
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Partition, nameof(Partition), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(StackDepth, nameof(StackDepth), (ushort)0, (ushort)65535);
            // Stack always has 128 entries, because FromBytes reads a fixed 512 bytes as 4-byte
            // words (512 / 4 = 128).
            if (Stack.Count != 128) throw new ArgumentOutOfRangeException(nameof(Stack), FormattableString.Invariant($"Invalid data length of '{Stack.Count}'. The buffer should have at least 128 byte(s) and at most 128 byte(s)."));
            // FsmStates always has 200 entries, because FromBytes reads a fixed 600 bytes as
            // 3-byte values (600 / 3 = 200).
            if (FsmStates.Count != 200) throw new ArgumentOutOfRangeException(nameof(FsmStates), FormattableString.Invariant($"Invalid data length of '{FsmStates.Count}'. The buffer should have at least 200 byte(s) and at most 200 byte(s)."));
        }
    	
    	/// <summary>
    	/// Creates bytes from raw values
    	/// </summary>
    	/// <param name="partition">0..255 consuming 1 byte</param>
    	/// <param name="nfmiError">Error value consuming 1 byte</param>
        /// <param name="filename">UTF8 encoded, ensured length 32 bytes</param>
    	/// <param name="stackDepth">0..65535 consuming 2 bytes</param>
    	/// <param name="stack">Collection value with ensured length of 128 entries</param>
    	/// <param name="fsmStates">Collection value with ensured length of 200 entries</param>
    	/// <returns>Byte representation of values</returns>
    	public static IReadOnlyList<byte> ToBytes(Byte partition, NfmiErrors nfmiError, string filename, UInt16 stackDepth, IReadOnlyList<UInt32> stack, IReadOnlyList<UInt32> fsmStates)
    	{
    	    var result = new List<byte>();
            // The length prefix counts the bytes that follow it: 2 version + 1 partition + 1 error
            // + 32 filename + 2 depth + 512 stack + 2 gap + 600 states = 1152.
            const uint lengthRead = 1152;
            result.AddRange(lengthRead.ToBigEndianBytes(3));
            const byte fixedValueVersionMajor = 1;
            result.AddRange(fixedValueVersionMajor.ToBigEndianBytes(1));
    	
            const byte fixedValueVersionMinor = 2;
            result.AddRange(fixedValueVersionMinor.ToBigEndianBytes(1));
    	
    	
    	    result.AddRange(partition.ToBigEndianBytes(1));
    	    // The error enum is written as a single byte, so only values 0..255 survive the round
    	    // trip.
    	    result.AddRange(((int) nfmiError).ToBigEndianBytes(1));
    		
            // Unvalidated data serialization
            var tempListFilename = new List<byte>();
            if (!string.IsNullOrEmpty(filename))
            {
                tempListFilename.AddRange(Encoding.UTF8.GetBytes(filename));
            }
            // The filename field is always 32 bytes, so a longer UTF-8 name is cut to that length
            // and a null or empty name becomes an empty field of that size.
            result.AddRange(tempListFilename.TakeAndEnsureLength(32));
    	    result.AddRange(stackDepth.ToBigEndianBytes(2));
    	    if (stack.Count != 128) throw new ArgumentOutOfRangeException(nameof(stack), FormattableString.Invariant($"Invalid data length of '{stack.Count}'. The buffer should have at least 128 byte(s) and at most 128 byte(s)."));
    	    var stackTempList = new List<byte>();
            foreach (var stackTemp in stack)
            {
                stackTempList.AddRange(stackTemp.ToBigEndianBytes(4));
            }
            result.AddRange(stackTempList);
            // This branch can never run, because the count check above already throws unless there
            // are exactly 128 entries.
            if (stack.Count < 128)
            {
                result.AddRange(new byte[128 - (stack.Count * 4)]);
            }
            // These two zero bytes keep the state values at offset 555, after the stack that ends
            // at 41 + 512 = 553.
            result.AddRange(new byte[2]);
    	    if (fsmStates.Count != 200) throw new ArgumentOutOfRangeException(nameof(fsmStates), FormattableString.Invariant($"Invalid data length of '{fsmStates.Count}'. The buffer should have at least 200 byte(s) and at most 200 byte(s)."));
    	    var fsmStatesTempList = new List<byte>();
            foreach (var fsmStatesTemp in fsmStates)
            {
                // Each state value keeps only its low 24 bits on the wire.
                fsmStatesTempList.AddRange(fsmStatesTemp.ToBigEndianBytes(3));
            }
            result.AddRange(fsmStatesTempList);
    	    if (result.Count < 3) result.AddRange(new byte[3 - result.Count]);
    		return result;
    	}
    	
    	
    	/// <summary>
    	/// Decode bytes into expected values of response
    	/// </summary>
        /// <param name="bytes">Bytes to decode</param>
    	/// <param name="remainingBytes">Bytes remaining after decode</param>
        /// <returns>
        /// A tuple containing
        ///   lengthRead (unsigned 24-bits integer): bytes to follow (3 .. N)
        ///   partition (unsigned 8-bits integer)
        ///   nfmiError (unsigned 8-bits integer)
        ///   filename (UTF8 string decoded from byte array of ensured length 32 bytes)
        ///   stackDepth (unsigned 16-bits integer)
        ///   stack (unsigned integer array with decoded byte array of ensured length 512 bytes)
        ///   fsmStates (unsigned integer array with decoded byte array of ensured length 600 bytes)
        /// </returns>
    	public static (uint LengthRead, byte Partition, NfmiErrors NfmiError, string Filename, ushort StackDepth, IReadOnlyList<uint> Stack, IReadOnlyList<uint> FsmStates) FromBytes(ArraySegment<byte> bytes , out ArraySegment<byte> remainingBytes)
        {
    		if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AfsReadExceptionTraceV1");
            var lengthRead = bytes.GetUInt24(0,true);
            // The frame must hold at least lengthRead + 3 bytes; for a full frame that is all
            // 1155 bytes that ToBytes writes.
            if ((lengthRead < 0 || bytes.Count < lengthRead+3)) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsReadExceptionTraceV1");
    		
            // Fixed data deserialization example = 1
            if (bytes.Array[bytes.Offset + 3] != VersionMajor) throw new PiccoloProtocolCommandException("Unexpected versionMajor value");
    
            // Fixed data deserialization example = 2
            if (bytes.Array[bytes.Offset + 4] != VersionMinor) throw new PiccoloProtocolCommandException("Unexpected versionMinor value");
    
            // A frame that ends before this offset yields the default value, not an exception.
            var partition = ((bytes.Count < 6)) ? default : bytes.Array[bytes.Offset + 5];
            
            var nfmiError = ((bytes.Count < 7)) ? default : (NfmiErrors)bytes.Array[bytes.Offset + 6];
            
            // Unvalidated data deserialization
            var filenameTemp = bytes.Skip(7).Take(32).ToArray();
            var filename = Encoding.UTF8.GetString(filenameTemp);
            // The stack depth is read big-endian from bytes 39..40, right after the 32-byte
            // filename that starts at 7.
            var stackDepth = ((bytes.Count < 41)) ? default : bytes.GetUInt16(39,true);
            
            // Unvalidated data deserialization
            var stackTemp = new List<uint>();
            for (var i = 0; i < 512; i= i + 4)
            {
                // The stack words occupy bytes 41..552.
                stackTemp.Add(bytes.GetUInt32(i + 41,true));
            }
    
            var stack = stackTemp.ToArray();
            
            // Unvalidated data deserialization
            var fsmStatesTemp = new List<uint>();
            for (var i = 0; i < 600; i= i + 3)
            {
                // The state values start at 555 and occupy bytes 555..1154, skipping the two-byte
                // gap after the stack.
                fsmStatesTemp.Add(bytes.GetUInt24(i + 555,true));
            }
    
            var fsmStates = fsmStatesTemp.ToArray();
    
            // Consumption is taken from the length prefix rather than from the fields read, so a
            // prefix of 1152 consumes 1155 bytes and any bytes after them are returned for the
            // next decoder.
            remainingBytes = bytes.Count > (int)Math.Max(3u, lengthRead+3) ? bytes.Skip((int)Math.Max(3u, lengthRead+3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (lengthRead, partition, nfmiError, filename, stackDepth, stack, fsmStates);
        }
    	
        /// <inheritdoc />
        public uint LengthRead { get; }
    	
        public override string ToString() {
            var str = new System.Text.StringBuilder($"AfsReadExceptionTraceV1TraceV1bResponse(");
            str.Append($"LengthRead: {LengthRead}");
    	    str.Append($", VersionMajor: {VersionMajor}");
    	    str.Append($", VersionMinor: {VersionMinor}");
    	    str.Append($", Partition: {Partition}");
    	    str.Append($", NfmiError: {NfmiError}");
    	    str.Append($", Filename: {Filename}");
    	    str.Append($", StackDepth: {StackDepth}");
    	    str.Append($", Stack: [{Stack.Count}]");
    	    str.Append(" ");
    	    for (var i = 0; i < Stack.Count; i++)
    	    {
    	        str.Append($" 0x{Stack[i]:X8}");
    	    }
    	    str.Append($", FsmStates: [{FsmStates.Count}]");
    	    str.Append(" ");
    	    for (var i = 0; i < FsmStates.Count; i++)
    	    {
    	        str.Append($" 0x{FsmStates[i]:X8}");
    	    }
    		str.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            str.Append(")");
            return str.ToString();
    	}
    	
        /// <inheritdoc/>
        /// <returns>Byte representation of values contained in this instance</returns>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    	
    	//Backing field for byte payload
        private readonly ArraySegment<byte> _rawBytes;
    	
        /// <inheritdoc />
        public byte Partition { get; }
    
        
        /// <inheritdoc />
        public NfmiErrors NfmiError { get; }
    
        
        /// <inheritdoc />
        public string Filename { get; }
    
        
        /// <inheritdoc />
        public ushort StackDepth { get; }
    
        
        /// <inheritdoc />
        public IReadOnlyList<uint> Stack { get; }
    
        
        /// <inheritdoc />
        public IReadOnlyList<uint> FsmStates { get; }
    }
}
