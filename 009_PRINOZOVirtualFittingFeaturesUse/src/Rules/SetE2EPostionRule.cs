/*
 * Keeps the gesture's ear-to-ear adjustment consistent with the gesture position and the device
 * state. Apply disables the adjustment when the aid is not paired. During deserialization, or
 * while its completion is being notified, Apply only recomputes Enabled. Otherwise it computes
 * both the target Position and Enabled, writes Position when it differs and may change, then
 * writes the final Enabled. EnableE2E returns false for CROS receivers and blocks memory-change
 * positions under phone-streaming or automatic-environment conditions. In every other case the
 * position's own CanE2EBeChangedByUser check decides.
 */
using System;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    public class SetE2EPostionRule
    {
        private readonly IGestureAdjustment _gesture;
        private readonly IDeserializationNotifier _deserializationNotifier;
        private readonly CrosDeviceType _crosDeviceType;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IAudioInputFeature _audioInputFeature;
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly ConnectivityCapabilities _connectivityCapabilities;
        private readonly bool _forcesMemoryE2EForPhoneStreaming;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        public SetE2EPostionRule(IGestureAdjustment gesture, IDeserializationNotifier deserializationNotifier, CrosDeviceType crosDeviceType, IFittingConfigurationFeature fittingConfigurationFeature, IAudioInputFeature audioInputFeature, bool forcesMemoryE2EForPhoneStreaming, IEnvironmentsFeature environmentsFeature, ConnectivityCapabilities connectivityCapabilities, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            _gesture = gesture.ThrowIfNull("gesture");
            _deserializationNotifier = deserializationNotifier.ThrowIfNull("deserializationNotifier");
            _crosDeviceType = crosDeviceType;
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull("fittingConfigurationFeature");
            _audioInputFeature = audioInputFeature;
            _forcesMemoryE2EForPhoneStreaming = forcesMemoryE2EForPhoneStreaming;
            _environmentsFeature = environmentsFeature;
            _connectivityCapabilities = connectivityCapabilities;
            _firmwareConfigurationVersion = firmwareConfigurationVersion;
        }

        /// <summary>
        /// With updateOnlyState true, Position may only be rewritten when the computed Enabled is
        /// false.
        /// </summary>
        public void Apply(bool updateOnlyState = false)
        {
            if (!_fittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
            {
                _gesture.EarToEarAdjustment.Enabled = false;
                return;
            }

            var isReceiver = _crosDeviceType.IsCrosReceiver();

            // Here the loaded Position is left as it is, and only Enabled is brought in line.
            if (_deserializationNotifier.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted)
            {
                _gesture.EarToEarAdjustment.Enabled = EnableE2E(_gesture.Position, isReceiver, _connectivityCapabilities, _firmwareConfigurationVersion);
                return;
            }

            var setEnabled = EnableE2E(_gesture.Position, isReceiver, _connectivityCapabilities, _firmwareConfigurationVersion);
            // The target position is true only for positions eligible for E2E under this firmware
            // version, and never on a receiver.
            var setPosition = _gesture.Position.IsEligibleForE2E(_firmwareConfigurationVersion) && !isReceiver;
            // Example: with updateOnlyState true and setEnabled true, canChangeE2E is false and
            // the position is kept. With updateOnlyState false, a differing position is always
            // rewritten.
            var canChangeE2E = !updateOnlyState || !setEnabled;

            if (_gesture.EarToEarAdjustment.Position != setPosition && canChangeE2E)
            {
                // Enabled is raised before Position is written. The final assignment below then
                // resets it to setEnabled, so the adjustment can end disabled even after its
                // position changed.
                _gesture.EarToEarAdjustment.Enabled = true;
                _gesture.EarToEarAdjustment.Position = setPosition;
            }

            _gesture.EarToEarAdjustment.Enabled = setEnabled;
        }

        private bool EnableE2E(UserControlFunction function, bool isReceiver, ConnectivityCapabilities connectivityCapabilities, FirmwareConfigurationVersion fwConfigVersion)
        {
            if (isReceiver) { return false; }

            if (function.IsMemoryChange())
            {
                // A null audio feature makes the ?. chain yield null, and "== true" turns that
                // into false. A preset counts only when its streaming mode exists and is not Off.
                var hasEar2EarPhoneStreaming = _audioInputFeature?.FeaturePresets.Any(x => x.Ear2EarPhoneStreamingMode != null && x.Ear2EarPhoneStreamingMode.Position != PhoneStreamingMode.Off) == true;
                var forceMemoryE2E = hasEar2EarPhoneStreaming && _forcesMemoryE2EForPhoneStreaming;
                // A single preset with an automatic environment is enough to block E2E for
                // memory-change positions.
                var isAutoEnvironment = _environmentsFeature.FeaturePresets.Any(x => x.Environment.Position.IsAutomaticEnvironment);

                if (forceMemoryE2E || isAutoEnvironment) { return false; }
            }

            // Positions that pass the checks above, including every position that is not a memory
            // change, defer to their own connectivity- and firmware-dependent rule.
            return function.CanE2EBeChangedByUser(connectivityCapabilities, fwConfigVersion);
        }
    }
}
