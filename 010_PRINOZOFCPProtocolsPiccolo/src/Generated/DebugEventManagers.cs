/*
 * Delivers Debug-group notifications as two typed events, status changed and controls changed, and
 * issues subscribe and unsubscribe requests for them. Each event has a manager whose subscription
 * count decides whether its handler is attached to the shared notifier. DebugEventsManager lazily
 * creates the two managers, hands them its own command, notifier, lock and logger, and can put
 * either or both codes into a single Debug-group request. Because one AsyncLock object is shared
 * by the aggregate and both managers, commits from any of them run one at a time.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  /// <summary>
  /// Fixed to DebugGroupEventCode.ControlsChanged by its constructor; EventCode never changes
  /// afterwards.
  /// </summary>
  public class DebugControlsChangedEventManager : IDebugControlsChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<DebugGroupEventCode>
  {
    private readonly IEnsSubscribeV1Command _subscribeCommand;

    private readonly IPiccoloEventNotificationServiceNotifier _notifier;

    private readonly AsyncLock _lock;

    private readonly ICategorizedLogger _logger;

    private int _numSubscriptions;

    public DebugControlsChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
    {
      _subscribeCommand = subscribeCommand;
      _notifier = notifier;
      _lock = asyncLock;
      _logger = logger;
      EventCode = DebugGroupEventCode.ControlsChanged;
    }

    public event EventHandler<IDebugControlsChangedV1Notification> ControlsChangedReceived;

    private void OnEventReceived(object sender, IPiccoloEventNotification notification)
    {
      // The notifier raises every notification on every attached handler, so anything outside the
      // Debug group or with another event id is ignored.
      if (notification.GroupId != PiccoloEventGroupId.Debug || notification.EventId != (byte)EventCode) return;
      // Parsing can fail even after the ids match; in that case no event fires.
      if (notification.TryGetDebugControlsChangedV1Notification(out var eventNotification))
        ControlsChangedReceived?.Invoke(this, eventNotification);
    }

    public int IncrementCount()
    {
      // For instance, three increments give a count of 3 but only one attachment, made on the
      // first.
      if (++_numSubscriptions == 1)
        _notifier.PiccoloEventReceived += OnEventReceived;
      return _numSubscriptions;
    }

    public int DecrementCount(out int previousCount)
    {
      previousCount = _numSubscriptions;
      // Removal happens on the step from 1 to 0 only. A decrement from 0 reaches -1, does not
      // detach, and is then clamped, returning 0 with previousCount 0.
      if (--_numSubscriptions == 0)
        _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = Math.Max(0, _numSubscriptions);
      return _numSubscriptions;
    }

    public void ResetState()
    {
      // Returning early when the count is 0 avoids removing a handler that was never attached.
      if (_numSubscriptions <= 0) return;
      _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = 0;
    }

    public DebugGroupEventCode EventCode { get; }

    public async Task SubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<DebugGroupEventCode>(SubscribeEventGroupIds.Debug, true, _subscribeCommand, _logger);
      request.AddSubscription(this);
      // The request is created before waiting on the lock; the lock covers only the commit.
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }

    public async Task UnsubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<DebugGroupEventCode>(SubscribeEventGroupIds.Debug, false, _subscribeCommand, _logger);
      request.AddSubscription(this);
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Aggregates the two Debug managers; it keeps no count itself and leaves counting to them.
  /// </summary>
  public class DebugEventsManager : IDebugEventsManager
  {
    private readonly IEnsSubscribeV1Command _subscribeCommand;

    private readonly IPiccoloEventNotificationServiceNotifier _notifier;

    private readonly AsyncLock _lock;

    private readonly ICategorizedLogger _logger;

    private DebugStatusChangedEventManager _debugStatusChangedEventManager;

    private DebugControlsChangedEventManager _debugControlsChangedEventManager;

    public DebugEventsManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
    {
      // Command, notifier and lock go through ThrowIfNull; the logger does not, and all its uses
      // below are null-conditional.
      _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
      _notifier = notifier.ThrowIfNull(nameof(notifier));
      _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
      _logger = logger;
    }

    public void ResetState()
    {
      // Uses the fields with null-conditional calls, so a manager that was never accessed stays
      // uncreated and is not reset.
      _debugStatusChangedEventManager?.ResetState();
      _debugControlsChangedEventManager?.ResetState();
    }

    public async Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false)
    {
      var request = new EnsManagerSubscriptionRequest<DebugGroupEventCode>(SubscribeEventGroupIds.Debug, true, _subscribeCommand, _logger);
      if (statusChanged)
      {
        // Accessing StatusChanged builds the manager on first use, before its code is logged.
        _logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}.");
        // AddSubscription takes the counter interface, while the property exposes the public
        // manager interface; the concrete class implements both.
        request.AddSubscription((IEnsSubscriptionCounter<DebugGroupEventCode>)StatusChanged);
      }

      if (controlsChanged)
      {
        _logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}.");
        request.AddSubscription((IEnsSubscriptionCounter<DebugGroupEventCode>)ControlsChanged);
      }

      // No flags set means an empty request, and the method then returns without locking or
      // committing.
      if (!request.HasAny) return;
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }

    public Task SubscribeAllAsync()
    {
      // Puts both codes in one request and one commit.
      return SubscribeManyAsync(true, true);
    }

    public async Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false)
    {
      // Built with false instead of true; otherwise the steps are the same as in
      // SubscribeManyAsync.
      var request = new EnsManagerSubscriptionRequest<DebugGroupEventCode>(SubscribeEventGroupIds.Debug, false, _subscribeCommand, _logger);
      if (statusChanged)
      {
        _logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}.");
        request.AddSubscription((IEnsSubscriptionCounter<DebugGroupEventCode>)StatusChanged);
      }

      if (controlsChanged)
      {
        _logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}.");
        request.AddSubscription((IEnsSubscriptionCounter<DebugGroupEventCode>)ControlsChanged);
      }

      // Same early return as for subscribe when neither flag is set.
      if (!request.HasAny) return;
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }

    public Task UnsubscribeAllAsync()
    {
      return UnsubscribeManyAsync(true, true);
    }

    public IDebugStatusChangedEventManager StatusChanged
    {
      get
      {
        // The factory reuses this object's command, notifier, lock and logger, so the child
        // serializes on the same lock.
        return ThreadSafe.LazyInit(ref _debugStatusChangedEventManager,
          () => new DebugStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
      }
    }

    public IDebugControlsChangedEventManager ControlsChanged
    {
      get
      {
        // Constructed like StatusChanged, sharing the same lock.
        return ThreadSafe.LazyInit(ref _debugControlsChangedEventManager,
          () => new DebugControlsChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
      }
    }
  }

  /// <summary>
  /// Counterpart of DebugControlsChangedEventManager for the status-changed code.
  /// </summary>
  public class DebugStatusChangedEventManager : IDebugStatusChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<DebugGroupEventCode>
  {
    private readonly IEnsSubscribeV1Command _subscribeCommand;

    private readonly IPiccoloEventNotificationServiceNotifier _notifier;

    private readonly AsyncLock _lock;

    private readonly ICategorizedLogger _logger;

    private int _numSubscriptions;

    public DebugStatusChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
    {
      _subscribeCommand = subscribeCommand;
      _notifier = notifier;
      _lock = asyncLock;
      _logger = logger;
      EventCode = DebugGroupEventCode.StatusChanged;
    }

    public event EventHandler<IDebugStatusChangedV1Notification> StatusChangedReceived;

    private void OnEventReceived(object sender, IPiccoloEventNotification notification)
    {
      // Both checks are needed because the controls-changed code is in the same Debug group.
      if (notification.GroupId != PiccoloEventGroupId.Debug || notification.EventId != (byte)EventCode) return;
      if (notification.TryGetDebugStatusChangedV1Notification(out var eventNotification))
        StatusChangedReceived?.Invoke(this, eventNotification);
    }

    public int IncrementCount()
    {
      // The first increment attaches the handler; later ones only raise the count.
      if (++_numSubscriptions == 1)
        _notifier.PiccoloEventReceived += OnEventReceived;
      return _numSubscriptions;
    }

    public int DecrementCount(out int previousCount)
    {
      previousCount = _numSubscriptions;
      // For example, from 2, previousCount is 2, the count becomes 1 and the handler stays.
      if (--_numSubscriptions == 0)
        _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = Math.Max(0, _numSubscriptions);
      return _numSubscriptions;
    }

    public void ResetState()
    {
      if (_numSubscriptions <= 0) return;
      // Drops the local handler and count without any request being committed.
      _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = 0;
    }

    public DebugGroupEventCode EventCode { get; }

    public async Task SubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<DebugGroupEventCode>(SubscribeEventGroupIds.Debug, true, _subscribeCommand, _logger);
      request.AddSubscription(this);
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }

    public async Task UnsubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<DebugGroupEventCode>(SubscribeEventGroupIds.Debug, false, _subscribeCommand, _logger);
      request.AddSubscription(this);
      // Unsubscribe takes the same lock as subscribe, so the two commits cannot overlap.
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }
  }
}
