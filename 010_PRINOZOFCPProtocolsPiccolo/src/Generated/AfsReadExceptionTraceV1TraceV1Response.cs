using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

// ReSharper disable CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// Response of AfsReadExceptionTraceV1, version 1.0 layout.
    /// Contains the cached contents of the exception trace area.
    internal class AfsReadExceptionTraceV1TraceV1Response: IAfsReadExceptionTraceV1TraceV1Response
    {
    
        /// <summary>Fixed value of VersionMajor, always 1</summary>
        public static byte VersionMajor { get; } = 1;
    
        /// <summary>Fixed value of VersionMinor, always 0</summary>
        public static byte VersionMinor { get; } = 0;
    
        /// <summary>
        /// Creates a new instance from raw bytes
        /// </summary>
        /// <param name="rawBytes">Bytes to create new instance from</param>
        /// <param name="remainingBytes">Bytes not consumed by this constructor</param>
        public AfsReadExceptionTraceV1TraceV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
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
            Filename = values.Filename;
            StackDepth = values.StackDepth;
            Stack = values.Stack;
            Partition = values.Partition;
            FsmStates = values.FsmStates;
    
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(StackDepth, nameof(StackDepth), (ushort)0, (ushort)65535);
            // Stack always has 128 entries, because FromBytes reads a fixed 512 bytes as 4-byte
            // words.
            if (Stack.Count != 128) throw new ArgumentOutOfRangeException(nameof(Stack), FormattableString.Invariant($"Invalid data length of '{Stack.Count}'. The buffer should have at least 128 byte(s) and at most 128 byte(s)."));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Partition, nameof(Partition), (byte)0, (byte)255);
            // Version 1.0 carries 128 state values (384 / 3), unlike the 200 that version 1.2
            // carries.
            if (FsmStates.Count != 128) throw new ArgumentOutOfRangeException(nameof(FsmStates), FormattableString.Invariant($"Invalid data length of '{FsmStates.Count}'. The buffer should have at least 128 byte(s) and at most 128 byte(s)."));
        }
    	
    	/// <summary>
    	/// Creates bytes from raw values
    	/// </summary>
        /// <param name="filename">UTF8 encoded, ensured length 32 bytes</param>
    	/// <param name="stackDepth">0..65535 consuming 2 bytes</param>
    	/// <param name="stack">Collection value with ensured length of 128 entries</param>
    	/// <param name="partition">0..255 consuming 1 byte</param>
    	/// <param name="fsmStates">Collection value with ensured length of 128 entries</param>
    	/// <returns>Byte representation of values</returns>
    	public static IReadOnlyList<byte> ToBytes(string filename, UInt16 stackDepth, IReadOnlyList<UInt32> stack, Byte partition, IReadOnlyList<UInt32> fsmStates)
    	{
    	    var result = new List<byte>();
            // The length prefix counts the bytes that follow it: 2 version + 32 filename + 2 depth
            // + 512 stack + 1 partition + 384 states = 933.
            const uint lengthRead = 933;
            result.AddRange(lengthRead.ToBigEndianBytes(3));
            const byte fixedValueVersionMajor = 1;
            result.AddRange(fixedValueVersionMajor.ToBigEndianBytes(1));
    	
            const byte fixedValueVersionMinor = 0;
            result.AddRange(fixedValueVersionMinor.ToBigEndianBytes(1));
    	
    		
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
    	    // In this version the partition comes after the stack, at offset 551, rather than
    	    // before the filename.
    	    result.AddRange(partition.ToBigEndianBytes(1));
    	    if (fsmStates.Count != 128) throw new ArgumentOutOfRangeException(nameof(fsmStates), FormattableString.Invariant($"Invalid data length of '{fsmStates.Count}'. The buffer should have at least 128 byte(s) and at most 128 byte(s)."));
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
        ///   filename (UTF8 string decoded from byte array of ensured length 32 bytes)
        ///   stackDepth (unsigned 16-bits integer)
        ///   stack (unsigned integer array with decoded byte array of ensured length 512 bytes)
        ///   partition (unsigned 8-bits integer)
        ///   fsmStates (unsigned integer array with decoded byte array of ensured length 384 bytes)
        /// </returns>
    	public static (uint LengthRead, string Filename, ushort StackDepth, IReadOnlyList<uint> Stack, byte Partition, IReadOnlyList<uint> FsmStates) FromBytes(ArraySegment<byte> bytes , out ArraySegment<byte> remainingBytes)
        {
    		if (bytes.Count < 3) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AfsReadExceptionTraceV1");
            var lengthRead = bytes.GetUInt24(0,true);
            // The frame must hold at least lengthRead + 3 bytes; for a full frame that is all
            // 936 bytes written.
            if ((lengthRead < 0 || bytes.Count < lengthRead+3)) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsReadExceptionTraceV1");
    		
            // Fixed data deserialization example = 1
            if (bytes.Array[bytes.Offset + 3] != VersionMajor) throw new PiccoloProtocolCommandException("Unexpected versionMajor value");
    
            // Fixed data deserialization example = 0
            if (bytes.Array[bytes.Offset + 4] != VersionMinor) throw new PiccoloProtocolCommandException("Unexpected versionMinor value");
    
            
            // Unvalidated data deserialization
            var filenameTemp = bytes.Skip(5).Take(32).ToArray();
            // In this layout the filename starts at offset 5, directly after the version bytes.
            var filename = Encoding.UTF8.GetString(filenameTemp);
            var stackDepth = ((bytes.Count < 39)) ? default : bytes.GetUInt16(37,true);
            
            // Unvalidated data deserialization
            var stackTemp = new List<uint>();
            for (var i = 0; i < 512; i= i + 4)
            {
                stackTemp.Add(bytes.GetUInt32(i + 39,true));
            }
    
            var stack = stackTemp.ToArray();
            
            // The partition sits at 551, after the stack that runs from 39 through 550; a shorter
            // frame yields the default value.
            var partition = ((bytes.Count < 552)) ? default : bytes.Array[bytes.Offset + 551];
            
            // Unvalidated data deserialization
            var fsmStatesTemp = new List<uint>();
            for (var i = 0; i < 384; i= i + 3)
            {
                // The state values occupy bytes 552..935.
                fsmStatesTemp.Add(bytes.GetUInt24(i + 552,true));
            }
    
            var fsmStates = fsmStatesTemp.ToArray();
    
            // Consumption is taken from the length prefix, so a prefix of 933 consumes 936 bytes
            // and any bytes after them are returned for the next decoder.
            remainingBytes = bytes.Count > (int)Math.Max(3u, lengthRead+3) ? bytes.Skip((int)Math.Max(3u, lengthRead+3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (lengthRead, filename, stackDepth, stack, partition, fsmStates);
        }
    	
        /// <inheritdoc />
        public uint LengthRead { get; }
    	
        public override string ToString() {
            var str = new System.Text.StringBuilder($"AfsReadExceptionTraceV1TraceV1Response(");
            str.Append($"LengthRead: {LengthRead}");
    	    str.Append($", VersionMajor: {VersionMajor}");
    	    str.Append($", VersionMinor: {VersionMinor}");
    	    str.Append($", Filename: {Filename}");
    	    str.Append($", StackDepth: {StackDepth}");
    	    str.Append($", Stack: [{Stack.Count}]");
    	    str.Append(" ");
    	    for (var i = 0; i < Stack.Count; i++)
    	    {
    	        str.Append($" 0x{Stack[i]:X8}");
    	    }
    	    str.Append($", Partition: {Partition}");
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
        public string Filename { get; }
    
        
        /// <inheritdoc />
        public ushort StackDepth { get; }
    
        
        /// <inheritdoc />
        public IReadOnlyList<uint> Stack { get; }
    	
        /// <inheritdoc />
        public byte Partition { get; }
    
        
        /// <inheritdoc />
        public IReadOnlyList<uint> FsmStates { get; }
    }
}
