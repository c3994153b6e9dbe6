using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    /// <summary>
    /// One ear's TalnoMex process. It can be linked to the other ear through EnableBinauralExecution to
    /// run both together.
    /// </summary>
    public interface IMonauralFbcInitialization : IMonauralLongRunningProcess
    {
        event EventHandler<MonauralFbcProgress>? ProgressUpdated;

        /// <summary>
        /// Check this before BeginAsync.
        /// </summary>
        bool CanExecute();

        /// <summary>
        /// Call to remove exception handling on complete
        /// on both the slave and the master
        /// </summary>
        void EnableBinauralExecution(IMonauralFbcInitialization otherSide);
    }
}
