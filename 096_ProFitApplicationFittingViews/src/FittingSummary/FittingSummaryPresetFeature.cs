/*
 * Lists the preset features shown in the fitting summary. Cros takes the value 10, and the last
 * four members are pinned to 13 through 16, so no member has the value 11 or 12.
 */
namespace ProFit.Application.FittingViews.FittingSummary
{
    public enum FittingSummaryPresetFeature
    {
        PresetEnvironments,
        SpectralIq,
        Tinnitus,
        VoiceIq,
        Quiet,
        Wind,
        Machine,
        Music,
        DirectionalityType,
        SpatialAdaptation,
        Cros,
        MonauralNoiseReduction = 13,
        BinauralNoiseReduction = 14,
        TransientNoiseReduction = 15,
        FastCompressor = 16
    }
}
