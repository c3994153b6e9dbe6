namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
	/// <summary>
	/// The interface required by communications tasks to allow their status to be updated by the communications task runner.
	/// </summary>
	public interface ICommunicationsTaskStatusUpdater
	{
		/// <summary>
		/// Updates the given ICommunicationsTask. Typically it's status.
		/// </summary>
		/// <param name="status"></param>
		void UpdateStatus( CommunicationsTaskStatus status );
	}
}
