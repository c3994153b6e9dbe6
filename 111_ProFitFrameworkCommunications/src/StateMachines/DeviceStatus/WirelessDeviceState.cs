/*
 * Base class for the wireless states of one side. Each EnterAsync does one step and returns the
 * next state, or null to end the state machine's run loop. Derived states reach the device model,
 * task runner and log through the owning state machine.
 */
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
	public abstract class WirelessDeviceState
	{
		protected WirelessDeviceState(IWirelessDeviceStateMachine stateMachine)
		{
			StateMachine = stateMachine;
			Log = BasicLogManager.GetLogger(GetType());
		}

		public abstract Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken);

		protected IWirelessDeviceStateMachine StateMachine { get; }

		protected IDeviceModel DeviceModel => StateMachine.DeviceModel;

		protected ICommunicationsTaskRunner TaskRunner => StateMachine.CommunicationsManager.TaskRunner;

		protected IBasicLog Log { get; }
	}
}
