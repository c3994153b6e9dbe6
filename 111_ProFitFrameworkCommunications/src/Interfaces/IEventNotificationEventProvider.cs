using System;

using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Interface to an unscoped service that provides events that come from ENS notifications via the hearing aid.
/// </summary>
public interface IEventNotificationEventProvider : IDisposable
{
    /// <summary>
    /// Occurs when a local UI event has been received from the hearing aid.
    /// </summary>
    event EventHandler<LocalUiEvents> LocalUiEventActivated;

    /// <summary>
    /// Occurs when the streaming control state has changed in the hearing aid.
    /// </summary>
    event EventHandler<IUiStreamingControlStateChangedV1aNotification>? StreamingControlStateChanged;

    /// <summary>
    /// Occurs when the streaming control state has changed in the hearing aid.
    /// </summary>
    event EventHandler<IUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification>?
        StreamingControlStateV1bChanged;

    /// <summary>
    /// Occurs when the streaming control state has changed in the hearing aid.
    /// </summary>
    event EventHandler<IUiStreaming2ControlStateChangedV1Notification>? Streaming2ControlStateChanged;

    /// <summary>
    /// Occurs when the tinnitus mute state has changed in the hearing aid.
    /// </summary>
    event EventHandler<bool>? TinnitusMuteState;

    /// <summary>
    /// Occurs when the BLE-E2E connection state is changed in hearing aid.
    /// </summary>
    event EventHandler<bool>? BleE2eConnectedState;

    /// <summary>
    /// Occurs when the default volume level has change in the hearing aid.
    /// </summary>
    event EventHandler<int>? DefaultVolumeLevelChanged;

    /// <summary>
    /// Occurs when the default tinnitus level has change in the hearing aid.
    /// </summary>
    event EventHandler<int>? DefaultTinnitusLevelChanged;

    /// <summary>
    /// Subscribes to ENS events on the specified protocol.
    /// </summary>
    /// <param name="protocol">The protocol.</param>
    void SubscribeToEnsEvents(IProtocol protocol);
}
