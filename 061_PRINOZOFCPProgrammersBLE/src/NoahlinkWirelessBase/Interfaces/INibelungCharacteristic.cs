using System.Collections.ObjectModel;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Interfaces;

/// <summary>
/// Characteristic exposed by a discovered service, together with its descriptors.
/// </summary>
public interface INibelungCharacteristic
{
	public bool CanIndicate { get; }
	public bool CanNotify { get; }
	public ReadOnlyCollection<INibelungDesciptor> NibelungDesciptors { get; }
	public Uuid NibelungCharacteristicUuid { get; }
}
