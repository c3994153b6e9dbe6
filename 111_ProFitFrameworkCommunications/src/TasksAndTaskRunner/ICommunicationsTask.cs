using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
	/// <summary>
	/// A communication Task object that encapsulates a task that is chunked up for insertion into the ICommunicationsTaskRunner lists for execution.
	/// </summary>
	public interface ICommunicationsTask : ICommunicationsTaskWithConnectionCheck
	{
		/// <summary>
		/// Executes the code of the task.
		/// </summary>
		/// <param name="taskDataProvider"></param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns></returns>
		Task ExecuteTaskAsync( ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default );
	}
}
