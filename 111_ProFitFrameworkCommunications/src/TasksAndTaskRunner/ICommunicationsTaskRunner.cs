using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
	/// <summary>
	/// A TaskScheduler that provides the services to start,cancel,and stop tasks that need to be performed on a hearing aid
	/// either directly through the software (like on a keyboard event) or through NoahLink To Hearing Instrument.
	/// </summary>
	public interface ICommunicationsTaskRunner
	{
		/// <summary>
		/// Executes an ICommunicationsTask on the task runner's thread.
		/// </summary>
		/// <param name="task"></param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Whether further write operations should occur due to a disconnect</returns>
		Task<bool> ExecuteTaskAsync( ICommunicationsTask task, CancellationToken cancellationToken = default );
		/// <summary>
		/// Synchronous forms of ExecuteTaskAsync; they block the caller until the task has
		/// finished.
		/// </summary>
		bool ExecuteTask(ICommunicationsTask task, CancellationToken cancellationToken = default);
		/// <summary>
		/// Runs a task that returns a result; read it from the task's Result once this returns.
		/// </summary>
		bool ExecuteTask<T>(ICommunicationsTask<T> task, CancellationToken cancellationToken = default);

		/// <summary>
		/// Executes an ICommunicationsTask on the task runner's thread.
		/// </summary>
		/// <param name="task"></param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Whether further write operations should occur due to a disconnect</returns>
		Task<bool> ExecuteTaskAsync<T>( ICommunicationsTask<T> task, CancellationToken cancellationToken = default );

		/// <summary>
		/// Shuts down the TaskScheduler
		/// </summary>
		void Shutdown();
	}
}
