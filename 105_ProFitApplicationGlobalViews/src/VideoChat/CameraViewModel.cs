/*
 * Wraps one OpenTok video device for binding in a camera list, exposing its name for display and
 * its id; the device is set once, in the constructor.
 */
using PRINOZO.Common.Extensions.System;
using static OpenTok.VideoCapturer;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.VideoChat
{
    public class CameraViewModel : BaseNotifyPropertyChanged
    {
        public CameraViewModel(VideoDevice inputVideoDevice)
        {
            VideoDevice = inputVideoDevice.ThrowIfNull(nameof(inputVideoDevice));
        }

        public VideoDevice VideoDevice { get; }

        public string DisplayName => VideoDevice.Name;

        public string SystemId => VideoDevice.Id;
    }
}
