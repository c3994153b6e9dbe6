namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    using ProFit.Framework.Components;

    /// <summary>
    /// Runs a process on both ears and combines each side's status and progress into binaural
    /// values.
    /// </summary>
    public interface ILongRunningProcessRunner
    {
        /// <summary>
        /// The current status of a Long Running Process.
        /// </summary>
        IReadOnlyBinauralValueCalculator<LongRunningProcessState> Status { get; }

        /// <summary>
        /// The current progress percent of Long Running Process.
        /// </summary>
        IReadOnlyBinauralValueCalculator<int> ProgressPercent { get; }

        /// <summary>
        /// Indicates which sides are activated for this process run
        /// </summary>
        public FittingSide ActivatedSides { get; }

        /// <summary>
        /// runs an async operation on the specified sides of this long running process on which sides were set via activated sides.
        /// </summary>
        Task RunAsync(FittingSide side);

        /// <summary>
        /// cancels an ongoing operation on the sides specified. These are preset when the process is run.
        /// </summary>
        Task<bool> CancelAsync(FittingSide side);
    }
}
