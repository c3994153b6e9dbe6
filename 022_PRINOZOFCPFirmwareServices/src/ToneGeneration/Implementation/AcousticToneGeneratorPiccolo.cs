/*
 * Drives tones on a Piccolo-protocol device through start and stop tone commands, negating the
 * translated digital level and bounding it with LimitByBounds at 1 and 95. Timed tones are tracked
 * with a task completion source that audio status notifications complete. PlayToneAsync attaches a
 * handler, subscribes, sends the command and waits for the handler to see a tone begin and then
 * end. Its finally block then detaches the handler and unsubscribes. The completion source and the
 * tone-seen flag are the state shared between PlayToneAsync and the handler, and a non-null source
 * means a timed tone is still being awaited.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class AcousticToneGeneratorPiccolo : AcousticToneGeneratorBase
    {
        private readonly IAudStartToneV1aCommand _startToneCommand;
        private readonly IAudStopToneV1Command _stopToneCommand;
        private readonly IAudioStatusChangedEventManager _audioStatusChangedEventManager;
        /// <summary>
        /// Non-null only while PlayToneAsync waits for a timed tone to end; the event handler
        /// completes it, and the finally block clears it.
        /// </summary>
        private TaskCompletionSource<object> _tonePlayingTaskSource;
        /// <summary>
        /// Set once a notification reports a tone in progress, so that a later not-in-progress
        /// notification counts as the end of this tone rather than a state from before it began.
        /// </summary>
        private bool _tonePlayingNotificationReceived;

        public AcousticToneGeneratorPiccolo(
            IAudStartToneV1aCommand startToneCommand,
            IAudStopToneV1Command stopToneCommand,
            IAudioStatusChangedEventManager audioStatusChangedEventManager,
            ICategorizedLogger logger) : base(logger)
        {
            _startToneCommand = startToneCommand;
            _stopToneCommand = stopToneCommand;
            _audioStatusChangedEventManager = audioStatusChangedEventManager;
        }

        public override async Task StartToneAsync(int frequency, double acousticLevel)
        {
            Logger.Info("Playing tone at {0}Hz, {1}dB", frequency, acousticLevel);
            await _startToneCommand.StartToneAsync(frequency, ConvertAcousticToDigitalForStartToneCommand(frequency, acousticLevel)).ConfigureAwait(false);
        }

        public override async Task PlayToneAsync(int frequency, double acousticLevel, TimeSpan duration)
        {
            // A second timed tone requested while one is still awaited is dropped without an error
            // or a log line.
            if (_tonePlayingTaskSource != null)
            {
                return;
            }
            Logger.Info("Playing tone at {0}Hz, {1}dB. Tone duration is {2}.", frequency, acousticLevel, duration);
            // Reset before subscribing, so that a flag left from an earlier tone cannot make this
            // tone's first idle notification look like its end.
            _tonePlayingNotificationReceived = false;
            try
            {
                if (_tonePlayingTaskSource == null)
                {
                    // We need to ensure continuation of this task does not run in the 'main' event handling thread. We need that thread to be free for ongoing events to be received.
                    _tonePlayingTaskSource = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
                // The handler is attached before the subscription and the play command, so no
                // status change caused by this tone is missed.
                _audioStatusChangedEventManager.StatusChangedReceived += PiccoloEventNotifier_PiccoloEventReceived;
                await _audioStatusChangedEventManager.SubscribeAsync().ConfigureAwait(false);
                await _startToneCommand.PlayToneAsync(frequency, ConvertAcousticToDigitalForStartToneCommand(frequency, acousticLevel), duration).ConfigureAwait(false);
                // Waits for the handler to complete the source, allowing the tone duration plus
                // two seconds; for example, a 3-second tone is given 5 seconds.
                await _tonePlayingTaskSource.Task.WithTimeout(duration + TimeSpan.FromSeconds(2)).ConfigureAwait(false);
            }
            finally
            {
                // Runs after success, timeout or failure, so the handler and subscription do not
                // outlive the call. An unsubscribe failure is only logged, so it cannot replace an
                // exception already thrown by the try block.
                _audioStatusChangedEventManager.StatusChangedReceived -= PiccoloEventNotifier_PiccoloEventReceived;
                try
                {
                    await _audioStatusChangedEventManager.UnsubscribeAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Logger.Info("Exception occurred when unsubscribing from AudioStatusChanged", e);
                }
                // Clearing the source lets the next PlayToneAsync proceed, and it makes the
                // handler ignore any later notifications.
                _tonePlayingTaskSource = null;
            }
        }

        public override Task<bool> PlayToneAndWaitTillCompleteAsync(int frequency, double acousticLevel)
        {
            throw new NotImplementedException();
        }

        public override async Task StartRepeatingToneAsync(int frequency, double acousticLevel, TimeSpan toneDuration, TimeSpan silenceDuration)
        {
            Logger.Info("Playing repeating tone at {0}Hz, {1}dB. Tone duration is {2}, silence duration is {3}.", frequency, acousticLevel, toneDuration, silenceDuration);
            await _startToneCommand.StartRepeatingToneAsync(frequency, ConvertAcousticToDigitalForStartToneCommand(frequency, acousticLevel), toneDuration, silenceDuration).ConfigureAwait(false);
        }

        public override Task StartRepeatingToneAsync(int frequency, double acousticLevel, TimeSpan toneDuration, TimeSpan silenceDuration, int repeatCount)
        {
            return Task.FromException(new NotImplementedException());
        }

        public override async Task StopToneAsync()
        {
            Logger.Info("Stopping tone.");
            await _stopToneCommand.StopToneAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The translator's digital level is negated, converted to an int by rounding to nearest
        /// with ties to even, and then passed through LimitByBounds with 1 and 95. For example, a
        /// digital level of -20.6 becomes 21 before bounding.
        /// </summary>
        private int ConvertAcousticToDigitalForStartToneCommand(int frequency, double acousticLevel)
        {
            return Convert.ToInt32(-1 * ConvertAcousticToDigital(frequency, acousticLevel)).LimitByBounds(1, 95);
        }

        private void PiccoloEventNotifier_PiccoloEventReceived(object sender, IAudStatusChangedV1Notification e)
        {
            if (_tonePlayingTaskSource == null)
            {
                return; // This is the case where a normal manually started tone was stopped by a user, rather than expiring normally
            }
            // Completion needs two notifications: one with a tone in progress sets the flag, and
            // only a later one without a tone completes the source. For the sequence idle,
            // playing, idle, the first idle is ignored. TrySetResult lets repeated end
            // notifications pass harmlessly.
            if (_tonePlayingNotificationReceived && !e.ToneInProgress)
            {
                _tonePlayingTaskSource.TrySetResult(true);
            }
            else if (e.ToneInProgress)
            {
                _tonePlayingNotificationReceived = true;
            }
        }
    }
}
