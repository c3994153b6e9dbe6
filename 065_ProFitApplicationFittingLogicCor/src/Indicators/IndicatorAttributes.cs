/*
 * Carries the display data for one indicator event: a label and its normalized form, an optional
 * text-to-speech phrase, a settable hint, telephone support and an optional preset index. The
 * constructor is private, so instances come only from the two static factories, which fill these
 * values in different ways.
 */
using System;

using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.Indicators
{
    public class IndicatorAttributes
    {
        public IndicatorEvent IndicatorEvent { get; }
        public string Label { get; }
        public string NormalizedLabel { get; }
        public string TextToSpeechPhrase { get; }
        public string Hint { get; set; }

        public bool SupportsTelephone { get; }
        public int? PresetIndex { get; }
        /// <summary>
        /// True only for attributes made by CreateProgramIndicatorAttributes, the one factory that
        /// passes a preset index.
        /// </summary>
        public bool IsPresetRelatedIndicator => PresetIndex.HasValue;

        private IndicatorAttributes(
            IndicatorEvent indicatorEvent,
            string label,
            string normalizedLabel,
            int? presetIndex = null,
            bool supportsTelephone = false,
            string textToSpeechPhrase = null,
            string hint = null)
        {
            IndicatorEvent = indicatorEvent;
            Label = label;
            NormalizedLabel = normalizedLabel;
            PresetIndex = presetIndex;
            SupportsTelephone = supportsTelephone;
            TextToSpeechPhrase = textToSpeechPhrase;
            Hint = hint;
        }

        /// <summary>
        /// Each text is translated only when its key is given, and an omitted key leaves that text
        /// null. No preset index is set, so IsPresetRelatedIndicator is false.
        /// </summary>
        public static IndicatorAttributes CreateNonProgramIndicatorAttributes(IndicatorEvent indicatorEvent, ProFitStringKeys? labelStringKey = null, ProFitStringKeys? textToSpeechPhraseStringKey = null)
        {
            return new IndicatorAttributes(
                indicatorEvent,
                labelStringKey.HasValue ? UITranslator.GetString(labelStringKey.Value) : null,
                labelStringKey.HasValue ? UITranslator.GetNormalizedString(labelStringKey.Value) : null,
                textToSpeechPhrase: textToSpeechPhraseStringKey.HasValue ? UITranslator.GetString(textToSpeechPhraseStringKey.Value) : null);
        }

        public static IndicatorAttributes CreateProgramIndicatorAttributes(
            IndicatorEvent indicatorEvent,
            int presetIndex,
            bool supportsTelephone)
        {
            // Label and normalized label are the same untranslated string, the event followed by
            // an underscore and the index, so preset 2 gives a label ending in "_2". Invariant
            // keeps the number free of culture formatting.
            return new IndicatorAttributes(
                indicatorEvent,
                FormattableString.Invariant($"{indicatorEvent}_{presetIndex}"),
                FormattableString.Invariant($"{indicatorEvent}_{presetIndex}"),
                presetIndex: presetIndex,
                supportsTelephone: supportsTelephone);
        }
    }
}
