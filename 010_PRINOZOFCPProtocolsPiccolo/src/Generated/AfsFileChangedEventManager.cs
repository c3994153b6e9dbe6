/*
 * Turns the shared Piccolo notification stream into a typed event for the AFS file-changed code,
 * and sends subscribe and unsubscribe requests for that code. A subscription count decides when
 * the private handler is on the notifier. Requests are committed while holding the lock passed in,
 * so managers given the same lock commit one at a time.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  public class AfsFileChangedEventManager : IAfsFileChangedEventManager, IEnsEventManager, IEnsSubscriptionCounter<AFSGroupEventCode>
  {
    private readonly IEnsSubscribeV1Command _subscribeCommand;

    private readonly IPiccoloEventNotificationServiceNotifier _notifier;

    private readonly AsyncLock _lock;

    private readonly ICategorizedLogger _logger;

    private int _numSubscriptions;

    public AfsFileChangedEventManager(IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier, AsyncLock asyncLock, ICategorizedLogger logger)
    {
      _subscribeCommand = subscribeCommand;
      _notifier = notifier;
      _lock = asyncLock;
      _logger = logger;
      EventCode = AFSGroupEventCode.FileChanged;
    }

    public event EventHandler<IAfsFileChangedV1Notification> FileChangedReceived;

    private void OnEventReceived(object sender, IPiccoloEventNotification notification)
    {
      // Every attached handler sees every notification, so both the group and the event id must
      // match.
      if (notification.GroupId != PiccoloEventGroupId.AFS || notification.EventId != (byte)EventCode) return;
      if (notification.TryGetAfsFileChangedV1Notification(out var eventNotification))
        FileChangedReceived?.Invoke(this, eventNotification);
    }

    public int IncrementCount()
    {
      // Attaches only on the step from 0 to 1, so the handler is added once however high the count
      // goes.
      if (++_numSubscriptions == 1)
        _notifier.PiccoloEventReceived += OnEventReceived;
      return _numSubscriptions;
    }

    public int DecrementCount(out int previousCount)
    {
      previousCount = _numSubscriptions;
      // Going from 1 to 0 detaches the handler. Starting from 0, the count reaches -1, skips the
      // detach and is clamped back to 0.
      if (--_numSubscriptions == 0)
        _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = Math.Max(0, _numSubscriptions);
      return _numSubscriptions;
    }

    public void ResetState()
    {
      // Zeroes the count and detaches the handler locally; no unsubscribe request is committed.
      if (_numSubscriptions <= 0) return;
      _notifier.PiccoloEventReceived -= OnEventReceived;
      _numSubscriptions = 0;
    }

    public AFSGroupEventCode EventCode { get; }

    public async Task SubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<AFSGroupEventCode>(SubscribeEventGroupIds.AFS, true, _subscribeCommand, _logger);
      request.AddSubscription(this);
      // Only the commit is serialized; the request is built before the lock is taken.
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }

    public async Task UnsubscribeAsync()
    {
      var request = new EnsManagerSubscriptionRequest<AFSGroupEventCode>(SubscribeEventGroupIds.AFS, false, _subscribeCommand, _logger);
      request.AddSubscription(this);
      using (await _lock.LockAsync().ConfigureAwait(false))
        await request.CommitAsync().ConfigureAwait(false);
    }
  }
}
