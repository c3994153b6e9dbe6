/*
 * Plays tones on an SSI-protocol device in two ways. Continuous and timed tones use plain start
 * and stop tone commands. Single and repeating tones use the demo indicator, whose tone parameters
 * are rewritten and committed to the device before it is played. Two flags record a continuous
 * tone or an endlessly repeating indicator that is still running. CanStartTone refuses new tones
 * while either flag is set or while the refreshed busy status reports busy, and StopToneAsync uses
 * the flags to choose which stop commands to send.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using CYNORIA.FenleRel;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation
{
    public class AcousticToneGeneratorSsi : AcousticToneGeneratorBase
    {
        /// <summary>
        /// Set after a continuous tone starts and cleared by StopToneAsync; timed tones from
        /// PlayToneAsync stop themselves and never set it.
        /// </summary>
        private bool _isToneInProgress;
        /// <summary>
        /// Set only for indicator playback started with a repeat count of zero, which StopToneAsync
        /// has to end explicitly.
        /// </summary>
        private bool _isRepeatingToneInProgress;
        private const int ToneEnvelopeIndexToPlay = 31;
        private const int MultiToneFrequencyIndex = 180;

        [NeedsDependency]
        private readonly IStopToneCommand _stopCommand;

        [NeedsDependency]
        private readonly IStartToneCommand _startCommand;

        [NeedsDependency]
        private readonly IPlayIndicatorCommand _playIndicatorCommand;

        /// <summary>
        /// Optional, like the stop tone sequence command below; StopToneAsync uses this one only
        /// when that command is absent.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IStopIndicatorCommand _stopIndicatorCommand;

        [NeedsDependency(Required = false)]
        private readonly IStopToneSequenceCommand _stopToneSequenceCommand;

        [NeedsDependency]
        private readonly IBusyStatus _busyStatus;
        
        [NeedsDependency]
        private readonly IRefreshStatusCommand _refreshStatusCommand;

        [NeedsDependency]
        private readonly ParameterSerializerFactory _serializationMode;

        [NeedsDependency]
        private readonly IDigitalParameterAccess _parameterAccess;

        /// <summary>
        /// None of the NeedsDependency fields are assigned here; only the logger is passed in.
        /// </summary>
        public AcousticToneGeneratorSsi(ICategorizedLogger logger) : base(logger)
        {
        }

        public override async Task StartToneAsync(int frequency, double acousticLevel)
        {
            if (!await CanStartTone().ConfigureAwait(false))
            {
                Logger.Info("Device busy - Couldn't play continuous tone at frequency {0}Hz, {1}dB", frequency, acousticLevel);
                return;
            }

            // The start tone command takes a byte level, so the translated digital level is
            // negated and kept between 1 and 95 first.
            var digitalLevel = ConvertAcousticToDigitalForStartToneCommand(frequency, acousticLevel);
            Logger.Info("Playing continuous tone at {0}Hz, Acoustic Level: {1}dB, Digital Level: {2}db", frequency, acousticLevel, digitalLevel);
            await _startCommand.StartToneAsync((short)frequency, digitalLevel).ConfigureAwait(false);
            // The flag is set only after the command completes, so a command that throws leaves
            // the generator free for another attempt.
            _isToneInProgress = true;
        }

        public override async Task PlayToneAsync(int frequency, double acousticLevel, TimeSpan duration)
        {
            if (!await CanStartTone().ConfigureAwait(false))
            {
                Logger.Info("Device busy - Couldn't play tone at frequency {0}Hz, {1}dB", frequency, acousticLevel);
                return;
            }

            var digitalLevel = ConvertAcousticToDigitalForStartToneCommand(frequency, acousticLevel);
            Logger.Info("Playing repeating tone at {0}Hz, Acoustic Level: {1}dB, Digital Level: {2}db. Tone duration is {3}.", frequency, acousticLevel, digitalLevel, duration);
            await _startCommand.StartToneAsync((short)frequency, digitalLevel).ConfigureAwait(false);
            // The call returns only after the delay and the stop command, so no flag is needed and
            // StopToneAsync sends nothing for this tone.
            await Task.Delay(duration).ConfigureAwait(false);
            await _stopCommand.StopToneAsync().ConfigureAwait(false);
        }

        public override async Task<bool> PlayToneAndWaitTillCompleteAsync(int frequency, double acousticLevel)
        {
            if (!await CanStartTone().ConfigureAwait(false))
            {
                Logger.Info("Device busy - Couldn't play single tone at frequency {0}Hz, {1}dB", frequency, acousticLevel);
                return false;
            }

            // Unlike the start tone path, the digital level is used as translated, with no
            // negation or bounds, because it goes into the demo indicator parameters.
            var digitalLevel = ConvertAcousticToDigital(frequency, acousticLevel);
            Logger.Info("Playing single tone at frequency {0}Hz, Acoustic Level: {1}dB, Digital Level: {2}db.", frequency, acousticLevel, digitalLevel);
            // Zero silence and zero repeats are written before PlayIndicator is called. The method
            // returns true as soon as that call returns, and returns false only when CanStartTone
            // refuses.
            await SetDemoIndicatorParametersAsync(frequency, digitalLevel, TimeSpan.FromSeconds(0), 0).ConfigureAwait(false);
            _playIndicatorCommand.PlayIndicator(Indicator.Demo);
            return true;
        }

        public override async Task StartRepeatingToneAsync(int frequency, double acousticLevel, TimeSpan toneDuration, TimeSpan silenceDuration)
        {
            // Passes a repeat count of zero, which the five-argument overload records as a
            // repeating tone that only StopToneAsync ends.
            await StartRepeatingToneAsync(frequency, acousticLevel, toneDuration, silenceDuration, 0).ConfigureAwait(false);
        }

        public override async Task StartRepeatingToneAsync(int frequency, double acousticLevel, TimeSpan toneDuration, TimeSpan silenceDuration, int repeatCount)
        {
            if (!await CanStartTone().ConfigureAwait(false))
            {
                Logger.Info("Device busy - Couldn't play repeating tone at {0}Hz, Acoustic Level: {1}dB, Tone duration {2} seconds, silence duration {3} seconds. Repeat count {4}.", frequency, acousticLevel, toneDuration.TotalSeconds, silenceDuration.TotalSeconds, repeatCount);
                return;
            }

            var digitalLevel = ConvertAcousticToDigital(frequency, acousticLevel);
            Logger.Info("Playing repeating tone at {0}Hz, Acoustic Level: {1}dB, Digital Level: {2}db. Tone duration {3} seconds, silence duration {4} seconds. Repeat count {5}.", frequency, acousticLevel, digitalLevel, toneDuration.TotalSeconds, silenceDuration.TotalSeconds, repeatCount);
            await SetDemoIndicatorParametersAsync(frequency, digitalLevel, silenceDuration, repeatCount).ConfigureAwait(false);
            await _playIndicatorCommand.StartPlayingIndicatorAsync(Indicator.Demo, repeatCount).ConfigureAwait(false);
            // With a nonzero repeat count no flag is set, so StopToneAsync sends no stop for that
            // playback.
            if (repeatCount == 0)
            {
                _isRepeatingToneInProgress = true;
            }
        }

        /// <summary>
        /// Each flag is handled on its own and cleared only after its stop command completes. With
        /// neither flag set, nothing is sent to the device.
        /// </summary>
        public override async Task StopToneAsync()
        {
            Logger.Info("Stopping tone.");
            if (_isToneInProgress)
            {
                await _stopCommand.StopToneAsync().ConfigureAwait(false);
                _isToneInProgress = false;
            }
            if (_isRepeatingToneInProgress)
            {
                // The stop tone sequence command is preferred when present; otherwise the
                // indicator is stopped with the stop indicator command.
                if (_stopToneSequenceCommand != null)
                {
                    await _stopToneSequenceCommand.StopToneAsync().ConfigureAwait(false);
                }
                else
                {
                    await _stopIndicatorCommand.StopIndicatorAsync().ConfigureAwait(false);
                }
                _isRepeatingToneInProgress = false;
            }
        }

        /// <summary>
        /// The local flags are checked first, without any device traffic. Only when both the
        /// refresh command and the busy status exist is the status refreshed before IsBusy is read;
        /// without them the tone is allowed.
        /// </summary>
        private async Task<bool> CanStartTone()
        {
            if (_isToneInProgress || _isRepeatingToneInProgress)
            {
                return false;
            }
            if (_refreshStatusCommand != null && _busyStatus != null)
            {
                await _refreshStatusCommand.RefreshStatusAsync().ConfigureAwait(false);
                return !_busyStatus.IsBusy;
            }
            return true;
        }

        /// <summary>
        /// Reads the current DemoIndicatorToneParametersV2 from the device parameters and overrides
        /// the fields that make the indicator a plain tone with no pre or post cue. It then
        /// serializes the result back to digital values, writes them locally and commits them, so
        /// the indicator played next uses this tone. The frequency becomes a one-element MultiTone
        /// with fixed frequency and envelope indices; for example, 1000 Hz at level -20 gives a
        /// MultiTone of {1000.0} at -20.
        /// </summary>
        private async Task SetDemoIndicatorParametersAsync(int frequency, double digitalLevel, TimeSpan silenceDuration, int repeatCount)
        {
            var demoIndicatorToneParameters = await _serializationMode.DeserializeFromParameterAccessAsync<DemoIndicatorToneParametersV2>(_parameterAccess).ConfigureAwait(false);
            demoIndicatorToneParameters.IsEnabled = true;
            demoIndicatorToneParameters.IsPostCueEnabled = false;
            demoIndicatorToneParameters.IsPreCueEnabled = false;
            demoIndicatorToneParameters.RepeatCount = repeatCount;
            demoIndicatorToneParameters.RepeatDelayInSeconds = silenceDuration.TotalSeconds;
            demoIndicatorToneParameters.Tone = new MultiTone(new[] {(double)frequency}, digitalLevel, MultiToneFrequencyIndex, ToneEnvelopeIndexToPlay);
            demoIndicatorToneParameters.IsPlayAsToneEnabled = true;
            var digitalValues = new DigitalInstrumentValues(_serializationMode.ParameterSerializerFor<DemoIndicatorToneParametersV2>().GetParameterValues(demoIndicatorToneParameters));
            _parameterAccess.WriteValues(digitalValues, MirroredParameterOption.MirroredParameterToWriteLocally, false);
            await _parameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }

        /// <summary>
        /// Negates the digital level, keeps it between 1 and 95, and rounds it to a byte with ties
        /// to even. For example, -20.4 gives 20, -0.3 gives 1 and -120 gives 95.
        /// </summary>
        private byte ConvertAcousticToDigitalForStartToneCommand(int frequency, double acousticLevel)
        {
            return Convert.ToByte(Math.Min(Math.Max(-1 * ConvertAcousticToDigital(frequency, acousticLevel), 1d), 95d));
        }
    }
}
