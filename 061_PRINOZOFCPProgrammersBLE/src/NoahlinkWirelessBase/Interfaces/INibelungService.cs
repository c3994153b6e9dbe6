/*
 * Read-only view of a GATT service: its UUID and its list of characteristics.
 */
using System.Collections.ObjectModel;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Interfaces;

public interface INibelungService
{
	public ReadOnlyCollection<INibelungCharacteristic> NibelungCharacteristics { get; }
	public Uuid NibelungServiceUuid { get; }
}
