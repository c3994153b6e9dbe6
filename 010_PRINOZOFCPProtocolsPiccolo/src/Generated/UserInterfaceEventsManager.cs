/*
 * Holds the user-interface group's seven event managers: UI change, single and double tap, button
 * event, button sequence, incoming user attributes and speech request. Each is constructed the
 * first time its property is read, from the subscribe command, notifier, AsyncLock and logger the
 * constructor stored, so every child shares the same command, notifier and lock. ResetState
 * forwards a reset to the children that exist, and EnsSubscriptionManager exposes this object as
 * UserInterface and routes the UI group id to it.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class UserInterfaceEventsManager : IUserInterfaceEventsManager
    {
        /// <summary>
        /// The four dependencies are only passed on to children; this class calls none of them.
        /// </summary>
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        /// <summary>
        /// The caller's lock instance, kept so all seven children receive the same one.
        /// </summary>
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Seven backing fields; each stays null until its property is read, and that null is what
        /// ResetState checks.
        /// </summary>
        UserInterfaceUiChangedEventManager _userInterfaceUiChangedEventManager;
        UserInterfaceTapOccurredEventManager _userInterfaceTapOccurredEventManager;
        UserInterfaceDoubleTapOccurredEventManager _userInterfaceDoubleTapOccurredEventManager;
        UserInterfaceButtonEventOccurredEventManager _userInterfaceButtonEventOccurredEventManager;
        UserInterfaceButtonSequenceOccurredEventManager _userInterfaceButtonSequenceOccurredEventManager;
        UserInterfaceIncomingUserAttributesEventManager _userInterfaceIncomingUserAttributesEventManager;
        UserInterfaceSpeechRequestEventManager _userInterfaceSpeechRequestEventManager;
        public UserInterfaceEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            // Checks run in parameter order, so with several null arguments the error names
            // subscribeCommand first; the logger is stored unchecked.
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            _logger = logger;
        }

        /// <summary>
        /// Takes no lock itself; EnsSubscriptionManager calls it from inside its own locked reset,
        /// so in that case the seven resets below run under the shared lock.
        /// </summary>
        public void ResetState()
        {
            _userInterfaceUiChangedEventManager?.ResetState();
            _userInterfaceTapOccurredEventManager?.ResetState();
            _userInterfaceDoubleTapOccurredEventManager?.ResetState();
            _userInterfaceButtonEventOccurredEventManager?.ResetState();
            _userInterfaceButtonSequenceOccurredEventManager?.ResetState();
            _userInterfaceIncomingUserAttributesEventManager?.ResetState();
            _userInterfaceSpeechRequestEventManager?.ResetState();
        }

        /// <summary>
        /// Reading UiChanged the first time constructs UserInterfaceUiChangedEventManager and
        /// stores it; every property below repeats this pattern with its own field and type.
        /// </summary>
        public IUserInterfaceUiChangedEventManager UiChanged =>
            ThreadSafe.LazyInit(ref _userInterfaceUiChangedEventManager, () => new UserInterfaceUiChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IUserInterfaceTapOccurredEventManager TapOccurred =>
            ThreadSafe.LazyInit(ref _userInterfaceTapOccurredEventManager, () => new UserInterfaceTapOccurredEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IUserInterfaceDoubleTapOccurredEventManager DoubleTapOccurred =>
            ThreadSafe.LazyInit(ref _userInterfaceDoubleTapOccurredEventManager, () => new UserInterfaceDoubleTapOccurredEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IUserInterfaceButtonEventOccurredEventManager ButtonEventOccurred =>
            ThreadSafe.LazyInit(ref _userInterfaceButtonEventOccurredEventManager, () => new UserInterfaceButtonEventOccurredEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IUserInterfaceButtonSequenceOccurredEventManager ButtonSequenceOccurred =>
            ThreadSafe.LazyInit(ref _userInterfaceButtonSequenceOccurredEventManager, () => new UserInterfaceButtonSequenceOccurredEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IUserInterfaceIncomingUserAttributesEventManager IncomingUserAttributes =>
            ThreadSafe.LazyInit(ref _userInterfaceIncomingUserAttributesEventManager, () => new UserInterfaceIncomingUserAttributesEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IUserInterfaceSpeechRequestEventManager SpeechRequest =>
            ThreadSafe.LazyInit(ref _userInterfaceSpeechRequestEventManager, () => new UserInterfaceSpeechRequestEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
