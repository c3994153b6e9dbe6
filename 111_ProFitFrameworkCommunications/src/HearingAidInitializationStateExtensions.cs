namespace ProFit.Framework.Communications;

/// <summary>
/// <see cref="HearingAidInitializationState"/> extension methods.
/// </summary>
public static class HearingAidInitializationStateExtensions
{
    #region Public Methods
    /// <summary>
    /// Determines whether the specified hearing aid initialization state is any kind of failed.
    /// </summary>
    /// <param name="hearingAidInitializationState">The hearing aid initialization state to check.</param>
    /// <returns><c>True</c> if this hearing aid initialization state is any kind of failed, <c>False</c> otherwise.</returns>
    public static bool IsFailed(this HearingAidInitializationState hearingAidInitializationState)
    {
        switch (hearingAidInitializationState)
        {
            case HearingAidInitializationState.FwControlCreationFailed:
            case HearingAidInitializationState.MhacCreationFailed:
            case HearingAidInitializationState.IncorrectSessionSide:
            case HearingAidInitializationState.InitializationAborted:
                return true;
        }

        return false;
    }
    #endregion
}
