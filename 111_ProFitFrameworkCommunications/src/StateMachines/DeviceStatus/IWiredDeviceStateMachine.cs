using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus;

/// <summary>
/// This interface provides the requirements for the WiredDeviceStateMachine.
/// </summary>
public interface IWiredDeviceStateMachine : IDeviceStateMachine
{
	/// <summary>
	/// When true, the user is told once a dropped connection has come back.
	/// </summary>
	bool NotifyIfRecoveredFromDisconnect { get; set; }

	/// <summary>
	/// The same device model as DeviceModel, typed for wired use.
	/// </summary>
	IWiredDeviceModel WiredDeviceModel { get; }
}
