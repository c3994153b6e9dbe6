/*
 * Replaces deprecated speech language positions, which exist only so old saved files can be read,
 * with their current counterparts after loading. It then disables the deprecated entries so they
 * cannot be selected again. The position is reassigned first, so the adjustment is not left on an
 * entry that is about to be disabled.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules
{
    public static class UpdateDeprecatedIndicatorSpeechLanguagesRule
    {
        /// <summary>
        /// These values only exist to be able to read old saved files.
        /// </summary>
        public static void UpdateDeprecatedSpeechLanguagesAfterDeserialization(IIndicatorsFeature indicatorsFeature)
        {
            var adjustment = indicatorsFeature.SpeechLanguageAdjustment;
            if (adjustment.Position == IndicatorSpeechLanguage.DeprecatedSpanishMale)
                adjustment.Position = IndicatorSpeechLanguage.SpanishLatinAmericaMale;
            else if (adjustment.Position == IndicatorSpeechLanguage.DeprecatedSpanishFemale)
                adjustment.Position = IndicatorSpeechLanguage.SpanishLatinAmericaFemale;
            else if (adjustment.Position == IndicatorSpeechLanguage.DeprecatedArnoldPalmer)
                adjustment.Position = IndicatorSpeechLanguage.EnglishMale;

            // TryGetPositionItem skips deprecated entries missing from the map.
            if (adjustment.PositionMap.TryGetPositionItem(IndicatorSpeechLanguage.DeprecatedSpanishMale, out var positionItem))
                positionItem.Enabled = false;
            if (adjustment.PositionMap.TryGetPositionItem(IndicatorSpeechLanguage.DeprecatedSpanishFemale, out positionItem))
                positionItem.Enabled = false;
            if (adjustment.PositionMap.TryGetPositionItem(IndicatorSpeechLanguage.DeprecatedArnoldPalmer, out positionItem))
                positionItem.Enabled = false;
        }
    }
}
