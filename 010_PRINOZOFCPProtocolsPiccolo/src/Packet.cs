/*
 * Presents a header followed by its payload as one read-only byte list without joining them into a
 * new buffer. The indexer serves indices inside the header from the header and the rest from the
 * payload, and the nested enumerator walks that indexer. Equality, the operators and ordering all
 * go through CompareTo, which orders by header first and then by payload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// A class representing a protocol packet.
    /// </summary>
    public readonly struct Packet : IReadOnlyList<byte>, IEquatable<Packet>, IComparable<Packet>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="Packet"/> class.
        /// </summary>
        /// <param name="header">The packet header.</param>
        /// <param name="payload">The payload.</param>
        public Packet(PacketHeader header, IReadOnlyList<byte> payload)
        {
            Header = header;
            this.Payload = payload;
            // Count is fixed here. For example, a 3-byte header with a 5-byte payload gives 8.
            this.Count = this.Header.Count + this.Payload.Count;
        }

		/// <inheritdoc/>
		public int CompareTo(Packet other)
		{
			var headerResult = this.Header.CompareTo(other.Header);
			if (headerResult != 0)
				return headerResult;

			// Payloads are compared only when the headers tie.
			return this.Payload.Compare(other.Payload);
		}

		public bool Equals(Packet other)
		{
			// Equality is defined through CompareTo, so == and != agree with the ordering.
			return this.CompareTo(other) == 0;
		}

		/// <inheritdoc/>
		public static bool operator ==(Packet left, Packet right)
		{
			return left.Equals(right);
		}

		/// <inheritdoc/>
		public static bool operator !=(Packet left, Packet right)
		{
			return !left.Equals(right);
		}

		/// <summary>
		/// Specialized enumerator for a Payload.
		/// </summary>
		private class PacketEnumerator : IEnumerator<byte>
		{
			private readonly Packet _packet;
			/// <summary>
			/// Starting at -1 means the first MoveNext lands on index 0.
			/// </summary>
			private int _currentIndex = -1;

			public PacketEnumerator(Packet packet)
			{
				this._packet = packet;
			}

			public bool MoveNext()
			{
				this._currentIndex++;
				// The bound is taken from the header and payload counts, not from the packet's
				// Count.
				return this._currentIndex < this._packet.Header.Count + this._packet.Payload.Count;
			}

			public void Reset()
			{
				this._currentIndex = -1;
			}

			public byte Current
			{
				// Reading through the packet indexer lets one enumerator cross from the header
				// into the payload.
				get { return this._packet[this._currentIndex]; }
			}

			object IEnumerator.Current
			{
				get { return this.Current; }
			}

			public void Dispose()
			{
				// Nothing to dispose.
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public IEnumerator<byte> GetEnumerator()
		{
			return new PacketEnumerator(this);
		}

		public override bool Equals(object obj)
		{
			if (obj is Packet)
			{
				var other = (Packet)obj;
				return this.Equals(other);
			}

			return false;
		}

		public override int GetHashCode()
		{
			var result = 1073676287;
			result = (result * 397) ^ this.Header.GetHashCode();
			result = (result * 397) ^ EnumerableExtensions.GetHashCode(this.Payload);

			return result;
		}

		public int Count { get; }
		public PacketHeader Header { get; }
		public IReadOnlyList<byte> Payload { get; }

		public byte this[int index]
		{
			get
			{
				if (index < this.Header.Count)
				{
					return this.Header[index];
				}

				// Rebases the index into the payload. For example, with a 3-byte header, index 4
				// reads Payload[1].
				var payloadIndex = index - this.Header.Count;
				return this.Payload[payloadIndex];
			}
		}
	}
}
