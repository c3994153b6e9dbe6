/*
 * Rewrites the multi-tone of each parameter value provider from the level adjustment, except while
 * deserializing. The level is measured against the default for the current style, and that offset
 * is applied to the tone default. Example: ToneLevel 70, SpeechLevel 65, Speech style, level 60
 * gives offset -5 and tone 65.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public static class UpdateCueLevelRule
    {
        public static void Apply(bool isDeserializing, IIndicatorsFeature feature, IIndicator indicator, IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>> pvps, CueLevelData data, IAdjustment<int> levelAdjustment, IAdjustment<bool> preCueEnabledAdjustment)
        {
            if (isDeserializing)
                return;

            var defaults = feature.GetDefaultLevels(indicator);
            var defaultLevel = (indicator.IndicatorStyle?.Position == IndicatorStyle.Speech) ? defaults.SpeechLevel : defaults.ToneLevel;
            var offset = levelAdjustment.Position - defaultLevel;
            var toneLevel = defaults.ToneLevel + offset;

            foreach (var vp in pvps)
            {
                // A null pre-cue adjustment counts as false, so post-cue frequencies and index are
                // used.
                var multiTone = (preCueEnabledAdjustment != null && preCueEnabledAdjustment.Position) ? new MultiTone(data.PreCueFrequencies, toneLevel, data.PreCueToneIndex) : new MultiTone(data.PostCueFrequencies, toneLevel, data.PostCueToneIndex);
                vp.ParameterValue.AcousticValue = multiTone;
            }
        }
    }
}
