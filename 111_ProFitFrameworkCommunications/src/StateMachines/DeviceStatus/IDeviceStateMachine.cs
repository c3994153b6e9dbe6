using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;
using ProFit.Framework.Components;
using System;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
	/// <summary>
	/// This interface provides the requirements for the DeviceStateMachine.
	/// </summary>
	public interface IDeviceStateMachine
	{
		/// <summary>
		/// Gets the status of the instrument connected to this object.
		/// </summary>
		InstrumentConnectionStatus DeviceConnectionStatus { get; }

		/// <summary>
		/// These flags follow the machine's lifecycle, from running to stopping to completed.
		/// </summary>
		bool IsExecuting { get; }
		bool IsStopping { get; }
		bool IsCompleted { get; }

		/// <summary>
		/// The side in fitting terms; Dormerex2Side gives the same ear as the device library's Side
		/// type.
		/// </summary>
		FittingSide Side { get; }

		Side Dormerex2Side { get; }

		/// <summary>
		/// The device, UI, manager and programmer members below give the states what they need to
		/// talk to the aid on this side.
		/// </summary>
		IDeviceModel DeviceModel { get; }

		ICommunicationsUI CommUI { get; }

		ICommunicationsManager CommunicationsManager { get; }

		IProgrammerModel ProgrammerModel { get; }

		/// <summary>
		/// This contains a lot of the extra stuff we need to do things. It didn't make sense to jam that entire concrete
		/// object into the code of the state machine.
		/// </summary>
		IStateMachineFittingServices StateMachineFittingServices { get; }

		/// <summary>
		/// Settable so a programmer state machine can be attached after this machine is created.
		/// </summary>
		ProgrammerStateMachine ProgrammerStateMachine { get; set; }

		/// <summary>
		/// This event is fired when the Device State Machine is completing.
		/// </summary>
		event EventHandler OnCompleting;

		/// <summary>
		/// Performs the write on the given side
		/// </summary>
		/// <param name="firstAttempt"></param>
		void PerformWrite( bool firstAttempt );
		/// <summary>
		/// Stops the state machine
		/// </summary>
		void Stop();

		/// <summary>
		/// Sets an Abort through the UI mechanism such that the user sees the dialog
		/// </summary>
		/// <param name="exception"></param>
		/// <param name="abortBothSides">If true, both sides are aborted.Otherwise,only our side is aborted.</param>
		/// <param name="hasUserBeenNotified">
		///  Indicated the case where the other sides disconnects.At the time of the other sides' disconnect,the user has already been notified of the disconnection.
		///  In such a case,the user is not notified again about the disconnect.
		///  After the other sides disconnects,interrupting dialogs may appear on our side,like the Application Data Mismatch on the G-Codes.
		///  This lead the user to see dialogs,clearly indicating damage has been done,in the wrong order (showing abort status before disconnect status)
		///  This indicator prevents the user from being notified again of the disconnect.
		/// </param>
		Task AbortFittingAsync( Exception exception, bool abortBothSides = false, bool hasUserBeenNotified = false );

		/// <summary>
		/// Used by the FittingCommunicationServices object to handle waiting for a final completed notification before changing
		/// the fitting state.
		/// </summary>
		void WaitForFinished();
    }
}
