namespace ProFit.Application.FittingViews.HearingAidTest
{
    /// <summary>
    /// R.T.G. Preset types
    /// </summary>
    public enum ReferenceTestGainPresetType
    {
        /// <summary>
        /// Explicit values, so stored or mapped numbers stay fixed.
        /// </summary>
        Omni = 0,
        Directional = 1,
        Telecoil = 2,
        TelecoilMT = 3
    }
}
