/*
 * Bundles one indicator's event type and its adjustments for level, frequency, enabled state,
 * style, pre-cue and phrase, along with access group names and an optional preset index, all fixed
 * at construction. GetRelativeLevel asks the injected indicators feature for default levels. It
 * then reports how far the level position lies from the speech default or the tone default, chosen
 * by the current style.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation;

public class Indicator : IIndicator
{
    /// <summary>
    /// Filled through the NeedsDependency attribute rather than the constructor; GetRelativeLevel
    /// dereferences it, so injection must happen before that call.
    /// </summary>
    [NeedsDependency]
    private readonly IIndicatorsFeature _indicatorsFeature = default!;

    public Indicator(
        IndicatorEvent indicatorType,
        IIndexedAdjustment<int> level,
        IAdjustment<int> frequency,
        IAdjustment<bool> enabled,
        IAdjustment<PRINOZO.VirtualFitting.Features.Indicators.IndicatorStyle> indicatorStyle,
        IAdjustment<bool> preCueEnabled,
        IAdjustment<IndicatorPhrase> indicatorPhrase,
        IReadOnlyList<string> indicatorAccessGroupNames,
        int? presetIndex = null)
    {
        IndicatorType = indicatorType;
        Level = level;
        Frequency = frequency;
        Enabled = enabled;
        IndicatorStyle = indicatorStyle;
        PreCueEnabled = preCueEnabled;
        IndicatorPhrase = indicatorPhrase;
        IndicatorAccessGroupNames = indicatorAccessGroupNames;
        PresetIndex = presetIndex;
    }

    public IndicatorEvent IndicatorType { get; }
    public IIndexedAdjustment<int> Level { get; }
    public IAdjustment<int> Frequency { get; }
    public IAdjustment<bool> Enabled { get; }
    public IAdjustment<IndicatorStyle> IndicatorStyle { get; }
    public IAdjustment<bool> PreCueEnabled { get; }
    public IAdjustment<IndicatorPhrase> IndicatorPhrase { get; }
    public IReadOnlyList<string> IndicatorAccessGroupNames { get; }
    public int? PresetIndex { get; }

    public int GetRelativeLevel()
    {
        IndicatorDefaultLevels defaultLevel = _indicatorsFeature.GetDefaultLevels(this);
        // Example: with style Speech, level position 80 and SpeechLevel 75, the result is 5. Every
        // non-speech style subtracts ToneLevel instead, and a position below the default gives a
        // negative result.
        return IndicatorStyle.Position == Indicators.IndicatorStyle.Speech ? Level.Position - defaultLevel.SpeechLevel : Level.Position - defaultLevel.ToneLevel;
    }
}
