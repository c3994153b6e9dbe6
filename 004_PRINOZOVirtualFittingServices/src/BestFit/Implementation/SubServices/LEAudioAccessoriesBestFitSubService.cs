/*
 * Applies best-fit defaults to the LE Audio accessories feature: it first runs the feature's own
 * best-fit rules, then sets each of the five stream equalizer adjustments that exist to Equalized.
 * An adjustment the feature does not expose is null and is skipped, so only the available ones
 * change.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// manages the BestFit portion of the <see cref="LEAudioAccessoriesFeature"/>
    /// </summary>
    public class LEAudioAccessoriesBestFitSubService : BestFitSubServiceBase
    {
        readonly IAccessoriesLEAudioFeature _accessoriesLEAudioFeature;
        /// <summary>
        /// The single position written to every equalizer adjustment below.
        /// </summary>
        readonly AccessoryEqualizerPosition _defaultEqualizerModePosition = AccessoryEqualizerPosition.Equalized;

        public LEAudioAccessoriesBestFitSubService(IAccessoriesLEAudioFeature accessoriesLEAudioFeature)
        {
            // The feature is checked with ThrowIfNull, and the result of that call is what gets
            // stored.
            _accessoriesLEAudioFeature = accessoriesLEAudioFeature.ThrowIfNull(nameof(accessoriesLEAudioFeature));
        }

        /// <summary>
        /// Runs the best fit for a individual preset for a single target and applies it to that presets
        /// </summary>
        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // The rules run before the equalizer writes, so the Equalized positions set below are
            // what remains after this method.
            _accessoriesLEAudioFeature.ApplyBestFitRules();

            // Each adjustment is null-checked on its own, since any of them may be null
            // independently of the others.
            if (_accessoriesLEAudioFeature.BroadcastEqualizerAdjustment != null)
            {
                _accessoriesLEAudioFeature.BroadcastEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }

            if (_accessoriesLEAudioFeature.ZenrovioUnicastEqualizerAdjustment != null)
            {
                _accessoriesLEAudioFeature.ZenrovioUnicastEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }

            if (_accessoriesLEAudioFeature.TVStreamerEqualizerAdjustment != null)
            {
                _accessoriesLEAudioFeature.TVStreamerEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }

            if (_accessoriesLEAudioFeature.PhoneStreamingEqualizerAdjustment != null)
            {
                _accessoriesLEAudioFeature.PhoneStreamingEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }

            if (_accessoriesLEAudioFeature.OtherEqualizerAdjustment != null)
            {
                _accessoriesLEAudioFeature.OtherEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }
        }
    }
}
