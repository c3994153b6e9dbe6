using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using PRINOZO.TeldeLia.ComponentFramework.Data;

namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery
{
	/// <summary>
	/// This interface provides the requirements for the WiredDiscoveryStateMachine.
	/// </summary>
	public interface IWiredDiscoveryStateMachine
	{
		/// <summary>
		/// Discovery works on one side at a time, reached through this Side and manager.
		/// </summary>
		bool IsExecuting { get; }

		Side Side { get; }

		IWiredCommunicationsManager CommunicationsManager { get; }

		IProgrammerModel ProgrammerModel { get; }

		/// <summary>
		/// Settable so a programmer state machine can be attached after discovery has started.
		/// </summary>
		ProgrammerStateMachine ProgrammerStateMachine { get; set; }

		/// <summary>
		/// This event is fired when the Device State Machine is completing.
		/// </summary>
		event EventHandler OnComplete;

		/// <summary>
		/// Stops the state machine
		/// </summary>
		/// <param name="retainDiscoveredAidState">If TRUE, will pass to the success/canceled/timeout/error
		/// results whatever the presumed state was for the discovered aid.Otherwise,
		/// the discovered aid state will be discarded (will occur in the posting of task results)</param>
		void Stop(bool retainDiscoveredAidState);

		/// <summary>
		/// Waits for the wired discovery state machine to finish
		/// </summary>
		void WaitForFinished();

		/// <summary>
		/// Waits for the wired discovery state machine to finish, with cancellation.
		/// This can avoid deadlocking when stopping discovery.
		/// </summary>
		Task WaitForFinishedAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// These read-only views show what discovery has found so far; the WithDeviceData interface
		/// makes them settable.
		/// </summary>
		IProFitWiredDeviceConnection CurrentConnection { get; }

		IFirmwareControl CurrentFirmwareControl { get; }

		IProgrammableDevice CurrentProgrammableDevice { get; }
	}
}
