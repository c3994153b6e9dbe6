/*
 * Wraps one OpenTok output audio device for binding in a speaker list, exposing its name for
 * display and its id; the device is fixed at construction.
 */
using PRINOZO.Common.Extensions.System;
using static OpenTok.AudioDevice;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.VideoChat
{
    public class OutputDeviceViewModel : BaseNotifyPropertyChanged
    {
        public OutputDeviceViewModel(OutputAudioDevice outputAudioDevice)
        {
            AudioDevice = outputAudioDevice.ThrowIfNull(nameof(outputAudioDevice));
        }

        public OutputAudioDevice AudioDevice { get; }

        public string DisplayName => AudioDevice.Name;

        public string SystemId => AudioDevice.Id;
    }
}
