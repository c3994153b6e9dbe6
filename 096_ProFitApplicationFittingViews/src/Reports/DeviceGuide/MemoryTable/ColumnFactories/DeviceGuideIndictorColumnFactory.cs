/*
 * Produces the indicator column per preset, based on the preset's memory-change indicator. If that
 * indicator is disabled, the cell shows the "none" text. An enabled preset may instead show an
 * aid-wide indicator: the telephone indicator for telephone-related environments, or the TruLink
 * one for custom presets, each used only if the aid defines it. GetIndicatorString turns an
 * indicator into text according to its style: a translated phrase, a translated style label, a
 * frequency number, or a fallback text. The protected helper lets subclasses translate any
 * aid-wide indicator by its event.
 */
using System.Globalization;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories
{
    public class DeviceGuideIndictorColumnFactory : ProgramTableColumnFactory
    {
        protected override string ColumnName => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_IndicatorLabel);

        protected override string GetValue(int presetIndex, IVirtualHearingAid vha)
        {
            var indicatorsFeature = vha.GetComponent<IIndicatorsFeature>();
            // This is the per-preset indicator; its Enabled setting decides whether anything other
            // than "none" is shown.
            var indicator = indicatorsFeature.FeaturePresets[presetIndex].Indicators[IndicatorEvent.MemoryChange];
            if (!indicator.Enabled.Position)
            {
                return DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_None);
            }

            // The telephone check takes precedence over the custom-preset check. The replacement
            // indicators come from the aid-wide Indicators map, not from the preset.
            if (vha.GetComponent<IEnvironmentsFeature>().FeaturePresets[presetIndex].Environment.Position.IsTelephoneRelatedEnvironment && indicatorsFeature.Indicators.ContainsKey(IndicatorEvent.Telephone))
            {
                return GetIndicatorString(indicatorsFeature.Indicators[IndicatorEvent.Telephone]);
            }
            else if (vha.IsCustomPreset(presetIndex) && indicatorsFeature.Indicators.ContainsKey(IndicatorEvent.TruLink))
            {
                return GetIndicatorString(indicatorsFeature.Indicators[IndicatorEvent.TruLink]);
            }

            return GetIndicatorString(indicator);
        }

        /// <summary>
        /// Used by the text-to-speech subclass. It looks up the aid-wide indicator for the given
        /// event and formats it without checking whether it is enabled.
        /// </summary>
        protected string GetIndicatorValueWithTranslatedVoicePhrase(IVirtualHearingAid vha, IndicatorEvent id)
        {
            var feature = vha.GetComponent<IIndicatorsFeature>();
            var indicator = feature.Indicators[id];
            return GetIndicatorString(indicator);
        }

        private string GetIndicatorString(IIndicator indicator)
        {
            var style = indicator.IndicatorStyle;
            if (style.Position == IndicatorStyle.Speech)
            {
                // Only memory-change indicators use their phrase label. Other Speech indicators
                // show their style label instead, which is the same text the WarbleTone branch
                // produces.
                var indicatorPhrase = indicator.IndicatorType == IndicatorEvent.MemoryChange ?
                    indicator.IndicatorPhrase?.PositionMap[indicator.IndicatorPhrase.Position]?.LabelStringKey :
                    indicator.IndicatorStyle?.PositionMap[indicator.IndicatorStyle.Position]?.LabelStringKey;
                return DeviceGuideTranslator.GetMelverexString(indicatorPhrase);
            }

            if (style.Position == IndicatorStyle.WarbleTone)
            {
                return DeviceGuideTranslator.GetMelverexString(indicator.IndicatorStyle.PositionMap[indicator.IndicatorStyle.Position].LabelStringKey);
            }

            if (style.Position == IndicatorStyle.Tone)
            {
                // Tone indicators show their frequency value, formatted with the invariant culture
                // so the text does not vary with the user's locale.
                return $"{indicator.Frequency.Position.ToString(CultureInfo.InvariantCulture)}";
            }

            // Any style other than Speech, WarbleTone or Tone ends up here.
            return DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_ProgramNotUsed);
        }
    }
}
