using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
	/// <summary>
	/// A communication Task object that encapsulates a task that is chunked up for insertion into the ICommunicationsTaskRunner lists for execution.
	/// </summary>
	public interface ICommunicationsTaskWithConnectionCheck : ICommunicationsTaskBase
	{
		/// <summary>
		/// Determines if the instrument is disconnected and if the task should start.
		/// </summary>
		/// <param name="taskDataProvider"></param>
		/// <returns></returns>
		bool CheckForDisconnection( ICommunicationsTaskDataProvider taskDataProvider );
	}

	/// <summary>
	/// A communication Task object that encapsulates a task that is chunked up for insertion into the ICommunicationsTaskRunner lists for execution.
	/// </summary>
	public interface ICommunicationsTask<T> : ICommunicationsTaskWithConnectionCheck
	{
		/// <summary>
		/// Gets the Result of the task.
		/// </summary>
		T Result { get; }

		/// <summary>
		/// Executes the code of the task.
		/// </summary>
		/// <param name="taskDataProvider"></param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns></returns>
		Task<T> ExecuteTaskAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default);
	}
}
