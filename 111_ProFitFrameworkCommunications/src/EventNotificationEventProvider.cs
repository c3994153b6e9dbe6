using System;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications;

/// <summary>
/// An unscoped service that provides events that come from ENS notifications via the hearing aid.
/// </summary>
public class EventNotificationEventProvider
    : IDisposable,
    IEventNotificationEventProvider
{
    /// <summary>
    /// Occurs when a local UI event has been received from the hearing aid.
    /// </summary>
    public event EventHandler<LocalUiEvents>? LocalUiEventActivated;

    /// <summary>
    /// Occurs when the streaming control state has changed in the hearing aid.
    /// </summary>
    public event EventHandler<IUiStreamingControlStateChangedV1aNotification>? StreamingControlStateChanged;

    /// <summary>
    /// Occurs when the streaming control state has changed in the hearing aid.
    /// </summary>
    public event EventHandler<IUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification>? StreamingControlStateV1bChanged;

    /// <summary>
    /// Occurs when the streaming control state has changed in the hearing aid.
    /// </summary>
    public event EventHandler<IUiStreaming2ControlStateChangedV1Notification>? Streaming2ControlStateChanged;

    /// <summary>
    /// Occurs when the tinnitus mute state has changed in the hearing aid.
    /// </summary>
    public event EventHandler<bool>? TinnitusMuteState;

    /// <summary>
    /// Occurs when the BLE-E2E connection state is changed in hearing aid.
    /// </summary>
    public event EventHandler<bool>? BleE2eConnectedState;

    /// <summary>
    /// Occurs when the default volume level has change in the hearing aid.
    /// </summary>
    public event EventHandler<int>? DefaultVolumeLevelChanged;

    /// <summary>
    /// Occurs when the default tinnitus level has change in the hearing aid.
    /// </summary>
    public event EventHandler<int>? DefaultTinnitusLevelChanged;

    /// <summary>
    /// Only disposal removes this subscription, so a provider that is not disposed stays reachable
    /// from the connection status provider.
    /// </summary>
    private readonly IInstrumentConnectionStatusProvider _connectionStatusProvider;
    private IPiccoloEventNotificationServiceNotifier? _eventNotifier;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventNotificationEventProvider"/> class.
    /// </summary>
    /// <param name="connectionStatusProvider">The connection status provider.</param>
    /// <exception cref="System.ArgumentNullException">Parameter 'connectionStatusProvider' is null.</exception>
    public EventNotificationEventProvider(IInstrumentConnectionStatusProvider connectionStatusProvider)
    {
        // The exception reports the field name rather than the constructor parameter name.
        _connectionStatusProvider = connectionStatusProvider.ThrowIfNull(nameof(_connectionStatusProvider));
    }

    /// <summary>
    /// Subscribes to ENS events on the specified protocol.
    /// </summary>
    /// <param name="protocol">The protocol.</param>
    public void SubscribeToEnsEvents(IProtocol protocol)
    {
        protocol.ThrowIfNull(nameof(protocol));
        // Detaches any notifier from an earlier protocol so one instance never forwards events
        // from two protocols, or twice from the same one.
        UnsubscribeEventNotifier();

        // Each call adds this handler again without first removing it, so repeated calls make it
        // run once per call on every status change.
        _connectionStatusProvider.InstrumentConnectionStatusChanged += ConnectionStatusProvider_InstrumentConnectionStatusChanged;

        _eventNotifier = protocol.GetComponent<IPiccoloEventNotificationServiceNotifier>();
        _eventNotifier.PiccoloEventReceived += EventNotifier_PiccoloEventReceived;
    }

    /// <summary>
    /// Each notification goes to at most one event: the first branch that has subscribers and whose
    /// payload decodes wins, so the order of the checks decides which event fires.
    /// </summary>
    private void EventNotifier_PiccoloEventReceived(object? sender, IPiccoloEventNotification e)
    {
        // The subscriber check comes first so no payload decode is tried for an event nobody
        // listens to.
        if (LocalUiEventActivated is not null &&
            e.TryGetUiLocalUiEventV1Notification(out var eventNotification))
        {
            LocalUiEventActivated.Invoke(this, eventNotification.EventId);
            return;
        }

        if (Streaming2ControlStateChanged is not null &&
            e.TryGetUiStreaming2ControlStateChangedV1Notification(out var notification))
        {
            Streaming2ControlStateChanged?.Invoke(this, notification);
            return;
        }

        if (StreamingControlStateV1bChanged is not null &&
            e.TryGetUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification(out var notification2))
        {
            StreamingControlStateV1bChanged.Invoke(this, notification2);
            return;
        }

        if (StreamingControlStateChanged is not null &&
            e.TryGetUiStreamingControlStateChangedV1aNotification(out var notification1))
        {
            StreamingControlStateChanged.Invoke(this, notification1);
            return;
        }

        // One tinnitus notification feeds two events, so the branch is taken if either has a
        // subscriber, and each is raised only if it has one.
        if ((TinnitusMuteState is not null || DefaultTinnitusLevelChanged is not null) &&
            e.TryGetUiTinnitusVolumeControlStateChangedV1Notification(out var notification3))
        {
            TinnitusMuteState?.Invoke(this, notification3.Muted);
            // The default value is cast to int, so the received type is narrowed to the range
            // these events carry.
            DefaultTinnitusLevelChanged?.Invoke(this, (int)notification3.DefaultValue);
            return;
        }

        if (BleE2eConnectedState is not null && e.TryGetRfStatusChangedV1aNotification(out var notification4))
        {
            BleE2eConnectedState?.Invoke(this, notification4.BleE2eConnected);
            return;
        }

        if (DefaultVolumeLevelChanged is not null &&
            e.TryGetUiMicrophoneVolumeControlStateChangedV1Notification(out var notification5))
        {
            DefaultVolumeLevelChanged?.Invoke(this, (int)notification5.DefaultValue);
            return;
        }
    }

    /// <summary>
    /// Handles the ConnectionStatusChanged event of the _connectionStatusProvider control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="InstrumentConnectionStatusEventArgs"/> instance containing the event data.</param>
    private void ConnectionStatusProvider_InstrumentConnectionStatusChanged(
        object? sender,
        InstrumentConnectionStatusEventArgs e)
    {
        // Any status that is not connected drops the notifier, and events stop until
        // SubscribeToEnsEvents is called again with a protocol.
        if (!e.NewStatus.IsConnected())
        {
            UnsubscribeEventNotifier();
        }
    }

    /// <summary>
    /// Setting the field to null makes this idempotent, so disconnect, resubscribe and dispose can
    /// all call it without harm.
    /// </summary>
    private void UnsubscribeEventNotifier()
    {
        if (_eventNotifier is not null)
        {
            _eventNotifier.PiccoloEventReceived -= EventNotifier_PiccoloEventReceived;
            _eventNotifier = null;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Only the disposing path does work because the class holds event subscriptions and no
    /// unmanaged resources.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            UnsubscribeEventNotifier();
            _connectionStatusProvider.InstrumentConnectionStatusChanged -=
                ConnectionStatusProvider_InstrumentConnectionStatusChanged;
        }
    }
}
