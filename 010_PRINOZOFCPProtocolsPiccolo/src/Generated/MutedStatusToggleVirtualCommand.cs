namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Commands;

    /// <summary>
    /// Combines the software inhibit-audio flag with the microphone volume mute state, and reports
    /// muted if either one is set.
    /// </summary>
    public class MutedStatusToggleVirtualCommand :
        IMutedStatusToggle
    {
        private readonly IAudGetControlFlagsV1Command _audGetControlFlags;
        private readonly IAudSetControlFlagsV1Command _audSetControlFlags;
        private readonly IUiGetMicrophoneVolumeStateV1Command _uiGetMicrophoneVolumeState;

        public MutedStatusToggleVirtualCommand(
            IAudGetControlFlagsV1Command audGetControlFlags,
            IAudSetControlFlagsV1Command audSetControlFlags,
            IUiGetMicrophoneVolumeStateV1Command uiGetMicrophoneVolumeState)
        {
            _audGetControlFlags = audGetControlFlags.ThrowIfNull(nameof(audGetControlFlags));
            _audSetControlFlags = audSetControlFlags.ThrowIfNull(nameof(audSetControlFlags));
            _uiGetMicrophoneVolumeState = uiGetMicrophoneVolumeState.ThrowIfNull(nameof(uiGetMicrophoneVolumeState));
        }

        /// <summary>
        /// Returns source muted status as a boolean, regardless of whether software or hardware mute is toggled.
        /// Software inhibit audio = true, Microphone volume muted = true, returns true.
        /// Software inhibit audio = false, Microphone volume muted = true, returns true.
        /// Software inhibit audio = true, Microphone volume muted = false, returns true.
        /// Software inhibit audio = false, Microphone volume muted = false, returns false.
        /// </summary>
        public async Task<bool> IsMutedAsync()
        {
            // The two reads run one after the other, so the combined result can mix states from
            // slightly different moments.
            var controlFlags = await _audGetControlFlags.GetControlFlagsAsync().ConfigureAwait(false);
            var mutedBySoftware = controlFlags.InhibitAudioOutput;

            var microphoneVolumeState = await _uiGetMicrophoneVolumeState.GetMicrophoneVolumeStateAsync().ConfigureAwait(false);
            var mutedByHardware = microphoneVolumeState.Muted;

            return mutedBySoftware || mutedByHardware;
        }

        /// <summary>
        /// Sets mute status using software mute.
        /// </summary>
        public Task SetMuteStatusAsync(bool isMuting)
        {
            // Only the InhibitAudioOutput flag is written, so a hardware microphone mute is left
            // as it is; unmuting here can still leave IsMutedAsync returning true.
            return _audSetControlFlags.SetControlFlagsAsync(isMuting, AudSetControlFlagsV1ControlFlags.InhibitAudioOutput);
        }

        /// <summary>
        /// All three commands are needed, because reading uses two of them and writing uses the
        /// third.
        /// </summary>
        public bool IsSupported =>
            _audGetControlFlags.IsSupported && _audSetControlFlags.IsSupported &&
            _uiGetMicrophoneVolumeState.IsSupported;
    }
}
