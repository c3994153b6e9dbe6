/*
 * Pairs a decoded attribute notification with the UUID of its characteristic and forwards the
 * handles, the indication flag, the payload and the wire size to the wrapped notification. It
 * holds no bytes of its own, and all three buffer methods throw NotImplementedException, so
 * instances come only from the constructor.
 */
using System;
using System.Runtime.Serialization.Formatters;
using static System.Buffers.Binary.BinaryPrimitives;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.ATT
{
	/// <summary>Implementation of "ble_gattc_notify_rx_event" event structure.</summary>
	public class CharacteristicNotification : ICharacteristicNotification
	{
		/// <inheritdoc/>
		public IUUID CharacteristicUuid { get; }
		/// <inheritdoc/>
		public IAttributeNotification AttributeNotification { get; }
		/// <inheritdoc/>
		public ushort AttrHandle => this.AttributeNotification.AttrHandle;
		/// <inheritdoc/>
		public ushort ConnHandle => this.AttributeNotification.ConnHandle;
		/// <inheritdoc/>
		public bool Indication => this.AttributeNotification.Indication;
		/// <inheritdoc/>
		public ReadOnlySpan<byte> Payload => this.AttributeNotification.Payload;
		/// <inheritdoc/>
		public int WireSizeInBytes => this.AttributeNotification.WireSizeInBytes;

		/// <summary>
		/// Neither argument is checked, so a null notification makes every forwarding property
		/// throw NullReferenceException when read.
		/// </summary>
		public CharacteristicNotification(IUUID uuid, IAttributeNotification notification)
		{
			this.CharacteristicUuid = uuid;
			this.AttributeNotification = notification;
		}

		/// <inheritdoc/>
		public int FillToBuffer(Memory<byte> buf, int offset = 0)
		{
			throw new NotImplementedException();
		}

		/// <inheritdoc/>
		public void FillFromBuffer(ReadOnlyMemory<byte> buf, int offset = 0)
		{
			// Both FillFromBuffer overloads throw, so the UUID and the notification set at
			// construction cannot be refilled.
			throw new NotImplementedException();
		}

		/// <inheritdoc/>
		public void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
		{
			throw new NotImplementedException();
		}
	}
}
