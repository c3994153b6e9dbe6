namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    /// <summary>
    /// A process that runs on a single ear. Status moves between the LongRunningProcessState values
    /// and is reported through StatusChanged.
    /// </summary>
    public interface IMonauralLongRunningProcess
    {
        /// <summary>
        /// Gets the current status of the process.
        /// </summary>
        LongRunningProcessState Status { get; }

        /// <summary>
        /// Event that is raised when the status of the process has changed.
        /// </summary>
        event EventHandler<LongRunningProcessState>? StatusChanged;

        /// <summary>
        /// Gets the current progress in percent (0-100) of the process.  Is -1 if progress is unknown
        /// </summary>
        int ProgressPercent { get; }

        /// <summary>
        /// Event that is raised when the progress of the process has changed.
        /// </summary>
        event EventHandler<int>? ProgressChanged;

        /// <summary>
        /// This method should start the process asynchronously, 
        /// preferrably using Task.
        /// </summary>
        Task BeginAsync();

        /// <summary>
        /// Method to try to cancel the process.  
        /// </summary>
        /// <param name="reason">Why the remote program is being cancelled</param>
        /// <returns>True if it succeeded, false if couldn't cancel.</returns>
        Task<bool> CancelAsync(CancellationReason reason = CancellationReason.CancelledByUser);

        /// <summary>
        /// Gets an indicator whether this process can be cancelled.
        /// </summary>
        bool CanCancel { get; }

        /// <summary>
        /// Method to pause the process.
        /// </summary>
        /// <returns>True if it succeeded, false if couldn't pause.</returns>
        Task<bool> PauseAsync();
        
        /// <summary>
        /// Gets an indicator whether this process can be paused.
        /// </summary>
        bool CanPause { get; }

        /// <summary>
        /// Method to resume the process from a paused state.
        /// </summary>
        /// <returns>True if it succeeded, false if couldn't resume.</returns>
        Task<bool> ResumeAsync();
    }
}
