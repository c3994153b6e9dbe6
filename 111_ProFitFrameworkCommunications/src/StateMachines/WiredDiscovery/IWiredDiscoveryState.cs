using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery;

/// <summary>
/// The various states a hearing aid can be in during its lifecycle in a Session.
/// </summary>
public interface IWiredDiscoveryState
{
	/// <summary>
	/// Executes the activity within this HearingAidState for the state machine.  This is the main execution part of the state machine.
	/// </summary>
	/// <param name="cancellationToken">Cancellation token to stop the task</param>
	/// <returns>The HearingAidState for the new state</returns>
	Task<IWiredDiscoveryState> EnterAsync(CancellationToken cancellationToken);
}
