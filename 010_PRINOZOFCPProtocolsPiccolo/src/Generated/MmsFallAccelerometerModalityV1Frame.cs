using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Implementation of the IMmsFallAccelerometerModalityV1Frame interface
	/// </summary>
	internal class MmsFallAccelerometerModalityV1Frame : IMmsFallAccelerometerModalityV1Frame
	{

		/// <summary>
		/// Raw bytes from which this modality was created.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public MmsFallAccelerometerModalityV1Frame(ArraySegment<byte> rawBytes)
		{
			// A frame always decodes exactly six bytes: three big-endian two-byte fixed-point
			// values at offsets 0, 2 and 4.
			var vals = FromBytes(rawBytes);
			this._rawBytes = rawBytes;
			
            XAxis = vals.XAxis;
            YAxis = vals.YAxis;
            ZAxis = vals.ZAxis;
      
			// Verify that all values are within range
            XAxis.ThrowIfOutOfBounds("XAxis", -16D, 15.99951171875D);
            // The upper bound 15.99951171875 is 16 - 2^-11. It is the largest value of a signed
            // fixed-point number with 4 integer bits and 11 fractional bits, so one step is about
            // 0.000488.
            YAxis.ThrowIfOutOfBounds("YAxis", -16D, 15.99951171875D);
            ZAxis.ThrowIfOutOfBounds("ZAxis", -16D, 15.99951171875D);
		}
        
		/// <summary>
		/// X-axis tilt:
		/// X-axis tilt
		/// </summary>
		public double XAxis { get; }

		/// <summary>
		/// Y-axis tilt:
		/// Y-axis tilt
		/// </summary>
		public double YAxis { get; }

		/// <summary>
		/// Z-axis tilt:
		/// Z-axis tilt
		/// </summary>
		public double ZAxis { get; }

		/// <summary>
		/// Create a byte array from the Modality data
		/// </summary>
		public static IReadOnlyList<Byte> ToBytes(double xAxis, double yAxis, double zAxis)
		{
            List<byte> result = new List<byte>();
            // Each axis is encoded with the same bounds and bit split that FromBytes uses, so a
            // value on the fixed-point grid survives a round trip unchanged.
            result.AddRange(xAxis.ToFixedPointBytes(-16D, 15.99951171875D, true, 4, 11));
            result.AddRange(yAxis.ToFixedPointBytes(-16D, 15.99951171875D, true, 4, 11));
            result.AddRange(zAxis.ToFixedPointBytes(-16D, 15.99951171875D, true, 4, 11));

			// Make sure there are a minimum of six payload bytes
			if (result.Count < 6)
			{
				result.AddRange(new Byte[6 - result.Count]);
			}
			return result;
		}
		
		/// <summary>
		/// Create a new Modality from the contents of the specified byte array
		/// </summary>
		public static (double XAxis, double YAxis, double ZAxis) FromBytes(ArraySegment<Byte> bytes)
		{
			// Parse XAxis
			var localXAxis = bytes.GetDoubleFromFixedPointBytes(0, -16D, 15.99951171875D, true, 4, 11);
			
			// Parse YAxis
			var localYAxis = bytes.GetDoubleFromFixedPointBytes(2, -16D, 15.99951171875D, true, 4, 11);
			
			// Parse ZAxis
			var localZAxis = bytes.GetDoubleFromFixedPointBytes(4, -16D, 15.99951171875D, true, 4, 11);
			
			// Return the populated item
			return (XAxis: localXAxis, YAxis: localYAxis, ZAxis: localZAxis);
		}
		
		/// <summary>
		/// Create a new array of Modality from the contents of the specified byte array
		/// </summary>
		public static IMmsFallAccelerometerModalityV1Frame[] ArrayFromBytes(ArraySegment<Byte> bytes)
		{
			// Create the container array; its size is based on the amount of data and the size of the item
			var localReturnValue = new MmsFallAccelerometerModalityV1Frame[bytes.Count / 6];
			
			// Cycle through each segment of bytes representing one item of the array; 
			var localReturnValueIndex = 0;
			// The array is sized bytes.Count / 6. A trailing remainder of 1 to 5 bytes is skipped,
			// so 20 bytes yield 3 frames and leave 2 bytes unread.
			for (var localArrayIndex = 0; localArrayIndex < bytes.Count; localArrayIndex += 6)
			{
				// If there are insufficient bytes to produce an item, exit the loop
				if (bytes.Count - localArrayIndex < 6)
				{
					break;
				}
				
				// Create the item from a segment of bytes and assign the item to the container array
				localReturnValue[localReturnValueIndex++] = new MmsFallAccelerometerModalityV1Frame(new ArraySegment<Byte>(bytes.Array, bytes.Offset + localArrayIndex, 6));
			}
			
			// Return the array
			return localReturnValue;
		}
		
		/// <inheritdoc />
		public override Boolean Equals(Object obj)
		{
			// If the objects are the same, return true
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			
			// Otherwise compare the objects based on contents; cast the object:  If the class of the object is different, the cast will return null
			var other = obj as MmsFallAccelerometerModalityV1Frame;
			
			// Compare the contents
			return other != null &&
                Object.Equals(this.XAxis, other.XAxis) &&
                Object.Equals(this.YAxis, other.YAxis) &&
                Object.Equals(this.ZAxis, other.ZAxis);
		}
		
		/// <inheritdoc />
		public override Int32 GetHashCode()
		{
			var result = 0;
			// Each axis is multiplied by the same factor and combined with XOR, so swapping axis
			// values gives an equal hash. This is allowed, though it causes more collisions.
			result = result ^ (this.XAxis.GetHashCode() * 397);
			result = result ^ (this.YAxis.GetHashCode() * 397);
			result = result ^ (this.ZAxis.GetHashCode() * 397);
			// Return the result of all of the items
			return result;
		}
		
		/// <inheritdoc />
		public override String ToString()
		{
			var result = new StringBuilder("MmsFallAccelerometerModalityV1Frame(");
			result.Append($"XAxis: {this.XAxis}");
			result.Append($", YAxis: {this.YAxis}");
			result.Append($", ZAxis: {this.ZAxis}");
			result.Append(")");
			return result.ToString();
		}
		
		/// <summary>
		/// Get the byte array for this modality
		/// </summary>
		/// <returns></returns>
		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
	}
}
