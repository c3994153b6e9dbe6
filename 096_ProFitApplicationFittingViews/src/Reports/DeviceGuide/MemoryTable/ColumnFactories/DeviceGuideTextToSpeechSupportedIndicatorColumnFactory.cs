/*
 * Produces an indicator column with one row per indicator in the composite view model, rather than
 * one row per preset. The per-preset enumeration inherited through the base indicator factory is
 * therefore replaced. Each row shows the indicator's text-to-speech phrase when the flag is on and
 * a phrase exists. Otherwise it shows the aid-wide indicator for that event, formatted by the base
 * class helper. The flag also selects the column header.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.Indicators;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories
{
    public class DeviceGuideTextToSpeechSupportedIndicatorColumnFactory : DeviceGuideIndictorColumnFactory
    {
        private readonly bool _useTextToSpeechIndicator;
        private readonly CompositeIndicatorViewModel _compositeIndicatorViewModel;

        public DeviceGuideTextToSpeechSupportedIndicatorColumnFactory(CompositeIndicatorViewModel compositeIndicatorViewModel, bool useTextToSpeechIndicator)
        {
            _compositeIndicatorViewModel = compositeIndicatorViewModel.ThrowIfNull(nameof(compositeIndicatorViewModel));
            _useTextToSpeechIndicator = useTextToSpeechIndicator;
        }

        /// <summary>
        /// With text-to-speech enabled, the header uses the WSTS label key; otherwise it uses the
        /// same key as the base indicator column.
        /// </summary>
        protected override string ColumnName => _useTextToSpeechIndicator
            ? DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_IndicatorWstsLabel)
            : DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_IndicatorLabel);

        protected override IEnumerable<TemplateNameAndValue> GetTemplatesAndValuesForInstrument(IVirtualHearingAid vha)
        {
            var rowIndex = 0;
            var values = new List<TemplateNameAndValue>();
            foreach (var ii in _compositeIndicatorViewModel.IndividualIndicators)
            {
                var value500 = "";
                // An empty or null phrase falls back to the hearing aid's own indicator text, so a
                // row never relies on a missing phrase. When the flag is off, the aid text is
                // always used.
                if (_useTextToSpeechIndicator && !string.IsNullOrEmpty(ii.TextToSpeechPhrase))
                {
                    value500 = ii.TextToSpeechPhrase;
                }
                else
                {
                    // The event is looked up in the aid-wide indicator map, so the same value
                    // appears for every preset-independent row of that event.
                    value500 = GetIndicatorValueWithTranslatedVoicePhrase(vha, ii.IndicatorEvent);
                }

                var value = new TemplateNameAndValue
                {
                    Value = value500,
                    TemplateNameOverride = null,
                    RowIndex = rowIndex++,
                };
                values.Add(value);
            }

            return values;
        }
    }
}
