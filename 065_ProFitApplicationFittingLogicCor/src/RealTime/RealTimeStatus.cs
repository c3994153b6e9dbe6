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
        Running,

        // 042 RealTimeCapture: a stopped or ended runner is not running; not available (no real time for the side)
        Stopped = NotRunning,
        Ended = NotRunning,
        NotAvailable = 3,

        // members the application main part (042) uses
        CalibratingHearingAid = 4
    }
}
