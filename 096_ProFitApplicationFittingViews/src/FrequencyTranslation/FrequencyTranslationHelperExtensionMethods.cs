using System.Linq;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;

namespace ProFit.Application.FittingViews.FrequencyTranslation;

/// <summary>
/// Extension method for accessing the different components of frequency translation.
/// </summary>
public static class FrequencyTranslationHelperExtensionMethods
{
    /// <summary>
    /// Gets the the Frequency Translation Feature.
    /// </summary>
    /// <param name="virtualHearingAid">Virtual Hearing Aid</param>
    /// <returns>Frequency Translation Feature, possibly null</returns>
    public static IFrequencyTranslationFeature? GetFrequencyTranslationFeature(this IVirtualHearingAid virtualHearingAid)
    {
        return virtualHearingAid.GetComponent<IFrequencyTranslationFeature>();
    }

    /// <summary>
    /// Gets the Frequency Translation settings from a Memory Environment preset.
    /// </summary>
    /// <param name="virtualHearingAid">Virtual Hearing Aid</param>
    /// <param name="presetIndex">Index of the preset.</param>
    /// <returns>Frequency Translation Feature preset or null if not found</returns>
    public static IFrequencyTranslationFeaturePreset? GetFrequencyTranslationFeaturePreset(this IVirtualHearingAid virtualHearingAid, int presetIndex)
    {
        // A null hearing aid, a missing feature or an unknown preset index all give null instead
        // of throwing on the indexer.
        var frequencyTranslationFeature = virtualHearingAid?.GetFrequencyTranslationFeature();

        if (frequencyTranslationFeature != null && frequencyTranslationFeature.FeaturePresets.PresetIndexes.Contains(presetIndex))
        {
            return frequencyTranslationFeature.FeaturePresets[presetIndex];
        }
        return null;
    }

    /// <summary>
    /// Checks if Frequency Translation is compatible with the Music environment of the current Memory Environment being Fit.
    /// </summary>
    /// <param name="virtualHearingAid">Virtual Hearing Aid.</param>
    /// <param name="presetIndex">Index of the preset. </param>
    /// <returns><c>true</c> if the Memory Environment is Music; otherwise, <c>false</c>.</returns>
    public static bool IsMemoryEnvironmentPresetCompatibleWithFrequencyTranslation(
        this IVirtualHearingAid virtualHearingAid,
        int presetIndex)
    {
        // The preset index is validated against the product presets before indexing, so an unknown
        // index returns false.
        if (virtualHearingAid is null || !virtualHearingAid.PresetConfiguration.ProductPresets.Contains(presetIndex))
        {
            return false;
        }

        var environmentFeature = virtualHearingAid?.GetComponent<IEnvironmentsFeature>();
        // A missing environments feature or preset makes the comparison false, so only a confirmed
        // Music environment returns true.
        return environmentFeature?.FeaturePresets[presetIndex]?.Environment.Position ==
               PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName.Music;
    }

    public static IFrequencyTranslationModelingService? GetFrequencyTranslationModelingService(this IVirtualHearingAid virtualHearingAid)
    {
        return virtualHearingAid.GetComponent<IFrequencyTranslationModelingService>();
    }
}
