/*
 * Resets accessory settings whenever best fit runs; nothing here depends on the preset, target,
 * age group or preferences passed in. It first lets the optional BLE non-pairable accessories
 * sub-feature apply its own best-fit rules. It then sets each BLE streaming equalizer adjustment
 * that exists to Equalized, and finally sets the aid microphone level during streaming to Off.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Accessories;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class AccessoriesBestFitSubService : BestFitSubServiceBase
    {
        #region Private data

        private readonly IAccessoriesFeature _accessoriesFeature;
        /// <summary>
        /// Optional dependency; when it is absent, SetBleNonPairableAccessories does nothing.
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IBleNonPairableAccessoriesSubFeatureInternal _bleNonPairableAccessoriesSubFeature;
        /// <summary>
        /// One default shared by every equalizer adjustment written in SetEqualizerAdjustments.
        /// </summary>
        private readonly AccessoryEqualizerPosition _defaultEqualizerModePosition = AccessoryEqualizerPosition.Equalized;

        #endregion

        #region Constructors


        /// <summary>
        /// The accessories feature is the only constructor argument and is checked with
        /// ThrowIfNull; the sub-feature arrives through its NeedsDependency field instead.
        /// </summary>
        public AccessoriesBestFitSubService(IAccessoriesFeature accessoriesFeature)
        {
            _accessoriesFeature = accessoriesFeature.ThrowIfNull(nameof(accessoriesFeature));
        }

        #endregion
        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            SetBleNonPairableAccessories();
            SetEqualizerAdjustments();
            // Set after the sub-feature's rules have run, so within this method Off is the value
            // left on this setting.
            if (_accessoriesFeature.BleNonPairableAccessories?.AidMicrophoneLevelDuringNuanceStreaming != null)
            {
                _accessoriesFeature.BleNonPairableAccessories.AidMicrophoneLevelDuringNuanceStreaming.Position = MicrophoneLevel.Off;
            }
        }

        private void SetBleNonPairableAccessories()
        {
            _bleNonPairableAccessoriesSubFeature?.ApplyBestFitRules();
        }

        /// <summary>
        /// Each of the six adjustments is checked on its own: a missing adjustment skips only its
        /// own write, and a missing BleAccessories skips all six.
        /// </summary>
        private void SetEqualizerAdjustments()
        {
            if (_accessoriesFeature.BleAccessories?.PhoneEqualizerAdjustment != null)
            {
                _accessoriesFeature.BleAccessories.PhoneEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }

            // Apple Phone Call Streaming Device
            if (_accessoriesFeature.BleAccessories?.ApplePhoneCallStreamingEqualizerAdjustment != null)
            {
                _accessoriesFeature.BleAccessories.ApplePhoneCallStreamingEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }

            // Mini Remote Mic
            if (_accessoriesFeature.BleAccessories?.MiniRemoteMicStreamingEqualizerAdjustment != null)
            {
                _accessoriesFeature.BleAccessories.MiniRemoteMicStreamingEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }

            // Nuance Streaming Device
            if (_accessoriesFeature.BleAccessories?.NuanceStreamingEqualizerAdjustment != null)
            {
                _accessoriesFeature.BleAccessories.NuanceStreamingEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }

            // Remote Mic
            if (_accessoriesFeature.BleAccessories?.RemoteMicStreamingEqualizerAdjustment != null)
            {
                _accessoriesFeature.BleAccessories.RemoteMicStreamingEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }

            // Tv Streaming
            if (_accessoriesFeature.BleAccessories?.TvStreamingEqualizerAdjustment != null)
            {
                _accessoriesFeature.BleAccessories.TvStreamingEqualizerAdjustment.Position = _defaultEqualizerModePosition;
            }
        }
    }
}
