/*
 * Names the combinations of microphone and coil input as string-based enumeration instances and
 * derives two flags from them. CoilEnabled and MicEnabled test the current instance against the
 * matching combinations instead of storing separate booleans.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AudioInput
{
    public class SignalConfigurationMode : StringEnumerationBase<SignalConfigurationMode>
    {
        public SignalConfigurationMode()
        {}
        public SignalConfigurationMode(string mode) : base(mode) { }

        public static SignalConfigurationMode MuteAndDisabledMemory { get; } = new SignalConfigurationMode("MuteAndDisabledMemory");
        public static SignalConfigurationMode MicrophoneDisabledAndCoilDisabled { get; } = new SignalConfigurationMode("MicrophoneDisabledAndCoilDisabled");
        public static SignalConfigurationMode MicrophoneDisabledAndCoilEnabled { get; } = new SignalConfigurationMode("MicrophoneDisabledAndCoilEnabled");
        public static SignalConfigurationMode MicrophoneEnabledAndCoilDisabled { get; } = new SignalConfigurationMode("MicrophoneEnabledAndCoilDisabled");
        public static SignalConfigurationMode MicrophoneEnabledAndCoilEnabled { get; } = new SignalConfigurationMode("MicrophoneEnabledAndCoilEnabled");


        /// <summary>
        /// True only for the two coil-enabled combinations, while MuteAndDisabledMemory and both
        /// coil-disabled values give false. Example: MicrophoneDisabledAndCoilEnabled gives
        /// CoilEnabled true and MicEnabled false.
        /// </summary>
        public bool CoilEnabled => this == MicrophoneEnabledAndCoilEnabled || this == MicrophoneDisabledAndCoilEnabled;
        /// <summary>
        /// MuteAndDisabledMemory gives false here as well, so it counts as neither microphone nor
        /// coil input.
        /// </summary>
        public bool MicEnabled => this == MicrophoneEnabledAndCoilEnabled || this == MicrophoneEnabledAndCoilDisabled;
    }
}
