using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Interfaces;

/// <summary>
/// Descriptor identified only by its UUID.
/// </summary>
public interface INibelungDesciptor
{
	public Uuid NibelungDescriptorUuid { get; }
}
