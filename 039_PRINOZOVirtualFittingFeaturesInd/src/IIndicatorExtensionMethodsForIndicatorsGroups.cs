namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation;

/// <summary>Indicator group identifier extensions.</summary>
public static class IIndicatorExtensionMethodsForIndicatorsGroups
{
    #region Public Methods

    /// <summary>
    /// Check whether an indicator is in the correct group and has id, style value and
    /// enabled/ able to have the level changed.
    /// </summary>
    /// <param name="indicator">The indicator.</param>
    /// <param name="indicatorGroupId">Gets the indicator group identifier to which this indicator belongs.</param>
    /// <param name="indicatorStyleCategory">Type of the indicator style.</param>
    /// <returns>Whether the indicator is in the correct group and has id, style value and
    /// enabled/ able to have the level changed.</returns>
    public static bool MatchesGroupAndStyleAndAbleToHaveLevelChanged(this IIndicator indicator, IndicatorGroupId indicatorGroupId, IndicatorStyleCategory indicatorStyleCategory)
    {
        if (indicator.IsInGroup(indicatorGroupId))
        {
            // Null style, null position or another category all fail this match.
            if (indicator.IndicatorStyle?.Position?.Category == indicatorStyleCategory)
            {
                // A missing Enabled setting counts as disabled.
                if (indicator.Enabled?.Position ?? false)
                {
                    // The indicator is eligible only if the indicator itself and its Level
                    // adjustment are both enabled; a missing Level makes it ineligible.
                    return (indicator.Level?.Enabled ?? false);
                }
            }
        }

        return false;
    }

    /// <summary>Check whether an indicator is in the correct group.</summary>
    /// <param name="indicator">The indicator.</param>
    /// <param name="indicatorGroupId">Gets the indicator group identifier to which this indicator belongs.</param>
    /// <returns>Whether the indicator is in the correct group.</returns>
    public static bool IsInGroup(this IIndicator indicator, IndicatorGroupId indicatorGroupId)
    {
        // None matches nothing and All matches every indicator; any other id is compared with the
        // group derived from the indicator type.
        switch (indicatorGroupId)
        {
            case IndicatorGroupId.None:
                return false;
                
            case IndicatorGroupId.All:
                return true;
                
            default:
                return indicator.IndicatorType.GetGroupId() == indicatorGroupId;
        }
    }
    #endregion
}
