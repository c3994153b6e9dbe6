/*
 * Enumerated programmer: validity, whether it is a NoahLink Wireless 2, serial number and firmware
 * version.
 */
using System;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Interfaces;

public interface INibelungEnumeratedDevice : IDisposable
{
	public bool DeviceValid { get; }
	public bool IsNoahlinkWireless2 { get; }
	public string SerialNumber { get; }

	public Version FirmwareVersionNumber { get; }
}
