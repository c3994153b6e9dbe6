/*
 * Defines the microphone setting used alongside the telecoil as string-named enumeration
 * instances: off, or on with one of four attenuation steps.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AudioInput
{
    public class TelecoilAndMicrophoneAttenuationLevel : StringEnumerationBase<TelecoilAndMicrophoneAttenuationLevel>
    {
        public TelecoilAndMicrophoneAttenuationLevel()
        {}
        public TelecoilAndMicrophoneAttenuationLevel(string microphoneAttenuation) : base(microphoneAttenuation)   { }

        /// <summary>
        /// The steps run from 0 to 9 dB in 3 dB increments only in their names. No number is
        /// stored, and the class offers no ordering or arithmetic between levels.
        /// </summary>
        public static TelecoilAndMicrophoneAttenuationLevel MicrophoneOff { get; } = new TelecoilAndMicrophoneAttenuationLevel("MicrophoneOff");
        public static TelecoilAndMicrophoneAttenuationLevel MicrophoneOnWith0dB { get; } = new TelecoilAndMicrophoneAttenuationLevel("MicrophoneOnWith0dB");
        public static TelecoilAndMicrophoneAttenuationLevel MicrophoneOnWith3dB { get; } = new TelecoilAndMicrophoneAttenuationLevel("MicrophoneOnWith3dB");
        public static TelecoilAndMicrophoneAttenuationLevel MicrophoneOnWith6dB { get; } = new TelecoilAndMicrophoneAttenuationLevel("MicrophoneOnWith6dB");
        public static TelecoilAndMicrophoneAttenuationLevel MicrophoneOnWith9dB { get; } = new TelecoilAndMicrophoneAttenuationLevel("MicrophoneOnWith9dB");
    }
}
