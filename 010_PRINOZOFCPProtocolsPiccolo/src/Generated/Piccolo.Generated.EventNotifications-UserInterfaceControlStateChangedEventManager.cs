/*
 * Turns raw Piccolo event notifications for one user-interface event code into typed .NET events.
 * It counts active subscriptions so that it listens to the shared notifier only while that count
 * is above zero. IncrementCount and DecrementCount attach OnEventReceived to the notifier's
 * PiccoloEventReceived on the move from zero to one and detach it on the move from one to zero,
 * and ResetState drops both the handler and the count at once. SubscribeAsync and UnsubscribeAsync
 * build a subscription request for the UI group that names this manager, then commit it while
 * holding the async lock passed in at construction. Incoming notifications are filtered by group
 * and event code, then offered to every typed decoder in turn.
 */
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implements the manager for safely subscribing/unsubscribing
    /// to/from the UserInterfaceControlStateChanged event
    /// and managing the raising of managed events when messages arrive on the event notification connection.
    /// </summary>
    public class UserInterfaceControlStateChangedEventManager
        : IUserInterfaceControlStateChangedEventManager
    {
        /// <summary>
        /// Command handed to each subscription request this manager builds; the constructor stores
        /// it as given, with no null check.
        /// </summary>
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        /// <summary>
        /// Lock supplied by the creator; holding it across CommitAsync means commits made through
        /// the same lock run one after another instead of overlapping.
        /// </summary>
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Count of active subscriptions; IncrementCount attaches the notifier handler when it
        /// rises from 0 to 1, DecrementCount detaches it when it falls from 1 to 0, and ResetState
        /// detaches it and sets the count to 0 in one step.
        /// </summary>
        private int _numSubscriptions;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="subscribeCommand">The subscription command to send on behalf of the event name manager.</param>
        /// <param name="notifier">
        /// The event notification notifier from which we will subscribe for raw integer-based event notifications
        /// for raising the typed events.
        /// </param>
        /// <param name="asyncLock">The async lock to use for sequencing subscribe/unsubscribe operations.</param>
        /// <param name="logger">The category logger for this event manager instance.</param>
        public UserInterfaceControlStateChangedEventManager(
            IEnsSubscribeV1Command subscribeCommand, IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _notifier = notifier;
            _lock = asyncLock;
            _logger = logger;

            // Fixed for this instance; OnEventReceived casts it to a byte to compare with each
            // notification's EventId, and the EventCode property exposes it to subscription
            // requests.
            EventCode = UIGroupEventCode.ControlStateChanged;
        }

        /// <summary>
        /// Handler attached to the notifier's PiccoloEventReceived only while subscriptions are
        /// counted; as an ordinary event handler it runs synchronously on whatever thread raises
        /// that event.
        /// </summary>
        private void OnEventReceived(object sender, IPiccoloEventNotification notification)
        {
            // First filter: a notification from any group other than UserInterface returns here
            // without being decoded.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
                return;

            // Second filter: EventId is a byte, so EventCode is cast to match, and a UserInterface
            // notification carrying any other code stops here.
            if (notification.EventId != (byte)EventCode)
                return;

            // The checks below are independent ifs, not else-ifs, so every decoder is tried; a
            // notification that several decoders accept raises each matching event in the order
            // written, and an event with no handlers is skipped by the null-conditional Invoke.
            if (notification.TryGetUiControlStateChangedV1Notification(out var typedNotification))
                ControlStateChangedReceived?.Invoke(this, typedNotification);

            if (notification.TryGetUiAccessoryStreamingVolumeControlStateChangedV1Notification(out var typedNotification1))
                AccessoryStreamingVolumeControlStateChangedReceived?.Invoke(this, typedNotification1);

            if (notification.TryGetUiAdaptiveTuningControlStateChangedV1Notification(out var typedNotification2))
                AdaptiveTuningControlStateChangedReceived?.Invoke(this, typedNotification2);

            // The V1 and V2 adaptive tuning forms each have their own decoder and their own event,
            // so a handler must be attached to the event that matches the form it expects.
            if (notification.TryGetUiAdaptiveTuningControlStateChangedV2Notification(out var typedNotification3))
                AdaptiveTuningControlStateChangedV2Received?.Invoke(this, typedNotification3);

            if (notification.TryGetUiAshaStreamingVolumeControlStateChangedV1Notification(out var typedNotification4))
                AshaStreamingVolumeControlStateChangedReceived?.Invoke(this, typedNotification4);

            if (notification.TryGetUiBalanceControlStateChangedV1Notification(out var typedNotification5))
                BalanceControlStateChangedReceived?.Invoke(this, typedNotification5);

            if (notification.TryGetUiEqualizerBassControlStateChangedV1Notification(out var typedNotification6))
                EqualizerBassControlStateChangedReceived?.Invoke(this, typedNotification6);

            if (notification.TryGetUiEqualizerMiddleControlStateChangedV1Notification(out var typedNotification7))
                EqualizerMiddleControlStateChangedReceived?.Invoke(this, typedNotification7);

            if (notification.TryGetUiEqualizerTrebleControlStateChangedV1Notification(out var typedNotification8))
                EqualizerTrebleControlStateChangedReceived?.Invoke(this, typedNotification8);

            if (notification.TryGetUiGassVolumeControlStateChangedV1Notification(out var typedNotification9))
                GassVolumeControlStateChangedReceived?.Invoke(this, typedNotification9);

            if (notification.TryGetUiIsoStreamingVolumeControlStateChangedV1Notification(out var typedNotification10))
                IsoStreamingVolumeControlStateChangedReceived?.Invoke(this, typedNotification10);

            if (notification.TryGetUiLeaStreamingVolumeControlStateChangedV1Notification(out var typedNotification11))
                LeaStreamingVolumeControlStateChangedReceived?.Invoke(this, typedNotification11);

            if (notification.TryGetUiLeAudioStreamingVolumeControlStateChangedV1Notification(out var typedNotification12))
                LeAudioStreamingVolumeControlStateChangedReceived?.Invoke(this, typedNotification12);

            if (notification.TryGetUiMemoryControlStateChangedV1Notification(out var typedNotification13))
                MemoryControlStateChangedReceived?.Invoke(this, typedNotification13);

            if (notification.TryGetUiMicrophoneVolumeControlStateChangedV1Notification(out var typedNotification14))
                MicrophoneVolumeControlStateChangedReceived?.Invoke(this, typedNotification14);

            if (notification.TryGetUiNoiseReductionControlStateChangedV1Notification(out var typedNotification15))
                NoiseReductionControlStateChangedReceived?.Invoke(this, typedNotification15);

            if (notification.TryGetUiPowerControlStateChangedV1Notification(out var typedNotification16))
                PowerControlStateChangedReceived?.Invoke(this, typedNotification16);

            if (notification.TryGetUiPvaControlStateChangedV1Notification(out var typedNotification17))
                PvaControlStateChangedReceived?.Invoke(this, typedNotification17);

            if (notification.TryGetUiSelfCheckControlStateChangedV1Notification(out var typedNotification18))
                SelfCheckControlStateChangedReceived?.Invoke(this, typedNotification18);

            if (notification.TryGetUiStreaming2ControlStateChangedV1Notification(out var typedNotification19))
                Streaming2ControlStateChangedReceived?.Invoke(this, typedNotification19);

            // The V1a form, the two V1b forms and the plain V1 form of streaming control each have
            // a separate decoder and event; which of them accepts a notification is decided inside
            // the decoders.
            if (notification.TryGetUiStreamingControlStateChangedV1aNotification(out var typedNotification20))
                StreamingControlStateChangedV1aReceived?.Invoke(this, typedNotification20);

            if (notification.TryGetUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification(out var typedNotification21))
                StreamingControlStateChangedV1bStreamingControlDeviceListReceived?.Invoke(this, typedNotification21);

            if (notification.TryGetUiStreamingControlStateChangedV1bStreamingControlNotification(out var typedNotification22))
                StreamingControlStateChangedV1bStreamingControlReceived?.Invoke(this, typedNotification22);

            if (notification.TryGetUiStreamingControlStateChangedV1Notification(out var typedNotification23))
                StreamingControlStateChangedReceived?.Invoke(this, typedNotification23);

            if (notification.TryGetUiStreamingEqualizerBassControlStateChangedV1Notification(out var typedNotification24))
                StreamingEqualizerBassControlStateChangedReceived?.Invoke(this, typedNotification24);

            if (notification.TryGetUiStreamingEqualizerMiddleControlStateChangedV1Notification(out var typedNotification25))
                StreamingEqualizerMiddleControlStateChangedReceived?.Invoke(this, typedNotification25);

            if (notification.TryGetUiStreamingEqualizerTrebleControlStateChangedV1Notification(out var typedNotification26))
                StreamingEqualizerTrebleControlStateChangedReceived?.Invoke(this, typedNotification26);

            if (notification.TryGetUiTinnitusVolumeControlStateChangedV1Notification(out var typedNotification27))
                TinnitusVolumeControlStateChangedReceived?.Invoke(this, typedNotification27);

            // Last decoder; a notification that passes both filters but that no decoder accepts
            // raises no event at all.
            if (notification.TryGetUiWindReductionControlStateChangedV1Notification(out var typedNotification28))
                WindReductionControlStateChangedReceived?.Invoke(this, typedNotification28);
        }

        /// <inheritdoc />
        public event EventHandler<IUiControlStateChangedV1Notification> ControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiAccessoryStreamingVolumeControlStateChangedV1Notification> AccessoryStreamingVolumeControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiAdaptiveTuningControlStateChangedV1Notification> AdaptiveTuningControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiAdaptiveTuningControlStateChangedV2Notification> AdaptiveTuningControlStateChangedV2Received;
        /// <inheritdoc />
        public event EventHandler<IUiAshaStreamingVolumeControlStateChangedV1Notification> AshaStreamingVolumeControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiBalanceControlStateChangedV1Notification> BalanceControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiEqualizerBassControlStateChangedV1Notification> EqualizerBassControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiEqualizerMiddleControlStateChangedV1Notification> EqualizerMiddleControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiEqualizerTrebleControlStateChangedV1Notification> EqualizerTrebleControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiGassVolumeControlStateChangedV1Notification> GassVolumeControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiIsoStreamingVolumeControlStateChangedV1Notification> IsoStreamingVolumeControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiLeaStreamingVolumeControlStateChangedV1Notification> LeaStreamingVolumeControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiLeAudioStreamingVolumeControlStateChangedV1Notification> LeAudioStreamingVolumeControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiMemoryControlStateChangedV1Notification> MemoryControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiMicrophoneVolumeControlStateChangedV1Notification> MicrophoneVolumeControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiNoiseReductionControlStateChangedV1Notification> NoiseReductionControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiPowerControlStateChangedV1Notification> PowerControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiPvaControlStateChangedV1Notification> PvaControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiSelfCheckControlStateChangedV1Notification> SelfCheckControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiStreaming2ControlStateChangedV1Notification> Streaming2ControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiStreamingControlStateChangedV1aNotification> StreamingControlStateChangedV1aReceived;
        /// <inheritdoc />
        public event EventHandler<IUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification> StreamingControlStateChangedV1bStreamingControlDeviceListReceived;
        /// <inheritdoc />
        public event EventHandler<IUiStreamingControlStateChangedV1bStreamingControlNotification> StreamingControlStateChangedV1bStreamingControlReceived;
        /// <inheritdoc />
        public event EventHandler<IUiStreamingControlStateChangedV1Notification> StreamingControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiStreamingEqualizerBassControlStateChangedV1Notification> StreamingEqualizerBassControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiStreamingEqualizerMiddleControlStateChangedV1Notification> StreamingEqualizerMiddleControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiStreamingEqualizerTrebleControlStateChangedV1Notification> StreamingEqualizerTrebleControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiTinnitusVolumeControlStateChangedV1Notification> TinnitusVolumeControlStateChangedReceived;
        /// <inheritdoc />
        public event EventHandler<IUiWindReductionControlStateChangedV1Notification> WindReductionControlStateChangedReceived;

        /// <inheritdoc />
        public int IncrementCount()
        {
            // This method takes no lock. The handler is attached only on the change from 0 to 1,
            // so a second call leaves a single attachment and each notification still raises its
            // events once.
            ++_numSubscriptions;

            if (_numSubscriptions == 1)
                _notifier.PiccoloEventReceived += OnEventReceived;

            // Returns the new count, for example 1 after the first call and 2 after the second.
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public int DecrementCount(out int previousCount)
        {
            // Captured before the decrement, so the caller gets both the old value through the out
            // parameter and the new value as the result.
            previousCount = _numSubscriptions;

            // Worked cases: from 2 the count becomes 1 and the handler stays. From 1 it becomes 0
            // and the handler is detached. From 0 it becomes -1, nothing is detached, and the
            // clamp below restores 0 while previousCount reports 0.
            --_numSubscriptions;
            if (_numSubscriptions == 0)
                _notifier.PiccoloEventReceived -= OnEventReceived;

            // The clamp stops an unmatched decrement from leaving the counter negative, so the
            // next IncrementCount still reaches 1 and attaches the handler again.
            _numSubscriptions = Math.Max(0, _numSubscriptions);
            return _numSubscriptions;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // With nothing counted, the handler is not attached and there is nothing to undo.
            if (_numSubscriptions <= 0)
                return;

            // Detaches and zeroes no matter how many subscriptions were counted; no unsubscribe
            // command is sent, only local state changes.
            _notifier.PiccoloEventReceived -= OnEventReceived;
            _numSubscriptions = 0;
        }

        /// <inheritdoc />
        public async Task SubscribeAsync()
        {
            // Request for the UI event group with subscribe set to true; this manager is its only
            // entry.
            var request = new EnsManagerSubscriptionRequest<UIGroupEventCode>(
                SubscribeEventGroupIds.UI,
                subscribe: true,
                _subscribeCommand, _logger);
            request.AddSubscription(this);

            // The request is built before the lock is taken; the lock is held until the method
            // returns, when disposing key releases it, so the commit cannot overlap another commit
            // made under the same lock.
            using var key = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <inheritdoc />
        public async Task UnsubscribeAsync()
        {
            // Same steps as SubscribeAsync with subscribe set to false; this method does not
            // itself change _numSubscriptions or the handler.
            var request = new EnsManagerSubscriptionRequest<UIGroupEventCode>(
                SubscribeEventGroupIds.UI,
                subscribe: false,
                _subscribeCommand, _logger);
            request.AddSubscription(this);

            using var key = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <inheritdoc />
        public UIGroupEventCode EventCode { get; }
    }
}
