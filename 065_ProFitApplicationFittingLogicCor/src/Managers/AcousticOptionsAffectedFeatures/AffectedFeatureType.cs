namespace ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures
{
    /// <summary>
    /// List of acoustic features that will be affected when acoustic option is changed.
    /// </summary>
    public enum AffectedFeatureType
    {
        /// <summary>
        /// Clearance report is effected
        /// </summary>
        Clearance,

        /// <summary>
        /// Predicted aided curve or recommendation are affected
        /// </summary>
        Recommendation
    }
}
