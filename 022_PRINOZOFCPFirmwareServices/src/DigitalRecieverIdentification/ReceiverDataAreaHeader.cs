using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification
{
    public class ReceiverDataAreaHeader : IReceiverDataAreaHeader
    {
		public const int MinimumHeaderLength = 17;
		public const ushort DefinedKeywordValue = 0x64A9; //Defined for receiver data area
		
		/// <summary>
		/// Version field that defines the type of header data.
		/// Reformatted for disambiguity.
		/// </summary>
		public int Keyword { get; }

		/// <summary>
		/// Docs describe x.y version but implement it as a single value with both major ver and minor revision in it.
		/// This accounts for that instead of following the docs.
		/// </summary>
		public int MajorVersion { get; }
		
		/// <summary>
		/// Docs describe x.y version but implement it as a single value with both major ver and minor revision in it.
		/// This accounts for that instead of following the docs.
		/// </summary>
		public int MinorVersion { get; }

		/// <summary>
		/// Length of data
		/// </summary>
		public uint DataLength { get; }

		/// <summary>
		/// Data area start offset
		/// </summary>
		public uint DataStartOffset { get; }

		/// <summary>
		/// Size of memory = 64KB for ACE platform
		/// </summary>
		public uint TotalMemorySize { get; }
		
		/// <summary>
		/// Validity of page / page write length etc.
		/// </summary>
		public uint MemoryPageSize { get; }

		/// <summary>
		/// Serial flash = 1
		/// </summary>
		public int MemoryType { get; }

		/// <summary>
		/// ms of delay after starting EEPROM write of one page before anything else can be written.
		/// 0xff = page write in progress
		/// </summary>
		public int MemoryPageWriteTimeMilliseconds { get; }
		
		/// <summary>
		/// Reads the fixed 17-byte layout starting at offset; multi-byte values come from GetUInt16
		/// and GetUInt32 as those extensions decode them.
		/// </summary>
		public ReceiverDataAreaHeader(byte[] headerData, int offset = 0)
		{
			if (headerData == null)
			{
				throw new ArgumentNullException(nameof(headerData));
			}
			
			if (headerData.Length - offset < MinimumHeaderLength)
			{
				throw new ArgumentOutOfRangeException(nameof(headerData), $"Expected at least {MinimumHeaderLength} bytes but received only {headerData.Length - offset}");
			}

			// To make life easier we are using the same approach
			// as ACE Manager and the P1 tooling as we know it works.
			
			// ACE Header structure
//			  Keyword[2 bytes] = 0x64A9
//			  Revision[3 bytes] = Major[1] filled with 0x63 | Minor[2]
//			  Data Length[3] 
//			  Data Start Offset[2]
//			  Size of Memory[3]
//			  Memory page size[2]
//			  Memory type[1]
//			  Memory page write time[1]
			
			// The major minor encode is standard so it is not
			// written it is used to decode. Just another standard followed.
			
			// Other devices are not tested yet so we will see if this works 
			// across all responses from all things.
			
			this.Keyword = headerData.GetUInt16(offset);
			offset += 2;

			this.MajorVersion = headerData[offset++];
			this.MinorVersion = headerData.GetUInt16(offset);
			offset += 2;

			const uint max24bitWordSize = (1 << 24) - 1; // Length is actually only a 24 bit word, not 32, we want to mask off the most significant byte.
			
			// Convert all the values from documented size to their values from the rest of the data
			this.DataLength = headerData.GetUInt32(offset - 1) & max24bitWordSize;
			offset += 3;

			this.DataStartOffset = headerData.GetUInt16(offset);
			offset += 2;

			// Same 24-bit trick as the data length, reading the three bytes at offset.
			this.TotalMemorySize = headerData.GetUInt32(offset - 1) & max24bitWordSize;
			offset += 3;

			this.MemoryPageSize = headerData.GetUInt16(offset);
			offset += 2;

			this.MemoryType = headerData[offset++];
			
			this.MemoryPageWriteTimeMilliseconds = headerData[offset];
		}
    }
	
	/// <summary>
	/// One receiver data area field: a 2-byte type, a 2-byte value length and the value bytes.
	/// </summary>
	public class ReceiverDataAreaTypeLengthValue
	{
		private const int PreambleLength = 4;

		private readonly byte[] _value;
		
		public int FieldType { get; }
		public ReceiverDataAreaType DataAreaType => (ReceiverDataAreaType) FieldType;
		
		/// <summary>
		/// A null value is replaced in the constructor by one zero byte, so the length is at least
		/// 1 in practice.
		/// </summary>
		public int Length => _value?.Length ?? 1;
		public IReadOnlyList<byte> Value => _value;
		
		public int RecordLength => this.Length + PreambleLength; // length bytes(2) + type bytes(2) + value.Length
		
		public ReceiverDataAreaTypeLengthValue(int fieldId, IReadOnlyCollection<byte> value)
		{
			FieldType = fieldId;
			// A missing value becomes a single zero byte so encoding always writes a value.
			value ??= new byte[] { 0x00 };
			_value = value.ToArray();
		}

		/// <summary>
		/// Converts this field into bytes ready for insertion into an EEPROM (like the receiver data area EEPROM).
		/// </summary>
		/// <returns></returns>
		public byte[] EncodeAsBigEndianArray()
		{
			var bytes = new List<byte>();
			
			// Type is written before length, both as 2 big-endian bytes, matching the order the
			// decoder reads them in.
			var length = this.Length.ToBigEndianBytes(2);
			bytes.AddRange(this.FieldType.ToBigEndianBytes(2));
			bytes.AddRange(length);
			bytes.AddRange(this._value);

			return bytes.ToArray();
		}
	}
}
