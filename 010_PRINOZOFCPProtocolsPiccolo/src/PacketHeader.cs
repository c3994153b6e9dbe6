using System;
using System.Collections;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
	/// <summary>
	///	A class representing a protocol packet header.
	/// </summary>
	public struct PacketHeader : IReadOnlyList<byte>, IEquatable<PacketHeader>, IComparable<PacketHeader>
	{
		public const int SizeInBytes = 3;
		/// <summary>
		/// Holds the encoded three bytes: service, flags combined with the upper four size bits,
		/// and the lower eight size bits.
		/// </summary>
		private readonly byte[] _data;
		/// <summary>
		/// Flag bits share byte 1 with the size's upper nibble, so they must stay in bits 4 to 7.
		/// </summary>
		private const byte FlowControlBit = 0x40;
		private const byte IsTransportErrorBit = 0x80;
		private const byte SequenceNumberOddBit = 0x10;

		public PiccoloServiceType Service { get; }

		public int PayloadSize { get; }

		/// <summary>
		/// If this bit is set, the transport layer has detected an error.
		/// </summary>
		public bool TransportError { get; }

		/// <summary>
		/// Indicates that this packet is not the entire piccolo command.  Instead, it is the first or a subsequent packet.
		/// </summary>
		public bool IsIncompleteMultiPacketTransmission { get; }

		/// <summary>
		/// Set only in response packets, this bit says notes that the sequence number
		/// reported by the device was odd. This can usually be ignored
		/// unless the TransportError becomes true and then the value of this bit
		/// can be helpful.
		/// </summary>
		public bool ErrorSequenceNumberIsOdd { get; }

		/// <inheritdoc/>
		public PacketHeader(PiccoloServiceType service, int payloadSize, bool isIncompleteMultiPacketTransmission = false)
			: this(
				  service,
				  payloadSize,
				  transportErrorOccurred: false,
				  errorSequenceNumberIsOdd: false,
				  isIncompleteMultiPacketTransmission)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PacketHeader"/> class.
		/// </summary>
		/// <param name="service">The service to which the packet belongs.</param>
		/// <param name="payloadSize">The number of bytes in the packet's payload. The payload size must be between 0 and 4095, inclusive.</param>
		/// <param name="transportErrorOccurred">True indicated that a Transport Error was detected.</param>
		/// <param name="errorSequenceNumberIsOdd">Indicates that the sequence number error reported by the transport layer is an odd number.</param>
		/// <param name="isIncompleteMultiPacketTransmission">Indicates that this packet is not the final packet in a request, either because it is the first packet, or
		/// because the request spans more than one packet.</param>
		public PacketHeader(
			PiccoloServiceType service,
			int payloadSize,
			bool transportErrorOccurred,
			bool errorSequenceNumberIsOdd,
			bool isIncompleteMultiPacketTransmission = false)
		{
			// Sizes are limited to 12 bits, 0 to 4095, because only a nibble of byte 1 and all of
			// byte 2 carry the size.
			payloadSize.ThrowIfOutOfBounds(nameof(payloadSize), 0, 0xFFF);

			this.Service = service;
			this.PayloadSize = payloadSize;
			this.TransportError = transportErrorOccurred;
			this.ErrorSequenceNumberIsOdd = errorSequenceNumberIsOdd;
			this.IsIncompleteMultiPacketTransmission = isIncompleteMultiPacketTransmission;

			// For a size of 0x1A3, byte 1 gets 0x01 in its low nibble and byte 2 gets 0xA3.
			var maskedPayloadSize = (ushort)(payloadSize & 0xFFF);

			byte length = 0;
			length |= (byte)(transportErrorOccurred ? IsTransportErrorBit : 0);
			length |= (byte)(isIncompleteMultiPacketTransmission ? FlowControlBit : 0);
			length |= (byte)(errorSequenceNumberIsOdd ? SequenceNumberOddBit : 0);
			length |= maskedPayloadSize.HighByte();

			this._data = new byte[]
			{
				(byte)this.Service,
				length,
				maskedPayloadSize.LowByte()
			};
		}

		/// <inheritdoc/>
		public int CompareTo(PacketHeader other)
		{
			// Comparison and equality use the decoded fields, not the stored bytes.
			var serviceResult = this.Service.CompareTo(other.Service);
			if (serviceResult != 0)
				return serviceResult;

			var payloadSizeResult = this.PayloadSize.CompareTo(other.PayloadSize);
			if (payloadSizeResult != 0)
				return payloadSizeResult;

			var isIncompleteMultipacketTransmissionResult = this.IsIncompleteMultiPacketTransmission.CompareTo(other.IsIncompleteMultiPacketTransmission);
			if (isIncompleteMultipacketTransmissionResult != 0)
				return isIncompleteMultipacketTransmissionResult;

			var transportErrorResult = this.TransportError.CompareTo(other.TransportError);
			if (transportErrorResult != 0)
				return transportErrorResult;

			return this.ErrorSequenceNumberIsOdd.CompareTo(other.ErrorSequenceNumberIsOdd);
		}

		/// <inheritdoc/>
		public bool Equals(PacketHeader other)
		{
			return this.CompareTo(other) == 0;
		}

		/// <inheritdoc/>
		public static bool operator ==(PacketHeader left, PacketHeader right)
		{
			return left.Equals(right);
		}

		/// <inheritdoc/>
		public static bool operator !=(PacketHeader left, PacketHeader right)
		{
			return !left.Equals(right);
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			if(!(obj is PacketHeader packetHeader))
			{
				return false;
			}

			return Equals(packetHeader);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			var result = 1073676287;
			result = (result * 397) ^ this.Service.GetHashCode();
			result = (result * 397) ^ this.PayloadSize.GetHashCode();
			result = (result * 397) ^ this.TransportError.GetHashCode();
			result = (result * 397) ^ this.IsIncompleteMultiPacketTransmission.GetHashCode();
			result = (result * 397) ^ this.ErrorSequenceNumberIsOdd.GetHashCode();

			return result;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public IEnumerator<byte> GetEnumerator()
		{
			// A default-constructed header has no byte array, so enumerating or indexing it
			// throws.
			return ((IEnumerable<byte>)this._data).GetEnumerator();
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			return string.Create(global::System.Globalization.CultureInfo.InvariantCulture, $"ServiceId: {Service}, " +
				$"PayloadSize: {PayloadSize}, " +
				$"TransportError: {TransportError}, " +
				$"IsIncompleteMultiPacketTransmission: {IsIncompleteMultiPacketTransmission}, " +
				$"ErrorSequenceNumberIsOdd: {ErrorSequenceNumberIsOdd}");
		}

		/// <summary>
		/// Creates a PacketHeader object from the specified buffer.
		/// </summary>
		/// <param name="data">A buffer containing 3 bytes.</param>
		/// <returns>A constructed PacketHeader.</returns>
		public static PacketHeader Create(IReadOnlyList<byte> data)
		{
			// Only the first three bytes are read; any longer input is accepted and the rest is
			// ignored.
			if (data.Count < SizeInBytes)
			{
				throw new ArgumentOutOfRangeException(nameof(data), "A valid transport packet header has 3 bytes.");
			}

			var serviceId = data[0];
			// Masking with 0xFFF drops the flag bits from the big-endian word so only the size is
			// left.
			var payloadSize = data.GetShort(1, isBigEndian: true) & 0xFFF;
			var isIncompletedMuliPacketTransmission = (data[1] & FlowControlBit) != 0;
			var transportError = (data[1] & IsTransportErrorBit) != 0;
			var errorSequenceNumberIsOdd = (data[1] & SequenceNumberOddBit) != 0;

			var packetHeader = new PacketHeader(
				(PiccoloServiceType)serviceId,
				payloadSize,
				transportError,
				errorSequenceNumberIsOdd,
				isIncompletedMuliPacketTransmission);

			return packetHeader;
		}

		/// <summary>
		/// Always three, even for a default-constructed header that has no data.
		/// </summary>
		public int Count => SizeInBytes;

		public byte this[int index] => this._data[index];

		/// <summary>
		/// Implicit operator for a Packet header which converts a raw byte array into a PacketHeader.
		/// </summary>
		/// <param name="data">The buffer containing the 3 bytes that make up a valid Packet Header.</param>
		public static implicit operator PacketHeader(byte[] data)
		{
			return Create(data);
		}
	}
}
