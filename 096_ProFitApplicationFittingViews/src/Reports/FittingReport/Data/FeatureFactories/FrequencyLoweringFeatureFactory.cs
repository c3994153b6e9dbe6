/*
 * Produces the frequency lowering section of the fitting report from the virtual hearing aid's
 * frequency translation feature. Create builds two parallel value lists, strength and gain, by
 * walking the same feature presets with the same filter, so position i in both lists describes the
 * same preset. Custom presets are left out, disabled presets show the false value, and presets
 * whose translation switch is not enabled show the not-available value. The two lists become
 * sub-features of one translated feature, and null is returned when the hearing aid or the feature
 * is missing.
 */
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public class FrequencyLoweringFeatureFactory : FittingReportFeatureFactory
    {
        /// <summary>
        /// May be null; Create checks it before use.
        /// </summary>
        private readonly IVirtualHearingAid _vha;

        public FrequencyLoweringFeatureFactory(IVirtualHearingAid vha) => _vha = vha;

        public override FittingReportFeature Create()
        {
            // The null-conditional call makes a null hearing aid give null here too, so both
            // missing cases end at the return below.
            var frequencyTranslationFeature = _vha?.GetComponent<IFrequencyTranslationFeature>();
            if (frequencyTranslationFeature == null) return null;

            // Presets are filtered with IsCustomPreset and kept in FeaturePresets order, and the
            // gain list below must use the same filter to stay aligned with this one.
            List<StringValue> strengthValues = frequencyTranslationFeature.FeaturePresets
                                                                          .Where(preset => !_vha.IsCustomPreset(preset.PresetIndex))
                                                                          .Select(preset =>
                                                                          {
                                                                              // A disabled preset shows the false value before any
                                                                              // of its parameters are read.
                                                                              if (!_vha.IsPresetEnabled(preset.PresetIndex)) return new StringValue { Value = FalseStringValue };

                                                                              string strength = NotAvailableStringValue;
                                                                              // The property pattern also fails when the preset or
                                                                              // its IsFrequencyTranslationEnabled is null, so
                                                                              // those cases keep the not-available value.
                                                                              if (preset is { IsFrequencyTranslationEnabled.Enabled: true })
                                                                              {
                                                                                  // Strength is the bandwidth position counted from
                                                                                  // one, so position 0 becomes "1" and position 2
                                                                                  // becomes "3". When the toggle is off, the false
                                                                                  // value is shown instead.
                                                                                  strength = preset.IsFrequencyTranslationEnabled.Position ? (preset.FrequencyTranslationBandwidth.Position + 1).ToString(CultureInfo.CurrentCulture)
                                                                                                : FalseStringValue; // Toggle value
                                                                              }
                                                                              return new StringValue { Value = strength };
                                                                          })
                                                                          .ToList();
            // Uses the same filter and null handling as the strength list, but reads
            // FrequencyTranslationGain.
            List<StringValue> gainValues = frequencyTranslationFeature.FeaturePresets
                                                                      .Where(preset => !_vha.IsCustomPreset(preset.PresetIndex))
                                                                      .Select(preset =>
                                                                      {
                                                                          if (!_vha.IsPresetEnabled(preset.PresetIndex)) return new StringValue { Value = FalseStringValue };

                                                                          string gain = NotAvailableStringValue;
                                                                          if (preset is { IsFrequencyTranslationEnabled.Enabled: true })
                                                                          {
                                                                              // Gain shows the raw gain position with a dB suffix,
                                                                              // formatted for the current culture, so position 6
                                                                              // gives "6 dB". A toggle that is off gives the false
                                                                              // value.
                                                                              gain = preset.IsFrequencyTranslationEnabled.Position ? string.Format(CultureInfo.CurrentCulture, "{0} dB", preset.FrequencyTranslationGain.Position)
                                                                                         : FalseStringValue; // Toggle value
                                                                          }
                                                                          return new StringValue { Value = gain };
                                                                      })
                                                                      .ToList();

            // Strength comes first, then gain, each with a translated name and its own sub-feature
            // type.
            List<FittingReportSubFeature> frequencyLoweringSubFeatures = new()
                                                                  {
                                                                      new FittingReportSubFeature
                                                                      {
                                                                          SubFeatureName = UITranslator.GetString(FittingReport_FrequencyLowering_Strength),
                                                                          SubFeatureType = FittingReportSubFeatureType.FrequencyLoweringStrength,
                                                                          Values = strengthValues,
                                                                      },
                                                                      new FittingReportSubFeature
                                                                      {
                                                                          SubFeatureName = UITranslator.GetString(FittingReport_FrequencyLowering_Gain),
                                                                          SubFeatureType = FittingReportSubFeatureType.FrequencyLoweringGain,
                                                                          Values = gainValues,
                                                                      },
                                                                  };

            return new FittingReportFeature
                   {
                       FeatureName = UITranslator.GetString(FittingReport_Feature_FrequencyLowering),
                       SubFeatures = frequencyLoweringSubFeatures,
                   };
        }
    }
}
