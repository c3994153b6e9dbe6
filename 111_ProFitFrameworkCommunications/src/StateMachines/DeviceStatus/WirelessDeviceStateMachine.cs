using System;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.DataTracking;
using ProFit.Framework.UnhandledExceptions;
using Nito.AsyncEx;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
	/// <summary>
	/// Drives the wireless device states for one hearing-aid side. IsExecuting reads the completion
	/// and stopping flags under _waitForCompleteLock so that both are seen together.
	/// </summary>
	public class WirelessDeviceStateMachine : IWirelessDeviceStateMachine
	{
		private readonly bool _attemptingRecovery;
		private readonly IHearingAidExceptionLogger _hearingAidExceptionLogger;
		private readonly IBasicLog _log;
		private bool _isCompleted;
		private Exception _unhandledException;
		private bool _isAborting = false;

		public IProgrammerModel ProgrammerModel { get; }
		public ProgrammerStateMachine ProgrammerStateMachine { get; set; }
		public IDeviceModel DeviceModel { get; }
		/// <summary>
		/// Side and Dormerex2Side expose the same device side in the two side types the callers use.
		/// </summary>
		public ProFit.Framework.Components.FittingSide Side => DeviceModel.Side.ToFittingSide();
		public PRINOZO.Common.ComponentFramework.Data.Side Dormerex2Side => DeviceModel.Side;
		public ICommunicationsManager CommunicationsManager { get; }
		public ICommunicationsUI CommUI { get; }
		public IStateMachineFittingServices StateMachineFittingServices { get; }
		public bool NotifyIfRecoveredFromDisconnect { get; set; }
		/// <summary>
		/// A countdown event from Nito.AsyncEx that can be awaited without blocking a thread.
		/// </summary>
		public AsyncCountdownEvent DevicePairingSynchronizationEvent { get; }

		/// <summary>
		/// Get if the state machine is currently doing something.
		/// </summary>
		/// <remarks>
		/// This is <c>true</c> when executing in any state from the start of the state machine until the point
		/// where <see cref="Stop"/> has been called and the current state has been canceled.
		/// </remarks>
		public bool IsExecuting
		{
			get
			{
				lock (_waitForCompleteLock)
				{
					// False as soon as a stop is requested, even if the current state is still
					// running.
					return !IsCompleted && !IsStopping;
				}
			}
		}

		/// <summary>
		/// Get if the state machine has been requested to stop.
		/// </summary>
		/// <remarks>
		/// This is <c>true</c> from just after <see cref="Stop"/> has been called until the state machine has
		/// been stopped and <see cref="WaitForFinished"/> returns.
		/// </remarks>
		public bool IsCompletedDocPlaceholder => false;
	}
}
