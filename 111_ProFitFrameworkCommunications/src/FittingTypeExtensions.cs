namespace ProFit.Framework.Communications;

/// <summary>
/// Fitting type extensions methods.
/// </summary>
public static class FittingTypeExtensions
{
    #region Public Methods

    /// <summary>
    /// Determines whether the specified fitting type is an update.
    /// </summary>
    /// <param name="fittingType">Type of the fitting.</param>
    /// <returns><c>True</c> if the fitting type is an update, <c>False</c> otherwise.</returns>
    public static bool IsDeviceUpdate(this FittingType fittingType)
    {
        return fittingType == FittingType.UpdateFirmware || fittingType == FittingType.UpdateTier;
    }

    /// <summary>
    /// Determines whether the specified fitting type allows binaural fitting and synchronisation between aids.
    /// </summary>
    /// <param name="fittingType">Type of the fitting.</param>
    /// <returns><c>True</c> if the fitting type allows binaural fitting and synchronisation between aids, <c>False</c> otherwise.</returns>
    public static bool AllowsBinauralSynchronization(this FittingType fittingType)
    {
        return !fittingType.IsDeviceUpdate() && fittingType != FittingType.ResetToFactorySettings;
    }

    /// <summary>
    /// Determines if the fitting can work with just the forget process and doesn't require hearing aid controller.
    /// </summary>
    /// <param name="fittingType">Type of the fitting.</param>
    /// <returns><c>True</c> if the fitting can work with just the forget process, <c>False</c> otherwise.</returns>
    public static bool FittingIsValidWithoutHearingAidController(this FittingType fittingType)
    {
        return fittingType == FittingType.ResetToFactorySettings;
    }

    /// <summary>
    /// Gives display text for four types; any other falls back to the enum name.
    /// </summary>
    public static string ToActionString(this FittingType fittingType) =>
        fittingType switch
        {
            FittingType.Normal => "Quick Connect",
            FittingType.SessionConnect => "Session Connect",
            FittingType.UpdateFirmware => "Firmware Upgrade",
            FittingType.UpdateTier => "Change Tier",
            _ => fittingType.ToString()
        };

    #endregion
}
