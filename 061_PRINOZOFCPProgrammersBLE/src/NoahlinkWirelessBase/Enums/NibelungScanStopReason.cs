namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Enums;

/// <summary>
/// All scan stop reasons other than user and timeout should be considered errors and will need to be looked at.
/// </summary>
public enum NibelungScanStopReason
{
	/// <summary>
	/// No scan has stopped yet.
	/// </summary>
	None,
	UserStopped,
	Timeout,
	Error,
	NoahLinkDisconnected,
	Paused
};
