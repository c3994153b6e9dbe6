#region Using Directives

using System;
using System.Linq;
using System.Runtime.Serialization.Formatters;

using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

#endregion

namespace Zenrovio.DALNOREN.NordicBLE.BLE.ATT
{
	/// <summary>Implementation of the "ble_gatts_attr" structure (without the "void * pValue" field since that is modified/serialized alongside this implementation, buy the enclosing structure).</summary>
	public class ATTAttribute : AbstractWireTranslator, IATTAttribute
	{
		#region Member Fields

		private readonly ReadOnlyMemory<byte> _values;

		#endregion

		#region Properties

		/// <inheritdoc/>
		public ushort Handle { get; set; }
		/// <inheritdoc/>
		public ushort Offset { get; set; }
		/// <inheritdoc/>
		public ushort ValLen { get; set; }
		/// <inheritdoc/>
		public ushort Reserved { get; set; }
		/// <inheritdoc/>
		public override int WireSizeInBytes => (8 + this.ValLen);
		/// <inheritdoc/>
		public ReadOnlySpan<byte> Values => _values.Span;

		#endregion

		#region Constructors

		/// <summary>INTERNAL USE ONLY! DO NOT CONSTRUCT/CALL THIS CONSTRUCTOR! Construct a <see cref="ATTAttribute"/> based on values parsed from a <see cref="NordicVCPCommand"/>.</summary>
		public ATTAttribute(ushort handle, ushort offset, byte[] data)
		{
			Handle = handle;
			Offset = offset;
			// The null and length checks come before ValLen is set, so ValLen always matches the
			// stored bytes and fits a ushort.
			if (data == null)
				throw new ArgumentNullException(nameof(data));
			if (data.Length > UInt16.MaxValue)
				throw new ArgumentOutOfRangeException(nameof(data));
			ValLen = (ushort)data.Length;
			_values = data;
		}
		/// <summary>INTERNAL USE ONLY! DO NOT CONSTRUCT/CALL THIS CONSTRUCTOR! Construct a <see cref="ATTAttribute"/> based on values parsed from a <see cref="NordicVCPCommand"/>.</summary>
		public ATTAttribute(ushort handle, ushort offset, Memory<byte> values)
		{
			Handle = handle;
			Offset = offset;
			// ValLen is cast before the range check; the check still throws for values over 65535,
			// so no instance keeps a truncated length.
			this.ValLen = (ushort)(values.Length);
			if (values.Length > UInt16.MaxValue)
				throw new ArgumentOutOfRangeException(nameof(values));
			// The bytes are copied into a new array, so later changes to the caller's buffer do
			// not alter this attribute.
			_values = values.ToArray();
		}
		/// <summary>INTERNAL USE ONLY! DO NOT CONSTRUCT/CALL THIS CONSTRUCTOR! Construct a <see cref="ATTAttribute"/> based on values parsed from a <see cref="NordicVCPCommand"/>.</summary>
		public ATTAttribute(ushort handle, ushort offset, ReadOnlyMemory<byte> values)
		{
			Handle = handle;
			Offset = offset;
			this.ValLen = (ushort)(values.Length);
			if (values.Length > UInt16.MaxValue)
				throw new ArgumentOutOfRangeException(nameof(values));
			_values = values.ToArray();
		}
		#endregion

		#region Serialization Implementation

		/// <summary>
		/// Attributes are only sent to the dongle, never parsed from it, so reading one back
		/// throws.
		/// </summary>
		protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
		{
			throw new NotImplementedException($"Don't need to deserialize {typeof(ATTAttribute)}");
		}

		/// <summary>Writes Handle, Offset, ValLen and Reserved (little-endian) followed by the value bytes.</summary>
		protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
		{
			if ((buf.Length - offset) < WireSizeInBytes)
				throw new ArgumentOutOfRangeException(nameof(buf));
			Span<byte> tmp = buf.Span.Slice(offset);
			BitConverter.GetBytes(Handle).CopyTo(tmp);
			BitConverter.GetBytes(Offset).CopyTo(tmp.Slice(2));
			BitConverter.GetBytes(ValLen).CopyTo(tmp.Slice(4));
			BitConverter.GetBytes(Reserved).CopyTo(tmp.Slice(6));
			_values.Span.CopyTo(tmp.Slice(8));
			return WireSizeInBytes;
		}

		#endregion
	}
}
