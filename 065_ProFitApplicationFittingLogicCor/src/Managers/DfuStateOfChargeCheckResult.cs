namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// Different possible state of charge states
    /// </summary>
    public enum DfuStateOfChargeCheckResult
    {
        /// <summary>
        /// The battery meets the minimum level to perform a firmware update
        /// </summary>
        Success,

        /// <summary>
        /// The battery has met the warning threshold and should display a warning.
        /// </summary>
        BatteryIsAtWarningThreshold,

        /// <summary>
        /// The battery has met or is below the error threshold and processes can't
        /// continue until the problem has been resolved. Must display an error on orange screen.
        /// </summary>
        BatteryIsAtErrorThreshold
    }
}
