/*
 * Value type recording which response curves are shown. It is passed to the auto-center rules to
 * decide which candidate limits may move the window, and its equality compares the four flags.
 */
using System;

namespace ProFit.Application.FittingLogicCore;

public struct AutoCenterResponseVisibilityCriteria
{
    public bool SoftResponseVisible;
    /// <summary>
    /// Not read by AutoCenterGainAndOutputBase.ApplyRules, where only the soft, loud and max-output
    /// flags change the window.
    /// </summary>
    public bool AverageResponseVisible;
    public bool LoudResponseVisible;
    /// <summary>
    /// When true, the max-output ceiling replaces the loud ceiling in ApplyRules.
    /// </summary>
    public bool MaxOutputVisible;

    public AutoCenterResponseVisibilityCriteria(
        bool softResponseVisible,
        bool averageResponseVisible,
        bool loudResponseVisible,
        bool maxOutputVisible)
    {
        SoftResponseVisible = softResponseVisible;
        AverageResponseVisible = averageResponseVisible;
        LoudResponseVisible = loudResponseVisible;
        MaxOutputVisible = maxOutputVisible;
    }

    #region Equality

    /// <summary>
    /// An object of any other type, or null, gives false.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is AutoCenterResponseVisibilityCriteria other
            && SoftResponseVisible == other.SoftResponseVisible
            && AverageResponseVisible == other.AverageResponseVisible
            && LoudResponseVisible == other.LoudResponseVisible
            && MaxOutputVisible == other.MaxOutputVisible;
    }

    public override int GetHashCode()
    {
        // Hashes the same four flags that Equals compares, so equal values hash alike.
        return HashCode.Combine(SoftResponseVisible, AverageResponseVisible, LoudResponseVisible, MaxOutputVisible);
    }

    /// <summary>
    /// Compares by value, so two separately built criteria with the same flags are equal.
    /// </summary>
    public static bool operator ==(AutoCenterResponseVisibilityCriteria left, AutoCenterResponseVisibilityCriteria right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(AutoCenterResponseVisibilityCriteria left, AutoCenterResponseVisibilityCriteria right)
    {
        return !(left == right);
    }

    #endregion
}
