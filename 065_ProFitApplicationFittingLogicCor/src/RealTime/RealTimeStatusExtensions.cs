namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// Extension methods for <see cref="RealTimeStatus"/>.
    /// </summary>
    public static class RealTimeStatusExtensions
    {
        /// <summary>
        /// Gets if the status indicates that real time data capturing is running.
        /// </summary>
        /// <returns><c>true</c> if real time data capturing is running, <c>false</c> otherwise.</returns>
        public static bool IsRunning(this RealTimeStatus status) => status == RealTimeStatus.Running;
    }
}
