namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// RealTimeStatus are the status for RealTime feature (stopped, paused or running)
    /// </summary>
    public enum RealTimeStatus
    {
        /// <summary>
        /// Paused is entered through PauseRealTimeData and left through ResumeRealTimeData.
        /// </summary>
        NotRunning,
        Paused,
        Running
    }
}
