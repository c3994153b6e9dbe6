using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.StateMachines.ProgrammerStatus;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
	/// <summary>
	/// The various states a hearing aid can be in during its lifecycle in a Session.
	/// </summary>
	public interface IWiredDeviceState
	{
		/// <summary>
		/// Executes the activity within this HearingAidState for the state machine.  This is the main execution part of the state machine.
		/// </summary>
		/// <param name="cancellationToken">Cancellation token to stop the task</param>
		/// <returns>The HearingAidState for the new state</returns>
		Task<IWiredDeviceState> EnterAsync(CancellationToken cancellationToken);
	}
}
