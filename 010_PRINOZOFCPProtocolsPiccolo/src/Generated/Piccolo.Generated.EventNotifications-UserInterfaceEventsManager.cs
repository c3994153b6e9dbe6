/*
 * Groups the per-event managers of the UserInterface event group behind one object, creating each
 * one on first access and giving all of them the same command, notifier, lock and logger. Because
 * they share one AsyncLock, commits from the group-wide methods and from a child's own
 * SubscribeAsync or UnsubscribeAsync run one at a time. SubscribeManyAsync and
 * UnsubscribeManyAsync collect the selected children into a single request for the UI group and
 * commit it once under that lock. The All variants select all seven. ResetState affects only
 * children that already exist.
 */
using System.Threading.Tasks;
using Nito.AsyncEx;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implements the manager for safely subscribing/unsubscribing
    /// to/from the UserInterface event group
    /// (and the managed events that can be subscribed to therein)
    /// and managing the raising of managed events when messages arrive on the event notification connection.
    /// </summary>
    public class UserInterfaceEventsManager
        : IUserInterfaceEventsManager
    {
        /// <summary>
        /// Passed unchanged to every child this class creates, as are the notifier, lock and logger
        /// below.
        /// </summary>
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly IPiccoloEventNotificationServiceNotifier _notifier;
        /// <summary>
        /// The same lock object goes to each child, which is what makes group-wide commits and
        /// single-child commits wait for one another.
        /// </summary>
        private readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Each child field stays null until its property is first read; ResetState reads these
        /// fields directly, so it never creates a child.
        /// </summary>
        private UserInterfaceStatusChangedEventManager _userInterfaceStatusChangedEventManager;
        private UserInterfaceControlsChangedEventManager _userInterfaceControlsChangedEventManager;
        private UserInterfaceFeatureCompletedEventManager _userInterfaceFeatureCompletedEventManager;
        private UserInterfaceIndicatorCompletedEventManager _userInterfaceIndicatorCompletedEventManager;
        private UserInterfaceLocalUiEventEventManager _userInterfaceLocalUiEventEventManager;
        private UserInterfaceControlStateChangedEventManager _userInterfaceControlStateChangedEventManager;
        private UserInterfacePvaRequestTriggeredEventManager _userInterfacePvaRequestTriggeredEventManager;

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
        public UserInterfaceEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            // Unlike the other three arguments, the logger is stored without ThrowIfNull; every
            // use of _logger in this class goes through ?., so a null logger here only suppresses
            // these log lines.
            _logger = logger;
        }

        /// <inheritdoc />
        public void ResetState()
        {
            // The null-conditional calls skip children never created. Each existing child runs its
            // own ResetState; for UserInterfaceControlStateChangedEventManager that detaches its
            // handler and zeroes its count without sending any command.
            _userInterfaceStatusChangedEventManager?.ResetState();
            _userInterfaceControlsChangedEventManager?.ResetState();
            _userInterfaceFeatureCompletedEventManager?.ResetState();
            _userInterfaceIndicatorCompletedEventManager?.ResetState();
            _userInterfaceLocalUiEventEventManager?.ResetState();
            _userInterfaceControlStateChangedEventManager?.ResetState();
            _userInterfacePvaRequestTriggeredEventManager?.ResetState();
        }

        /// <inheritdoc />
        public async Task SubscribeManyAsync(
            bool statusChanged = false,
            bool controlsChanged = false,
            bool featureCompleted = false,
            bool indicatorCompleted = false,
            bool localUiEvent = false,
            bool controlStateChanged = false,
            bool pvaRequestTriggered = false)
        {
            // One request collects every selected child, so any mix of flags leads to at most one
            // commit.
            var request = new EnsManagerSubscriptionRequest<UIGroupEventCode>(SubscribeEventGroupIds.UI, subscribe: true, _subscribeCommand, _logger);

            // Reading StatusChanged here creates that child if needed, so selecting a manager also
            // instantiates it. For example, SubscribeManyAsync(statusChanged: true,
            // controlStateChanged: true) logs two lines, adds both children and commits once.
            if (statusChanged)
            {
                _logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}.");
                request.AddSubscription(StatusChanged);
            }

            if (controlsChanged)
            {
                _logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription(ControlsChanged);
            }

            if (featureCompleted)
            {
                _logger?.Info($"Requesting subscribe for {FeatureCompleted.EventCode}.");
                request.AddSubscription(FeatureCompleted);
            }

            if (indicatorCompleted)
            {
                _logger?.Info($"Requesting subscribe for {IndicatorCompleted.EventCode}.");
                request.AddSubscription(IndicatorCompleted);
            }

            if (localUiEvent)
            {
                _logger?.Info($"Requesting subscribe for {LocalUiEvent.EventCode}.");
                request.AddSubscription(LocalUiEvent);
            }

            if (controlStateChanged)
            {
                _logger?.Info($"Requesting subscribe for {ControlStateChanged.EventCode}.");
                request.AddSubscription(ControlStateChanged);
            }

            if (pvaRequestTriggered)
            {
                _logger?.Info($"Requesting subscribe for {PvaRequestTriggered.EventCode}.");
                request.AddSubscription(PvaRequestTriggered);
            }

            // When the request reports no entries, as with every flag left false, the method
            // returns without taking the lock or sending anything.
            if (!request.HasAny)
                return;

            // The lock is taken only after the request is assembled and is released when key is
            // disposed at the end of the method, so this commit cannot overlap a commit from any
            // child sharing the lock.
            using var key = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task SubscribeAllAsync() =>
            SubscribeManyAsync(
                statusChanged: true,
                controlsChanged: true,
                featureCompleted: true,
                indicatorCompleted: true,
                localUiEvent: true,
                controlStateChanged: true,
                pvaRequestTriggered: true);

        /// <inheritdoc />
        public async Task UnsubscribeManyAsync(
            bool statusChanged = false,
            bool controlsChanged = false,
            bool featureCompleted = false,
            bool indicatorCompleted = false,
            bool localUiEvent = false,
            bool controlStateChanged = false,
            bool pvaRequestTriggered = false)
        {
            // Mirror of SubscribeManyAsync with subscribe set to false. The same flags pick
            // children, and reading a property still creates a child that did not exist yet, even
            // though it is only being unsubscribed.
            var request = new EnsManagerSubscriptionRequest<UIGroupEventCode>(SubscribeEventGroupIds.UI, subscribe: false, _subscribeCommand, _logger);

            if (statusChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}.");
                request.AddSubscription(StatusChanged);
            }

            if (controlsChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}.");
                request.AddSubscription(ControlsChanged);
            }

            if (featureCompleted)
            {
                _logger?.Info($"Requesting unsubscribe for {FeatureCompleted.EventCode}.");
                request.AddSubscription(FeatureCompleted);
            }

            if (indicatorCompleted)
            {
                _logger?.Info($"Requesting unsubscribe for {IndicatorCompleted.EventCode}.");
                request.AddSubscription(IndicatorCompleted);
            }

            if (localUiEvent)
            {
                _logger?.Info($"Requesting unsubscribe for {LocalUiEvent.EventCode}.");
                request.AddSubscription(LocalUiEvent);
            }

            if (controlStateChanged)
            {
                _logger?.Info($"Requesting unsubscribe for {ControlStateChanged.EventCode}.");
                request.AddSubscription(ControlStateChanged);
            }

            if (pvaRequestTriggered)
            {
                _logger?.Info($"Requesting unsubscribe for {PvaRequestTriggered.EventCode}.");
                request.AddSubscription(PvaRequestTriggered);
            }

            // Same early return as in SubscribeManyAsync: with nothing selected, no lock is taken
            // and no command is sent.
            if (!request.HasAny)
                return;

            // Committed under the shared lock like the subscribe path, so a subscribe and an
            // unsubscribe made through this lock run one after the other.
            using var key = await _lock.LockAsync().ConfigureAwait(false);
            await request.CommitAsync().ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task UnsubscribeAllAsync() =>
            UnsubscribeManyAsync(
                statusChanged: true,
                controlsChanged: true,
                featureCompleted: true,
                indicatorCompleted: true,
                localUiEvent: true,
                controlStateChanged: true,
                pvaRequestTriggered: true);

        /// <inheritdoc />
        public IUserInterfaceStatusChangedEventManager StatusChanged =>
            _userInterfaceStatusChangedEventManager
            ?? (_userInterfaceStatusChangedEventManager =
                new UserInterfaceStatusChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <inheritdoc />
        public IUserInterfaceControlsChangedEventManager ControlsChanged =>
            _userInterfaceControlsChangedEventManager
            ?? (_userInterfaceControlsChangedEventManager =
                new UserInterfaceControlsChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <inheritdoc />
        public IUserInterfaceFeatureCompletedEventManager FeatureCompleted =>
            _userInterfaceFeatureCompletedEventManager
            ?? (_userInterfaceFeatureCompletedEventManager =
                new UserInterfaceFeatureCompletedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <inheritdoc />
        public IUserInterfaceIndicatorCompletedEventManager IndicatorCompleted =>
            _userInterfaceIndicatorCompletedEventManager
            ?? (_userInterfaceIndicatorCompletedEventManager =
                new UserInterfaceIndicatorCompletedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <inheritdoc />
        public IUserInterfaceLocalUiEventEventManager LocalUiEvent =>
            _userInterfaceLocalUiEventEventManager
            ?? (_userInterfaceLocalUiEventEventManager =
                new UserInterfaceLocalUiEventEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <inheritdoc />
        public IUserInterfaceControlStateChangedEventManager ControlStateChanged =>
            _userInterfaceControlStateChangedEventManager
            ?? (_userInterfaceControlStateChangedEventManager =
                new UserInterfaceControlStateChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));

        /// <inheritdoc />
        public IUserInterfacePvaRequestTriggeredEventManager PvaRequestTriggered =>
            _userInterfacePvaRequestTriggeredEventManager
            ?? (_userInterfacePvaRequestTriggeredEventManager =
                new UserInterfacePvaRequestTriggeredEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
