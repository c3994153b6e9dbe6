using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
	/// <summary>
	/// An ICommunicationsTask interface to validate the DFU (validating the firmware)
	/// </summary>
	public interface ITaskDFUBinauralFirmwareImageConfirmation : ITaskDFU
	{
		#region Properties

		/// <summary>
		/// Gets the side where the write operation failed.
		/// </summary>
		FittingSide ExceptionSide { get; }

		#endregion
	}
}
