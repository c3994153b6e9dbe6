using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications.Connection;

namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery;

/// <summary>
/// This interface provides the requirements for the WiredDiscoveryStateMachine that have Device Data.
/// </summary>
public interface IWiredDiscoveryStateMachineWithDeviceData : IWiredDiscoveryStateMachine
{
	/// <summary>
	/// Gets or sets the reference to the current connection
	/// </summary>
	new IProFitWiredDeviceConnection CurrentConnection { get; set; }

	/// <summary>
	/// Gets or sets the reference to the current firmwareControl.
	/// </summary>
	new IFirmwareControl CurrentFirmwareControl { get; set; }

	/// <summary>
	/// Gets or sets reference to the current programmableDevice.
	/// </summary>
	new IProgrammableDevice CurrentProgrammableDevice { get; set; }

	/// <summary>
	/// Disposes discovered aid data.
	/// </summary>
	void DisposeDiscoveredAidData();
}
