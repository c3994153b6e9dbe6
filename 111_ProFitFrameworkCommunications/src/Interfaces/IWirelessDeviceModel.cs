namespace ProFit.Framework.Communications.Interfaces;

using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using ProFit.Framework.Communications.StateMachines.DeviceStatus;

/// <summary>
/// This interface is used to encapsulate a Wireless device with all it's unique properties for communicating to our wireless device.
/// </summary>
public interface IWirelessDeviceModel : IDeviceModel
{
	/// <summary>
	/// Get the signal strength value for the given device.
	/// </summary>
	double SignalStrength { get; }

	/// <summary>
	/// This event is emitted whenever the signal strength for the device is changed.
	/// It would be useful in retrieving a device signal value that changed dynamically during the session.
	/// </summary>
	event DeviceSignalStrengthChangedEventHandler SignalStrengthChanged;

	/// <summary>
	/// Gets the Identity Resolving Key (IRK) for this device.
	/// </summary>
	IIdentityResolvingKeyCollection IdentityResolvingKey { get; }

	/// <summary>
	/// True if the device requires pairing with the far hearing aid to complete discovery.
	/// </summary>
	bool IsPartOfBluetoothE2EFittingPair { get; }
}
