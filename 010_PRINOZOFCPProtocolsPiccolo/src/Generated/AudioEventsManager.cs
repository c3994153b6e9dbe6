/*
 * Holds the audio group's two event managers and builds each on demand from the four dependencies
 * passed to the constructor. The lock is supplied by the caller rather than created here, so both
 * children share whatever instance the parent owns, and ResetState forwards to a child only after
 * its property has been read once.
 */
using Nito.AsyncEx;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class AudioEventsManager : IAudioEventsManager
    {
        readonly IEnsSubscribeV1Command _subscribeCommand;
        readonly IPiccoloEventNotificationServiceNotifier _notifier;
        readonly AsyncLock _lock;
        private readonly ICategorizedLogger _logger;
        AudioAudioContextChangedEventManager _audioAudioContextChangedEventManager;
        AudioIncomingUserAttributeEventManager _audioIncomingUserAttributeEventManager;
        public AudioEventsManager(
            IEnsSubscribeV1Command subscribeCommand,
            IPiccoloEventNotificationServiceNotifier notifier,
            AsyncLock asyncLock,
            ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand.ThrowIfNull(nameof(subscribeCommand));
            _notifier = notifier.ThrowIfNull(nameof(notifier));
            _lock = asyncLock.ThrowIfNull(nameof(asyncLock));
            // Only the logger skips ThrowIfNull, so a null logger is stored and handed to each
            // child unchanged.
            _logger = logger;
        }

        public void ResetState()
        {
            _audioAudioContextChangedEventManager?.ResetState();
            _audioIncomingUserAttributeEventManager?.ResetState();
        }

        /// <summary>
        /// The property name drops the Audio prefix that the child type and its field carry.
        /// </summary>
        public IAudioAudioContextChangedEventManager AudioContextChanged =>
            ThreadSafe.LazyInit(ref _audioAudioContextChangedEventManager, () => new AudioAudioContextChangedEventManager(_subscribeCommand, _notifier, _lock, _logger));
        public IAudioIncomingUserAttributeEventManager IncomingUserAttribute =>
            ThreadSafe.LazyInit(ref _audioIncomingUserAttributeEventManager, () => new AudioIncomingUserAttributeEventManager(_subscribeCommand, _notifier, _lock, _logger));
    }
}
