/*
 * Chooses a preset's signal configuration, meaning whether the microphone and coil are each
 * enabled, from its environment. It also uses three optional microphone-off sources: the telecoil
 * attenuation level, the ear-to-ear phone streaming mode and a tinnitus preset's mute flag. The
 * constructor records whether the configuration's position map has a dedicated mute position.
 * Apply then writes a mode on every call outside deserialization.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation.Rules
{
    public class SignalConfigurationModeDependsOnEnvironmentAndMicrophoneRule
    {
        private readonly IAdjustment<SignalConfigurationMode> _signalConfiguration;
        private readonly IReadOnlyAdjustment<PhoneStreamingMode> _earToEarPhoneStreamingMode;
        private readonly IReadOnlyAdjustment<TelecoilAndMicrophoneAttenuationLevel> _attenuationLevel;
        private readonly ITinnitusFeaturePreset _tinnitusFeaturePreset;
        private readonly IAdjustment<EnvironmentName> _presetEnvironment;
        /// <summary>
        /// True when the position map contains MuteAndDisabledMemory. It is computed once in the
        /// constructor.
        /// </summary>
        private readonly bool _hasSeparateMutePosition;

        public SignalConfigurationModeDependsOnEnvironmentAndMicrophoneRule(IAdjustment<SignalConfigurationMode> signalConfiguration, IAdjustment<EnvironmentName> presetEnvironment, IReadOnlyAdjustment<TelecoilAndMicrophoneAttenuationLevel> attenuationLevel, ITinnitusFeaturePreset tinnitusFeaturePreset, IReadOnlyAdjustment<PhoneStreamingMode> earToEarPhoneStreamingMode)
        {
            _signalConfiguration = signalConfiguration.ThrowIfNull(nameof(signalConfiguration));
            _presetEnvironment = presetEnvironment.ThrowIfNull(nameof(presetEnvironment));
            // These three dependencies are not null-checked and may be null. Apply reads them with
            // null-conditional access, so a null source never turns the microphone off.
            _attenuationLevel = attenuationLevel;
            _tinnitusFeaturePreset = tinnitusFeaturePreset;
            _earToEarPhoneStreamingMode = earToEarPhoneStreamingMode;
            _hasSeparateMutePosition = _signalConfiguration.PositionMap.ContainsPosition(SignalConfigurationMode.MuteAndDisabledMemory);
        }

        public void Apply(bool isDeserializing)
        {
            if (isDeserializing)
                return;

            var micOff = false;

            // && binds tighter than ||, so the attenuation level only counts in a telecoil
            // environment. The streaming and tinnitus checks count in any environment.
            if (_presetEnvironment.Position.IsTelecoilEnvironment && _attenuationLevel?.Position == TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff ||
                    _earToEarPhoneStreamingMode?.Position == PhoneStreamingMode.ReceiverMicrophoneOff ||
                    _tinnitusFeaturePreset?.IsMicrophoneMuted?.Position == true)
                micOff = true;

            // Mute and Disabled override the microphone state. Without a separate mute position
            // they fall back to MicrophoneDisabledAndCoilDisabled. Example: a telecoil environment
            // with attenuation MicrophoneOff gives MicrophoneDisabledAndCoilEnabled. A
            // non-telecoil environment with streaming ReceiverMicrophoneOff gives
            // MicrophoneDisabledAndCoilDisabled.
            if (_presetEnvironment.Position == EnvironmentName.Mute || _presetEnvironment.Position == EnvironmentName.Disabled)

                _signalConfiguration.Position = _hasSeparateMutePosition ? SignalConfigurationMode.MuteAndDisabledMemory : SignalConfigurationMode.MicrophoneDisabledAndCoilDisabled;
            else if (_presetEnvironment.Position.IsTelecoilEnvironment)
                _signalConfiguration.Position = micOff ? SignalConfigurationMode.MicrophoneDisabledAndCoilEnabled : SignalConfigurationMode.MicrophoneEnabledAndCoilEnabled;
            else
                _signalConfiguration.Position = micOff ? SignalConfigurationMode.MicrophoneDisabledAndCoilDisabled : SignalConfigurationMode.MicrophoneEnabledAndCoilDisabled;
        }
    }
}
