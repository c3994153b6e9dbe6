/*
 * Extends the attribute notification contract with the UUID of the characteristic that the
 * notification belongs to. Consumers can then match payloads by characteristic instead of by
 * attribute handle.
 */
using System.Runtime.Serialization.Formatters;

using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.ATT
{
	/// <summary>Interface defining the "ble_gap_notify_rx_event" structure.</summary>
	public interface ICharacteristicNotification : IAttributeNotification
	{
		IUUID CharacteristicUuid { get; }
	}
}
