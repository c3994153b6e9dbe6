/*
 * Computes and caches default tone and speech levels for indicators from the patient's audiogram.
 * GetDefaultLevels takes the three-point average sound pressure level of the conduction thresholds
 * for the configured side, rounds it to a multiple of five and adds an offset. It then clamps the
 * results by firmware platform, product type, the lowest maximum enabled level position among
 * tone-style indicators, and patient age group. Results are cached per indicator event until
 * ClearCache empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation
{
    public class IndicatorDefaultLevelCalculator
    {
        private readonly IIndicatorsFeature _indicatorsFeature;
        private readonly IPatientInformationFeature _patientInformationFeature;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        /// <summary>
        /// Created on the first GetDefaultLevels call. It is keyed by event, so indicators sharing
        /// an event share one result, computed for whichever of them asked first.
        /// </summary>
        private Dictionary<IndicatorEvent, IndicatorDefaultLevels> _cachedDefaultLevels = default!;

        public IndicatorDefaultLevelCalculator(
            IIndicatorsFeature indicatorsFeature,
            IPatientInformationFeature patientInformationFeature,
            IFittingConfigurationFeature fittingConfigurationFeature,
            IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            _indicatorsFeature = indicatorsFeature.ThrowIfNull();
            _patientInformationFeature = patientInformationFeature.ThrowIfNull();
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull();
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull();
            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull();
        }

        public IndicatorDefaultLevels GetDefaultLevels(IIndicator indicator)
        {
            if (indicator is null) throw new ArgumentNullException(FormattableString.Invariant($"{nameof(indicator)} cannot be null."));
            IndicatorEvent indicatorEvent = indicator.IndicatorType;

            if (_cachedDefaultLevels == null)
            {
                _cachedDefaultLevels = new Dictionary<IndicatorEvent, IndicatorDefaultLevels>();
            }
            // A cache hit skips all the work below, so later changes to the audiogram, side or
            // indicators show only after ClearCache.
            if (_cachedDefaultLevels.ContainsKey(indicatorEvent))
            {
                return _cachedDefaultLevels[indicatorEvent];
            }

            Spectrum? conductionThresholds = _patientInformationFeature.GetConductionThresholdsPreferringAverage(_fittingConfigurationFeature.Side.Position.AsEnum());
            // No fallback exists: without thresholds for the side, no default can be computed and
            // the call throws.
            if (conductionThresholds == null) throw new InvalidOperationException("Audiogram not defined");

            double dAverageSpl = conductionThresholds.ToAudiogramSpectrum().GetThreePointAverageSoundPressureLevel();

            // Rounds to the nearest multiple of 5, adds 30 and never goes below 75. Example:
            // average 42 gives 8.4, which rounds to 8, then 40 + 30 = 70, raised to 75. Average 58
            // gives 11.6, which rounds to 12, then 60 + 30 = 90. Halves round away from zero, so
            // 47.5 gives 9.5, which becomes 10.
            int thresholdCorrectedToneLevel = Convert.ToInt32(Math.Max(Math.Round(dAverageSpl / 5, 0, MidpointRounding.AwayFromZero) * 5 + 30, 75));

            int thresholdCorrectedSpeechLevel;
            if (_indicatorsFeature.SupportsInputReferredSpeechIndicators)
            {
                // Input-referred speech ignores the audiogram: the level is 75 on Meissner or
                // later platforms and 70 otherwise.
                thresholdCorrectedSpeechLevel = _firmwareConfigurationVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Meissner) ? 75 : 70;
            }
            else
            {
                // Uses the same rounding with offset 35, then keeps the value between 80 and 100,
                // or 110 for private transmitters. Example: average 42 gives 40 + 35 = 75, raised
                // to 80.
                thresholdCorrectedSpeechLevel = Convert.ToInt32(Math.Min(Math.Max(Math.Round(dAverageSpl / 5, 0, MidpointRounding.AwayFromZero) * 5 + 35, 80),
                    _hearingAidConfiguration.ProductType == ProductType.PrivateTransmitter ? 110 : 100));
            }

            IIndicator? speechIndicator = null;
            IIndicator? toneIndicator = null;

            int minimumEnabledToneIndicatorLevelPosition = int.MaxValue;
            // A speech-style indicator is only remembered, with the last one winning, and skipped.
            // Every other indicator becomes toneIndicator and may lower the minimum of the maximum
            // enabled level positions, so the tone default cannot exceed what each tone indicator
            // can reach.
            foreach (IIndicator indi in _indicatorsFeature.AllIndicators)
            {
                if (indi.IndicatorStyle.Position == IndicatorStyle.Speech)
                {
                    speechIndicator = indi;
                    continue;
                }
                else
                {
                    toneIndicator = indi;
                }

                minimumEnabledToneIndicatorLevelPosition = Math.Min(minimumEnabledToneIndicatorLevelPosition, indi.Level.PositionMap.FindMaxEnabledPosition());
            }


            // With no tone-style indicator the cap is 75. Example: a computed 90 with a lowest
            // maximum tone position of 85 gives 85.
            thresholdCorrectedToneLevel = Math.Min(toneIndicator == null ? 75 : minimumEnabledToneIndicatorLevelPosition, thresholdCorrectedToneLevel);

            // Adults get a speech cap of 90 only when speech is not input-referred and no
            // speech-style indicator exists. Every other age group gets 60 caps on both levels
            // whenever speech is not input-referred.
            if (_patientInformationFeature.PatientAgeGroup == PatientAgeGroup.Adult)
            {
                if (!_indicatorsFeature.SupportsInputReferredSpeechIndicators && speechIndicator == null)
                {
                    thresholdCorrectedSpeechLevel = Math.Min(90, thresholdCorrectedSpeechLevel);
                }
            }
            else
            {
                if (!_indicatorsFeature.SupportsInputReferredSpeechIndicators)
                {
                    thresholdCorrectedToneLevel = Math.Min(60, thresholdCorrectedToneLevel);
                    thresholdCorrectedSpeechLevel = Math.Min(60, thresholdCorrectedSpeechLevel);
                }
            }

            // For this event only, the tone default rises by 5 if the indicator's own level map
            // can reach the raised value. Because the cache is keyed by event, the raise lands
            // only in this event's entry.
            if (indicator?.IndicatorType == IndicatorEvent.EmergencyManagementCommunicationFailure &&
                indicator.Level.PositionMap.FindMaxEnabledPosition() >= thresholdCorrectedToneLevel + 5)
            {
                thresholdCorrectedToneLevel += 5;
            }

            _cachedDefaultLevels[indicatorEvent] = new IndicatorDefaultLevels()
            {
                ToneLevel = thresholdCorrectedToneLevel,
                SpeechLevel = thresholdCorrectedSpeechLevel
            };
            return _cachedDefaultLevels[indicatorEvent];
        }

        public void ClearCache()
        {
            // Null-conditional because the dictionary does not exist until the first
            // GetDefaultLevels call.
            _cachedDefaultLevels?.Clear();
        }
    }
}
