/*
 * Drives tone presentation on hearing aids through the communications manager's task runner and
 * reports progress through events. Each single-tone call converts the requested level, records
 * side, frequency and level under _dataLock, and then runs a start, play or stop task.
 * StopToneAsync reuses the recorded values. A sequence plays each frequency/level pair with
 * PlayToneAsync and pauses one tone duration between tones on a cancellable delay.
 * _isSequencePlayingCancellationTokenSource both marks a running sequence and lets StopTones end
 * it. Each communication failure, whether thrown or left on the task, is raised as
 * CommunicationFailureOccurred and returned as false instead of an exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;

namespace ProFit.Framework.Communications.Audiometer
{
    public class Audiometer : IAudiometer
    {
        private readonly ICommunicationsManager _communicationsManager;
        /// <summary>
        /// Guards the recorded tone fields and the sequence cancellation source, which StopTones
        /// and Dispose touch from outside the running sequence.
        /// </summary>
        private readonly object _dataLock = new object();
        /// <summary>
        /// Values from the latest start or play call, read back by StopToneAsync to stop and report
        /// that tone.
        /// </summary>
        private int _frequency;
        private double _level;
        private Side _side;
        /// <summary>
        /// Non-null while a sequence is running; StartPlayingTonesAsync refuses to begin a second
        /// sequence while it is set.
        /// </summary>
        private CancellationTokenSource? _isSequencePlayingCancellationTokenSource;
        private bool _isDisposed;
        private const int SequenceTonePlay = 192;

        /// <inheritdoc />
        public event CommunicationFailureEventHandler? CommunicationFailureOccurred;
        private void OnCommunicationFailureOccurred(Side side, Exception exc)
        {
            this.CommunicationFailureOccurred?.Invoke(
                this,
                new CommunicationFailureEventArgs(side, exc));
        }

        /// <inheritdoc />
        public event TonePresentationEventHandler? TonesStarting;
        private void OnTonesStarting(Side side)
        {
            this.TonesStarting?.Invoke(
                this,
                new TonePresentationEventArgs(side));
        }

        /// <inheritdoc />
        public event TonePresentationEventHandler? TonesFinished;
        private void OnTonesFinished(Side side)
        {
            this.TonesFinished?.Invoke(
                this,
                new TonePresentationEventArgs(side));
        }

        /// <inheritdoc />
        public event SingleTonePresentationEventHandler? ToneStarting;
        private void OnToneStarting(Side side, int frequency, double level)
        {
            this.ToneStarting?.Invoke(
                this,
                new SingleTonePresentationEventArgs(side, frequency, level));
        }

        /// <inheritdoc />
        public event SingleTonePresentationEventHandler? ToneFinished;
        private void OnToneFinished(Side side, int frequency, double level)
        {
            this.ToneFinished?.Invoke(
                this,
                new SingleTonePresentationEventArgs(side, frequency, level));
        }

        public Audiometer(ICommunicationsManager communicationsManager)
        {
            this._communicationsManager = communicationsManager;
        }

        /// <inheritdoc />
        public bool Simulated { get; set; }

        /// <inheritdoc />
        public bool IsHearingAidAttachedWhichGeneratesTones(Side side)
        {
            // Side.None, a missing communications manager or a disconnected instrument each answer
            // false without contacting the device.
            if (side == Side.None)
            {
                return false;
            }

            if (this._communicationsManager == null)
            {
                return false;
            }

            bool isInstrumentAttachedAndSupportsTones = false;
            if (this._communicationsManager.GetLastInstrumentConnectionStatus(side))
            {
                // Errors while reading the device model or checking its support are raised as
                // communication failures and leave the answer false.
                try
                {
                    isInstrumentAttachedAndSupportsTones = TaskStartAcousticTone.IsDeviceModelSupported(
                        this._communicationsManager.GetDeviceModel(side));
                }
                catch (Exception e)
                {
                    this.OnCommunicationFailureOccurred(
                        side,
                        e);
                }
            }

            return isInstrumentAttachedAndSupportsTones;
        }

        /// <inheritdoc />
        public async Task<bool> StartPlayingToneAsync(Side side, int frequency, double level, bool pulse, AudiometerLevelUnit levelUnit)
        {
            lock (this._dataLock)
            {
                // Levels in EarLeveldB go to the device unchanged; any other unit is converted
                // with GetLevelIn2ccSpl, so these calls always reach its hearing-loss branch.
                level = levelUnit == AudiometerLevelUnit.EarLeveldB ? level : GetLevelIn2ccSpl(side, frequency, level, this._communicationsManager, levelUnit);
                this._side = side;
                this._frequency = frequency;
                this._level = level;
            }

            bool success =
                await this.RunCommunicationTaskAsync(
                    new TaskStartAcousticTone(
                        side,
                        frequency,
                        level,
                        pulse),
                    side);
            // ToneStarting is raised only after the device accepted the start task; in simulated
            // mode the task is skipped, so the call returns false with no event.
            if (success)
            {
                this.OnToneStarting(
                    side,
                    frequency,
                    level);
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public async Task<bool> PlayToneAsync(Side side, int frequency, double level, TimeSpan duration, AudiometerLevelUnit levelUnit)
        {
            lock (this._dataLock)
            {
                level = levelUnit == AudiometerLevelUnit.EarLeveldB ? level : GetLevelIn2ccSpl(side, frequency, level, this._communicationsManager, levelUnit);
                this._side = side;
                this._frequency = frequency;
                this._level = level;
            }

            try
            {
                // Unlike StartPlayingToneAsync, ToneStarting is raised before the task runs, and
                // the finally block raises ToneFinished even when the task fails or is simulated,
                // so listeners get a matched pair.
                this.OnToneStarting(
                    side,
                    frequency,
                    level);
                // The task runs with CancellationToken.None inside RunCommunicationTaskAsync, so
                // StopTones cannot cut a playing tone short; a sequence stops only at its next
                // check.
                return await this.RunCommunicationTaskAsync(
                    new TaskPlayAcousticTone(
                        side,
                        frequency,
                        level,
                        duration),
                    side);
            }
            finally
            {
                this.OnToneFinished(
                    side,
                    frequency,
                    level);
            }
        }

        /// <inheritdoc />
        public async Task StopToneAsync()
        {
            // Uses the side recorded by the last start or play call; nothing is sent when it is
            // Side.None.
            if (this._side == Side.None)
            {
                return;
            }

            await this.RunCommunicationTaskAsync(
                new TaskStopAcousticTone(this._side),
                this._side);
            // ToneFinished follows even when the stop task failed; the failure itself has already
            // been raised by RunCommunicationTaskAsync.
            this.OnToneFinished(
                this._side,
                this._frequency,
                this._level);
        }

        /// <inheritdoc />
        public async Task<bool> StartPlayingTonesAsync(Side side, int[] frequencies, double[] levels, SweepSpeed sweepSpeed, AudiometerLevelUnit audiometerLevelUnit)
        {
            // Returns false at once when another sequence is still running.
            if (this._isSequencePlayingCancellationTokenSource != null)
            {
                return false;
            }

            bool result = true;
            try
            {
                lock (this._dataLock)
                {
                    this._isSequencePlayingCancellationTokenSource = new CancellationTokenSource();
                }

                this.OnTonesStarting(side);
                TimeSpan toneDuration = sweepSpeed.ToTimeSpan();
                // Pairs are taken up to the shorter array, so three frequencies with two levels
                // play two tones; empty arrays play none and return true after TonesStarting and
                // TonesFinished.
                for (int i = 0; i < Math.Min(frequencies.Length, levels.Length); i++)
                {
                    // A pause of one tone duration separates tones but none follows the last:
                    // three tones at SweepSpeed.Medium take 3 × 600 ms of tone plus 2 × 600 ms of
                    // pause, about 3000 ms.
                    bool isLastIteration = i == Math.Min(frequencies.Length, levels.Length) - 1;
                    // The &= keeps playing after a failed tone but makes the whole sequence report
                    // false.
                    result &= await this.PlayToneAsync(
                        side,
                        frequencies[i],
                        levels[i],
                        toneDuration,
                        audiometerLevelUnit);
                    // The != false test also ends the loop when the source is null, not only when
                    // StopTones cancelled it.
                    if (this._isSequencePlayingCancellationTokenSource?.IsCancellationRequested != false)
                    {
                        break;
                    }

                    if (!isLastIteration)
                    {
                        // The wait's own result is ignored; cancellation is read from the token
                        // again right after.
                        await this.WaitWhileSequencePlayingAsync(toneDuration);
                        if (this._isSequencePlayingCancellationTokenSource?.IsCancellationRequested != false)
                        {
                            break;
                        }
                    }
                }

                // TonesFinished is skipped if an exception escapes the loop, while the finally
                // block still clears the source so a new sequence can start.
                this.OnTonesFinished(side);
            }
            finally
            {
                lock (this._dataLock)
                {
                    this._isSequencePlayingCancellationTokenSource?.Dispose();
                    this._isSequencePlayingCancellationTokenSource = null;
                }
            }

            return result;
        }

        /// <inheritdoc />
        public void StopTones()
        {
            lock (this._dataLock)
            {
                // Only requests cancellation; the running StartPlayingTonesAsync notices it after
                // the current tone or during the pause and disposes the source itself.
                this._isSequencePlayingCancellationTokenSource?.Cancel();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calls after the first do nothing; disposal only releases the sequence cancellation
        /// source and sends no stop task.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (this._isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                lock (this._dataLock)
                {
                    this._isSequencePlayingCancellationTokenSource?.Dispose();
                    this._isSequencePlayingCancellationTokenSource = null;
                }
            }

            this._isDisposed = true;
        }

        /// <summary>
        /// Converts a level to 2cc coupler SPL using the conversion components of the virtual
        /// hearing aid taken from the side's device model.
        /// </summary>
        public static double GetLevelIn2ccSpl(
            Side side,
            int frequency,
            double levelInRealEar,
            ICommunicationsManager communicationsManager,
            AudiometerLevelUnit audiometerLevelUnit)
        {
            IVirtualHearingAid demoHearingAid = communicationsManager.GetDeviceModel(side).VirtualHearingAid;
            IAcousticViewConversionService? AcousticViewConversionService = demoHearingAid.GetComponent<IAcousticViewConversionService>();
            // For EarLeveldB the level becomes a single-frequency output spectrum against a
            // pink-noise stimulus at a fixed test level of 50, is converted to a 2cc response with
            // NAL-NL2, and the first broadband output level is returned.
            if (audiometerLevelUnit == AudiometerLevelUnit.EarLeveldB)
            {
                SpectrumDefinition spectrumDefinition = new SpectrumDefinition(new[] { frequency });
                int testLevel = 50;
                Spectrum acousticInputStimulus =
                    demoHearingAid.GetComponent<IInputStimulusProviderService>().GetAcousticInputStimulus(
                        testLevel,
                        InputStimulusType.PinkNoise,
                        spectrumDefinition,
                        Bandwidth.Bb);
                FittingSpectrum fittingSpectrum = new FittingSpectrum(
                    new Spectrum(new double[] { levelInRealEar }, new SpectrumDefinition(new[] { frequency })),
                    acousticInputStimulus,
                    testLevel,
                    CouplerMode.TwoCc,
                    InputStimulusType.PinkNoise,
                    LevelUnit.Spl);

                return AcousticViewConversionService.ConvertToTwoCCResponse(fittingSpectrum, FittingFormulaName.NalNl2, false, null)
                                                    .GetOutputSpectrum(Bandwidth.Bb)
                                                    .Levels.First();
            }

            // Other units treat the level as a hearing loss at the given frequency and return its
            // 2cc SPL.
            return AcousticViewConversionService.ConvertHearingLossToTwoCCSPL(new Tone(frequency, levelInRealEar), null).Level;
        }

        [SuppressMessage("ReSharper", "PassExceptionDetailsToExceptionEvent")]
        private async Task<bool> RunCommunicationTaskAsync(ICommunicationsTask task, Side side)
        {
            // Simulated mode sends nothing and reports false, so simulated tones never count as
            // successful.
            if (this.Simulated)
            {
                return false;
            }

            try
            {
                // Failure shows up either as an exception from the runner or as an Exception left
                // on the task after it completes; both raise CommunicationFailureOccurred and
                // return false.
                await this._communicationsManager.TaskRunner.ExecuteTaskAsync(
                    task,
                    CancellationToken.None);
            }
            catch (Exception e)
            {
                this.OnCommunicationFailureOccurred(
                    side,
                    e);
                return false;
            }

            if (task.Exception != null)
            {
                this.OnCommunicationFailureOccurred(
                    side,
                    task.Exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects the sequence source to be set; returns false when the delay is cancelled by
        /// StopTones or its source is disposed, and true when the full duration elapsed.
        /// </summary>
        private async Task<bool> WaitWhileSequencePlayingAsync(TimeSpan waitDuration)
        {
            try
            {
                await Task.Delay(waitDuration, this._isSequencePlayingCancellationTokenSource!.Token);
            }
            catch (Exception e) when (e is TaskCanceledException or ObjectDisposedException)
            {
                // This is expected after canceling the sequence play.
                return false;
            }

            return true;
        }
    }
}
