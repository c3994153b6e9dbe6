/*
 * When an indicator's speech language changes, makes the Speech style available only while a
 * language is set. When the language becomes None, it moves the style away from Speech and resets
 * frequency or level for the replacement style. Apply also selects Speech when a language is set
 * after None. It does nothing during deserialization before initial deserialization has completed,
 * or when the style map has no Speech position. UpdateIndicatorStyleAdjustment is public and
 * static and works only on the indicator passed to it.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public class EnableStyleBySpeechLanguageRule : IAdjustmentPositionDependencyRule<IndicatorSpeechLanguage, IndicatorStyle>
    {
        private readonly IIndicator _indicator;
        private readonly IIndicatorsFeatureInternal _indicatorsFeature;

        public EnableStyleBySpeechLanguageRule(IIndicator indicator, IIndicatorsFeatureInternal indicatorsFeature)
        {
            _indicator = indicator;
            _indicatorsFeature = indicatorsFeature;
        }

        public void Apply
        (
            IReadOnlyAdjustment<IndicatorSpeechLanguage> changingAdjustment,
            PositionChangedEventArgs<IndicatorSpeechLanguage> positionChangeInfo,
            IAdjustment<IndicatorStyle> affectedAdjustment
        )
        {
            if (positionChangeInfo.IsDeserializing 
                && !_indicatorsFeature.IsInitialDeserializationCompleted)
                return;

            if (!affectedAdjustment.PositionMap.ContainsPosition(IndicatorStyle.Speech))
                return;

            // The style adjustment is enabled for the duration of the update, and its previous
            // enabled state is restored at the end.
            var currentEnabledState = affectedAdjustment.Enabled;

            affectedAdjustment.Enabled = true;
            // A null feature or missing default levels passes null, which suppresses the level
            // reset.
            UpdateIndicatorStyleAdjustment(positionChangeInfo.NewPosition, _indicator, _indicatorsFeature?.GetDefaultLevels(_indicator)?.ToneLevel);
            // Going from None to a language selects Speech. Switching between two languages keeps
            // the current style.
            if (positionChangeInfo.OldPosition == IndicatorSpeechLanguage.None)
            {
                affectedAdjustment.Position = IndicatorStyle.Speech;
            }
            
            affectedAdjustment.Enabled = currentEnabledState;
        }

        public static void UpdateIndicatorStyleAdjustment
        (
            IndicatorSpeechLanguage speechLanguage,
            IIndicator indicator,
            int? defaultTone
        )
        {
            // Both flags are computed before the style changes, so they capture whether the
            // indicator was on Speech while losing its language.
            var changeFrequency = indicator.Frequency != null
                                       && indicator.IndicatorStyle.Position == IndicatorStyle.Speech
                                       && speechLanguage == IndicatorSpeechLanguage.None;

            var changeIndicatorStyle = indicator.Level != null
                                       && defaultTone != null
                                       && indicator.IndicatorStyle.Position == IndicatorStyle.Speech
                                       && speechLanguage == IndicatorSpeechLanguage.None;

            var enableIndicatorStyleSpeech = speechLanguage != IndicatorSpeechLanguage.None;

            if (!enableIndicatorStyleSpeech
                && indicator.IndicatorStyle.Position == IndicatorStyle.Speech)
            {
                // The replacement is the first enabled non-Speech style in map order. First throws
                // InvalidOperationException if no such style exists.
                indicator.IndicatorStyle.Position = indicator.IndicatorStyle.PositionMap.ToOrderedEnumerable()
                    .First(x => x.Key != IndicatorStyle.Speech && x.Value.Enabled).Key;
            }

            if (indicator.IndicatorStyle.PositionMap.ContainsPosition(IndicatorStyle.Speech))
                indicator.IndicatorStyle.PositionMap[IndicatorStyle.Speech].Enabled = enableIndicatorStyleSpeech;

            // Example: leaving Speech for a pure-tone style sets the frequency position to 1000.
            // Leaving it for a ToneOrWarble style sets the level to defaultTone when one is given.
            if (changeFrequency && indicator.IndicatorStyle.Position.IsPureTone)
            {
                indicator.Frequency.Position = 1000;
            }

            if (changeIndicatorStyle && indicator.IndicatorStyle.Position.Category == IndicatorStyleCategory.ToneOrWarble)
            {
                indicator.Level.SetPositionEvenIfDisabled(defaultTone.Value);
            }
        }
    }
}
