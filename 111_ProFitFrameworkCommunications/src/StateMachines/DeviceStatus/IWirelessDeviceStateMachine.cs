using Nito.AsyncEx;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus;

/// <summary>
/// This interface provides the requirements for the WirelessDeviceStateMachine.
/// </summary>
public interface IWirelessDeviceStateMachine : IDeviceStateMachine
{
	/// <summary>
	/// When true, the user is told once a dropped wireless connection has come back.
	/// </summary>
	bool NotifyIfRecoveredFromDisconnect { get; set; }

	/// <summary>
	/// Auto-reset, so each signal releases one waiter and a feature change is handled once.
	/// </summary>
	AsyncAutoResetEvent FeatureChangedEvent { get; }

	/// <summary>
	/// A countdown event; waiters are released only once every pairing step has signalled.
	/// </summary>
	AsyncCountdownEvent DevicePairingSynchronizationEvent { get; }
}
