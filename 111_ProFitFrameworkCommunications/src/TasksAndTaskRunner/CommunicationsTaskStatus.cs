namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
	/// <summary>
	/// The Status of the given task
	/// </summary>
	public enum CommunicationsTaskStatus
	{
		/// <summary>
		/// Status is invalid in this state (It hasn't been touched and safe to assume running. 
		/// This is a bad scenario but we need a status since we are checking it multiple times)
		/// </summary>
		None = 0,
		/// <summary>
		/// Currently Queued
		/// </summary>
		Queued,
		/// <summary>
		/// Currently Executing
		/// </summary>
		Executing,
		/// <summary>
		/// Currently successfully completed and OK to dispose
		/// </summary>
		SuccessfullyCompleted,
		/// <summary>
		/// Completed before end and is faulted (that means was completed and the Fault flag set when the status became completed)
		/// </summary>
		CompletedWithException,
		/// <summary>
		/// Aborted before end and is faulted because of a disconnect exception occurring (that means was completed and the Fault flag set when the status became completed)
		/// </summary>
		CompletedWithDisconnectedException,
		/// <summary>
		/// Aborted
		/// </summary>
		Aborted,

		// 065: the long-running processes' names for the outcomes
		Completed = SuccessfullyCompleted,
		Failed = CompletedWithException,
		Disconnected = CompletedWithDisconnectedException,
		UserCancelled = Aborted,

	    // 052: members the MVC controllers and models name
	    Succeeded = SuccessfullyCompleted,
	}
}
