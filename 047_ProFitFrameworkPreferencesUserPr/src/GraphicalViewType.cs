using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    #region Helper enums 
    /// <summary>
    /// Each member carries the name it is saved under; that name differs from the member name, so
    /// renaming a member leaves storage unaffected.
    /// </summary>
    public enum GraphicalViewType
    {
        [SavableUserPreference("PrescriptionGraph")]
        TwoCCOutput,
        [SavableUserPreference("TwoCCGain")]
        TwoCCGain,
        [SavableUserPreference("REIG")]
        RealEarResponse,
        [SavableUserPreference("SIG")]
        SimulatedInsertionGain,

        // 065: the graph display's views (ear SPL or HL, gain or hearing level)
        EarSplGain,
        EarSplHl,
        HlPlGain,
        HlPlHl,
    }
    #endregion
}
