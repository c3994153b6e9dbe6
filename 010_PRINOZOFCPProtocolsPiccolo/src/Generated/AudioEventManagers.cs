/*
 * Routes Audio-group notifications from the shared Piccolo notifier into two typed events, status
 * changed and controls changed, and sends the matching subscribe and unsubscribe requests. Each
 * per-event manager keeps a subscription count that governs when its handler is on the notifier.
 * AudioEventsManager owns both managers, creates each on first access, and can batch either or
 * both into one Audio-group request. Every request is committed under one AsyncLock that the
 * aggregate hands to both managers, so commits made through the aggregate or through a single
 * manager never overlap.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  /// <summary>
  /// Handles the controls-changed code only; the code is fixed in the constructor and exposed
  /// through EventCode.
  /// </summary>
  public class AudioControlsChangedEventManager : IAudioControlsChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<AudioGroupEventCode>
  {
    private readonly IEnsSubscribeV1Command _subscribeCommand;

    private readonly IPiccoloEventNotificationServiceNotifier _notifier;

    private readonly AsyncLock _lock;

    private readonly ICategorizedLogger _logger;

    private int _numSubscriptions;

    public AudioControlsChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
    {
      _subscribeCommand = subscribeCommand;
      _notifier = notifier;
      _lock = asyncLock;
      _logger = logger;
      EventCode = AudioGroupEventCode.ControlsChanged;
    }

    public event EventHandler<IAudControlsChangedV1Notification> ControlsChangedReceived;

    private void OnEventReceived(object sender, IPiccoloEventNotification notification)
    {
      // Every notification on the notifier reaches this handler, including other groups and the
      // status-changed code, and those are dropped here.
      if (notification.GroupId != PiccoloEventGroupId.Audio || notification.EventId != (byte)EventCode) return;
      // A payload that does not parse as a controls-changed notification raises nothing.
      if (notification.TryGetAudControlsChangedV1Notification(out var eventNotification))
        ControlsChangedReceived?.Invoke(this, eventNotification);
    }

    public int IncrementCount()
    {
      // Attaches on the first count only, so a count of 3 still means one handler on the notifier.
      if (++_numSubscriptions == 1)
        _notifier.PiccoloEventReceived += OnEventReceived;
      return _numSubscriptions;
    }

    public int DecrementCount(out int previousCount)
    {
      previousCount = _numSubscriptions;
      // Detaches only when the count falls from 1 to 0. A call at 0 yields -1, skips this, and the
      // clamp below restores 0.
      if (--_numSubscriptions == 0)
        _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = Math.Max(0, _numSubscriptions);
      return _numSubscriptions;
    }

    public void ResetState()
    {
      // With nothing counted the handler is not attached, so there is nothing to remove.
      if (_numSubscriptions <= 0) return;
      _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = 0;
    }

    public AudioGroupEventCode EventCode { get; }

    public async Task SubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<AudioGroupEventCode>(SubscribeEventGroupIds.Audio, true, _subscribeCommand, _logger);
      request.AddSubscription(this);
      // Only the commit runs under the shared lock; building the request does not.
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }

    public async Task UnsubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<AudioGroupEventCode>(SubscribeEventGroupIds.Audio, false, _subscribeCommand, _logger);
      request.AddSubscription(this);
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Group-level entry point for Audio events; it holds no count of its own and leaves counting to
  /// the two managers.
  /// </summary>
  public class AudioEventsManager : IAudioEventsManager
  {
    private readonly IEnsSubscribeV1Command _subscribeCommand;

    private readonly IPiccoloEventNotificationServiceNotifier _notifier;

    private readonly AsyncLock _lock;

    private readonly ICategorizedLogger _logger;

    private AudioStatusChangedEventManager _audioStatusChangedEventManager;

    private AudioControlsChangedEventManager _audioControlsChangedEventManager;

    public AudioEventsManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
    {
      _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
      _notifier = notifier.ThrowIfNull(nameof(notifier));
      _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
      // The logger is not checked; every use of it here is null-conditional, so a null logger only
      // silences the log lines.
      _logger = logger;
    }

    public void ResetState()
    {
      // Reads the backing fields rather than the properties, so a manager that was never created
      // is skipped instead of being built just to be reset.
      _audioStatusChangedEventManager?.ResetState();
      _audioControlsChangedEventManager?.ResetState();
    }

    public async Task SubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false)
    {
      var request = new EnsManagerSubscriptionRequest<AudioGroupEventCode>(SubscribeEventGroupIds.Audio, true, _subscribeCommand, _logger);
      if (statusChanged)
      {
        // Reading StatusChanged here creates that manager if this is its first use.
        _logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}.");
        // The property is typed as the public interface; the cast reaches the counter interface
        // that AddSubscription takes, which the concrete manager implements.
        request.AddSubscription((IEnsSubscriptionCounter<AudioGroupEventCode>)StatusChanged);
      }

      if (controlsChanged)
      {
        _logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}.");
        request.AddSubscription((IEnsSubscriptionCounter<AudioGroupEventCode>)ControlsChanged);
      }

      // With both flags false nothing was added, so the method returns without waiting on the lock
      // or sending a command.
      if (!request.HasAny) return;
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }

    public Task SubscribeAllAsync()
    {
      // Both codes go into a single request rather than two separate commits.
      return SubscribeManyAsync(true, true);
    }

    public async Task UnsubscribeManyAsync(bool statusChanged = false, bool controlsChanged = false)
    {
      // Same flow as SubscribeManyAsync, but the request is built with false.
      var request = new EnsManagerSubscriptionRequest<AudioGroupEventCode>(SubscribeEventGroupIds.Audio, false, _subscribeCommand, _logger);
      if (statusChanged)
      {
        _logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}.");
        request.AddSubscription((IEnsSubscriptionCounter<AudioGroupEventCode>)StatusChanged);
      }

      if (controlsChanged)
      {
        _logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}.");
        request.AddSubscription((IEnsSubscriptionCounter<AudioGroupEventCode>)ControlsChanged);
      }

      if (!request.HasAny) return;
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }

    public Task UnsubscribeAllAsync()
    {
      return UnsubscribeManyAsync(true, true);
    }

    public IAudioStatusChangedEventManager StatusChanged
    {
      get
      {
        // The factory passes this aggregate's own command, notifier, lock and logger, which is how
        // the child ends up sharing the lock.
        return ThreadSafe.LazyInit(ref _audioStatusChangedEventManager,
          () => new AudioStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
      }
    }

    public IAudioControlsChangedEventManager ControlsChanged
    {
      get
      {
        // Built the same way as StatusChanged, with the same shared lock.
        return ThreadSafe.LazyInit(ref _audioControlsChangedEventManager,
          () => new AudioControlsChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
      }
    }
  }

  /// <summary>
  /// Mirrors AudioControlsChangedEventManager for the status-changed code.
  /// </summary>
  public class AudioStatusChangedEventManager : IAudioStatusChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<AudioGroupEventCode>
  {
    private readonly IEnsSubscribeV1Command _subscribeCommand;

    private readonly IPiccoloEventNotificationServiceNotifier _notifier;

    private readonly AsyncLock _lock;

    private readonly ICategorizedLogger _logger;

    private int _numSubscriptions;

    public AudioStatusChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
    {
      _subscribeCommand = subscribeCommand;
      _notifier = notifier;
      _lock = asyncLock;
      _logger = logger;
      EventCode = AudioGroupEventCode.StatusChanged;
    }

    public event EventHandler<IAudStatusChangedV1Notification> StatusChangedReceived;

    private void OnEventReceived(object sender, IPiccoloEventNotification notification)
    {
      // Both the group and the event id are checked because controls-changed notifications share
      // the Audio group.
      if (notification.GroupId != PiccoloEventGroupId.Audio || notification.EventId != (byte)EventCode) return;
      if (notification.TryGetAudStatusChangedV1Notification(out var eventNotification))
        StatusChangedReceived?.Invoke(this, eventNotification);
    }

    public int IncrementCount()
    {
      // When the count goes from 0 to 1 the handler is attached; any further increment only raises
      // the count.
      if (++_numSubscriptions == 1)
        _notifier.PiccoloEventReceived += OnEventReceived;
      return _numSubscriptions;
    }

    public int DecrementCount(out int previousCount)
    {
      previousCount = _numSubscriptions;
      // previousCount holds the value before this decrement. For example, 2 gives previousCount 2
      // and a result of 1, with the handler kept.
      if (--_numSubscriptions == 0)
        _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = Math.Max(0, _numSubscriptions);
      return _numSubscriptions;
    }

    public void ResetState()
    {
      // Clears the count and detaches the handler without sending an unsubscribe command.
      if (_numSubscriptions <= 0) return;
      _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = 0;
    }

    public AudioGroupEventCode EventCode { get; }

    public async Task SubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<AudioGroupEventCode>(SubscribeEventGroupIds.Audio, true, _subscribeCommand, _logger);
      request.AddSubscription(this);
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }

    public async Task UnsubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<AudioGroupEventCode>(SubscribeEventGroupIds.Audio, false, _subscribeCommand, _logger);
      request.AddSubscription(this);
      // Unsubscribe takes the same lock as subscribe, so the two cannot commit at once.
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }
  }
}
