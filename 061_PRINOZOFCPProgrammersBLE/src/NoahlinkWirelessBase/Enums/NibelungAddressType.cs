namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Enums;

/// <summary>
/// Byte values follow the HCI address type encoding, so they must not be renumbered.
/// </summary>
public enum NibelungAddressType : byte
{
	PublicDeviceAddress = 0,
	RandomDeviceAddress = 1,
	PublicIdentityAddress = 2,
	RandomIdentityAddress = 3
}
