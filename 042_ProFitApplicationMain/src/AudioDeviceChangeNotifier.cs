using System;
using NAudio.CoreAudioApi;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Tells when the system's default audio endpoint changes, as the flow, the role and the new
    /// default device's id. Events come on the audio system's worker thread.
    /// </summary>
    public sealed class AudioDeviceChangeNotifier : IDisposable
    {
        public delegate void DefaultDeviceChangedHandler(DataFlow dataFlow, Role deviceRole, string defaultDeviceId);

        private readonly MMDeviceEnumerator _deviceEnumerator;
        private readonly MMDeviceNotificationClient _notificationClient;

        public event DefaultDeviceChangedHandler DefaultDeviceChanged;

        public AudioDeviceChangeNotifier()
        {
            _deviceEnumerator = new MMDeviceEnumerator();
            _notificationClient = _deviceEnumerator.CreateNotificationClient(false);
            _notificationClient.DefaultDeviceChanged += NotificationClient_DefaultDeviceChanged;
        }

        private void NotificationClient_DefaultDeviceChanged(object sender, DefaultDeviceChangedEventArgs e)
        {
            DefaultDeviceChanged?.Invoke(e.Flow, e.Role, e.DeviceId);
        }

        public void Dispose()
        {
            _notificationClient.DefaultDeviceChanged -= NotificationClient_DefaultDeviceChanged;
            _notificationClient.Dispose();
            _deviceEnumerator.Dispose();
        }
    }
}
