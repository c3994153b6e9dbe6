/*
 * Wraps one OpenTok input audio device for binding in a microphone list, exposing its name for
 * display and its id; the device is set once, at construction.
 */
using ProFit.Application.GlobalViews.VideoChat;
using static OpenTok.AudioDevice;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.Extensions.System;

namespace ProFit.Application.GlobalViews.VideoChat
{
    public class MicrophoneViewModel : BaseNotifyPropertyChanged
    {
        public MicrophoneViewModel(InputAudioDevice inputAudioDevice)
        {
            AudioDevice = inputAudioDevice.ThrowIfNull(nameof(inputAudioDevice));
        }

        public InputAudioDevice AudioDevice { get; }

        public string DisplayName => AudioDevice.Name;

        public string SystemId => AudioDevice.Id;
    }
}
