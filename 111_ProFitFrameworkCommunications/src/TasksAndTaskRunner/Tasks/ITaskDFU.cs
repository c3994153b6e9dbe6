namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
	/// <summary>
	/// An ICommunicationsTask interface to handle the DFU (writing the firmware)
	/// </summary>
	public interface ITaskDFU : ICommunicationsTask
	{
		/// <summary>
		/// Has (or had) a stuck bit
		/// </summary>
		bool HasStuckBit { get;  }
		/// <summary>
		/// Can be restarted.
		/// </summary>
		bool CanRestart { get;  }
	}
}
