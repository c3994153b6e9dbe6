/*
 * Raises events for device notifications: local UI events, streaming control state in three
 * notification shapes, tinnitus mute, BLE E2E connected state, and changes to the default volume
 * and tinnitus levels.
 */
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.Interfaces;

public interface IEventNotificationEventProvider
{
    event EventHandler<LocalUiEvents> LocalUiEventActivated;
    event EventHandler<IUiStreamingControlStateChangedV1aNotification> StreamingControlStateChanged;
    event EventHandler<IUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification> StreamingControlStateV1bChanged;
    event EventHandler<IUiStreaming2ControlStateChangedV1Notification> Streaming2ControlStateChanged;
    event EventHandler<bool> TinnitusMuteState;
    event EventHandler<bool> BleE2eConnectedState;
    event EventHandler<int> DefaultVolumeLevelChanged;
    event EventHandler<int> DefaultTinnitusLevelChanged;
}
