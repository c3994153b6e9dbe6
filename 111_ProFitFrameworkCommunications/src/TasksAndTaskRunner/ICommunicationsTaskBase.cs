using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using ProFit.Framework.Communications.Connection;

namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
	/// <summary>
	/// A communication Task object that encapsulates a task that is chunked up for insertion into the ICommunicationsTaskRunner lists for execution.
	/// </summary>
	public interface ICommunicationsTaskBase
	{
		/// <summary>
		/// True if the task is a write task, otherwise false for read tasks
		/// </summary>
		bool IsWriteTask { get; }

		/// <summary>
		/// Gets the Side of the Task.
		/// </summary>
		Side Side { get; }

		/// <summary>
		/// Gets the status of the Task.
		/// </summary>
		CommunicationsTaskStatus Status { get;}

		/// <summary>
		/// Gets an exception that was thrown executing the task.
		/// </summary>
		Exception Exception { get;}

		/// <summary>
		/// When true, the runner starts the task's work on a new task and not on its own thread.
		/// </summary>
		bool StartWorkInNewTask { get; }
	}
}
