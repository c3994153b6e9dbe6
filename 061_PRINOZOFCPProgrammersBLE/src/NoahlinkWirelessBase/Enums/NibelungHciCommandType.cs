namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Enums;

/// <summary>
/// Commands whose status and completion timeouts can be set through SetHciCommandTimeout.
/// </summary>
public enum NibelungHciCommandType
{
	LeExtendedCreateConnection,
	LeConnectionUpdate,
	LeSetExtendedScanEnable,
	Disconnect,
	ReadRemoteVersionInfo,
	ControllerOnlyCommands
};
