/*
 * Runs one aided speechmap measurement on a Gallavia tool for a chosen test, stimulus and input
 * level, and reports the measured curves for each ear. OnStart looks up the test, stimulus and
 * level objects in the tool's configuration, then runs one synchronous measurement per side.
 * Interim progress and final results are both passed on through DataReceived. OnStop cancels the
 * running test under the same lock that OnStart holds while starting it, then sets the stop
 * signal. A stop therefore either keeps a test from starting or cancels one that has already
 * begun. The speechmap's mute and unmute callbacks are passed on to MuteHandler.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

using IGallaviaSpeechmapEqualizer = Gallavia.Speechmap.IEqualizer;
using IGallaviaSpeechmapMeasurementProgress = Gallavia.Speechmap.IMeasurementProgress;
using IGallaviaSpeechmapMode = Gallavia.Speechmap.IMode;

namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
    public class GallaviaRemAidedSubOperation : GallaviaRemOperation
    {
        /// <summary>
        /// OnStart holds this lock while it checks the stop signal and starts the test, and OnStop
        /// holds it while it cancels and signals, so those two sequences never interleave.
        /// </summary>
        private readonly object _lockStop = new object();
        #region Constructor
        /// <summary>
        /// Takes the numeric input level from the tool's InputLevels table for the given category,
        /// so Level and InputLevel stay paired.
        /// </summary>
        public GallaviaRemAidedSubOperation(GallaviaRemTool tool, InputLevelCategory level, MeasurementType measurementType, int testNumber)
            : base(tool)
        {
            Level = level;
            InputLevel = tool.InputLevels[level];
            MeasurementType = measurementType;
            TestNumber = testNumber;
        }
        /// <summary>
        /// The MPO sweep constructor leaves Level as Max, and OnStart uses that to pick the "mpo"
        /// stimulus.
        /// </summary>
        public GallaviaRemAidedSubOperation(GallaviaRemTool tool, int mpoSweepLevel, MeasurementType measurementType, int testNumber)
            : base(tool)
        {
            Level = InputLevelCategory.Max;
            // The sweep level is used as given, and OnStart matches it against the level keys of
            // the mpo stimulus.
            InputLevel = mpoSweepLevel;
            MeasurementType = measurementType;
            TestNumber = testNumber;
        }
        #endregion
        #region IRemOperation
        public override RemOperationType Operation { get { return RemOperationType.AidedMeasurement; } }
        #endregion
        #region IRemAidedOperation
        /// <summary>
        /// Stopping is supported through OnStop, which cancels the speechmap test in progress.
        /// </summary>
        public override bool CanStop { get { return true; } }
        public InputLevelCategory Level { get; private set; }
        public int InputLevel { get; private set; }
        public MeasurementType MeasurementType { get; private set; }
        public int TestNumber { get; private set; }
        #endregion
        #region IRemAidedSubOperation
        #region DataReceived Event
        public event RemMeasurementDataHandler DataReceived;
        #endregion
        /// <summary>
        /// Called with true when the speechmap asks to mute and with false when it asks to unmute.
        /// It must be set before a measurement starts, because the callbacks call it directly.
        /// </summary>
        public Action<IRemOperation, bool> MuteHandler { get; set; }
        #endregion
        #region RemOperation
        /// <summary>
        /// Every lookup uses First, so a test number, stimulus key or level with no match throws
        /// InvalidOperationException before any measurement runs. Level Max picks the mpo stimulus,
        /// and any other level uses the tool's configured stimulus name, compared ignoring case.
        /// For InputLevel 65, the chosen level is the first one whose key contains the text "65".
        /// When the tool reports a Verifit model and the side is binaural, the two ears are
        /// measured as separate runs, left then right; otherwise one run covers Tool.MeasureSide.
        /// </summary>
        protected override void OnStart()
        {
            // Speechmap Mode
            IGallaviaSpeechmapMode mode = Tool.ModeOnEar;

            // Speechmap Test
            var test = Tool.SpeechmapConfigurations.testnumbers.First(t => t.key == TestNumber.ToString(CultureInfo.InvariantCulture));

            // Speechmap Stimulus
            var stimulus = (Level == InputLevelCategory.Max)
                ? mode.stimuli.First(s => s.key.Equals("mpo", StringComparison.OrdinalIgnoreCase))
                : mode.stimuli.First(s => s.key.Equals(Tool.Stimulus, StringComparison.OrdinalIgnoreCase));

            // Speechmap Level
            var level = stimulus.levels.First(l => l.key.Contains(InputLevel.ToString(CultureInfo.InvariantCulture)));

            // REM Sides
            FittingSide[] measurementSides = new[] { Tool.MeasureSide };

            // Check for Verifit or Verifit2 and both sides
            if (Tool.IsModel("Verifit") && Tool.MeasureSide == FittingSide.Binaural)
            {
                // Swap orders of measurement, left then right
                measurementSides = new[] { FittingSide.Left, FittingSide.Right };
            }

            // HearingInstrument Sides
            foreach (var side in from measurementSide in measurementSides
                                 let convertedSide = Tool.ConvertSide(measurementSide)
                                 select convertedSide)
            {
                // Speechmap Measurement
                var measurement = ExecuteSynchronousCommand<global::Gallavia.Speechmap.IMeasurementResults>(
                    $"Running measurement. (Side = {side.key}, Test = {test.key}, Stimulus = {stimulus.key}, Level = {level.key})",
                    () =>
                    {
                        // Because the stop check and the start call share _lockStop, a stop
                        // request that has already set the signal keeps the test from starting. A
                        // stop that arrives later waits until the start call has returned before
                        // it cancels.
                        lock (_lockStop)
                        {
                            // A zero timeout only tests whether the signal is set, without
                            // blocking.
                            if (StopSignal.WaitOne(0))
                            {
                                // Returning false here skips setMeasurementTest for this side.
                                return false;
                            }

                            // The mute and unmute callbacks go in with the test, so the speechmap
                            // can ask the application to mute or unmute during the run.
                            return Tool.Speechmap.setMeasurementTest(mode, side, test, stimulus, level, null, Speechmap_onMute, Speechmap_onUnmute);
                        }
                    },
                    cmd =>
                    {
                        // The results callback completes the synchronous command, while
                        // sound-field-assist events are logged and progress updates are forwarded
                        // as interim data.
                        Tool.Speechmap.onMeasurementResults += cmd.OnComplete;
                        Tool.Speechmap.onBinauralSoundFieldAssist += Speechmap_onBinauralSoundFieldAssist;
                        Tool.Speechmap.onMeasurementProgress += Speechmap_onMeasurementProgress;
                    },
                    cmd =>
                    {
                        // Removing the same handlers after each run keeps the runs, one per side,
                        // from stacking subscriptions and delivering each callback more than once.
                        Tool.Speechmap.onMeasurementResults -= cmd.OnComplete;
                        Tool.Speechmap.onBinauralSoundFieldAssist -= Speechmap_onBinauralSoundFieldAssist;
                        Tool.Speechmap.onMeasurementProgress -= Speechmap_onMeasurementProgress;
                    });

                // Check for/process measurement data for left
                if (measurement.left_ltass != null && measurement.left_ltass.points.Any())
                {
                    // Each ear's ltass curve is reported only when it is present and non-empty. It
                    // is sent with its percentile30 and percentile99 curves and with this
                    // operation's level, type and category.
                    var inputLevel = InputLevel;
                    var measurementType = MeasurementType;
                    var inputLevelCategory = Level;
                    var points = Tool.ConvertPoints(measurement.left_ltass);
                    var percentile30 = Tool.ConvertPoints(measurement.left_percentile30);
                    var percentile99 = Tool.ConvertPoints(measurement.left_percentile99);

                    // Fire "measurement data received" event
                    DataReceived?.Invoke(this, FittingSide.Left, points, inputLevel, measurementType, inputLevelCategory, percentile30, percentile99);
                }

                // Check for/process measurement data for right
                if (measurement.right_ltass != null && measurement.right_ltass.points.Any())
                {
                    // A single run can carry data for both ears, so the right side is checked on
                    // its own rather than as an alternative to the left.
                    var inputLevel = InputLevel;
                    var measurementType = MeasurementType;
                    var inputLevelCategory = Level;
                    var points = Tool.ConvertPoints(measurement.right_ltass);
                    var percentile30 = Tool.ConvertPoints(measurement.right_percentile30);
                    var percentile99 = Tool.ConvertPoints(measurement.right_percentile99);

                    // Fire "measurement data received" event
                    DataReceived?.Invoke(this, FittingSide.Right, points, inputLevel, measurementType, inputLevelCategory, percentile30, percentile99);
                }
            }

            // Operation complete
            SetComplete();
        }
        /// <summary>
        /// The whole stop sequence holds _lockStop, so it cannot run between OnStart's stop check
        /// and its start call, and a second OnStop waits for the first to finish.
        /// </summary>
        protected override void OnStop()
        {
            // Need to synchronize the command execution to prevent multiple requests
            lock (_lockStop)
            {
                // A failure to cancel is swallowed, so the operation is still marked stopped and
                // the signal is still set.
                try
                {
                    ExecuteSynchronousCommand<bool>(
                        "Stopping measurement.",
                        () => Tool.Speechmap.cancelTest(),
                        cmd => Tool.Speechmap.onCancelTest += cmd.OnComplete,
                        cmd => Tool.Speechmap.onCancelTest -= cmd.OnComplete);
                }
                catch (Exception)
                {
                    // Ignore exceptions
                }
                finally
                {
                    // Must set the operation as stopped!
                    SetStopped();
                    // The signal is set even when the cancel fails, so any side not yet started in
                    // OnStart skips its measurement.
                    StopSignal.Set();
                }

            }
        }
        #endregion
        #region IGallaviaSpeechmapAid - CallBacks
        /// <summary>
        /// Only logs whether binaural sound field assist began (true) or ended (false).
        /// </summary>
        private void Speechmap_onBinauralSoundFieldAssist(object sender, bool e)
        {
            if (e)
            {
                AutoRealEarHelper.LogMessage(nameof(GallaviaRemAidedSubOperation) + "." + nameof(Speechmap_onBinauralSoundFieldAssist) + ": Binaural sound field assist initiated.");
            }
            else
            {
                AutoRealEarHelper.LogMessage(nameof(GallaviaRemAidedSubOperation) + "." + nameof(Speechmap_onBinauralSoundFieldAssist) + ": Binaural sound field assist ended.");
            }
        }
        /// <summary>
        /// The equalizer argument is not used; only the direction of the mute is reported.
        /// </summary>
        private void Speechmap_onUnmute(IGallaviaSpeechmapEqualizer equalizer)
        {
            MuteHandler(this, false);
        }

        /// <summary>
        /// As with unmute, the equalizer is ignored and only true is passed on.
        /// </summary>
        private void Speechmap_onMute(IGallaviaSpeechmapEqualizer equalizer)
        {
            MuteHandler(this, true);
        }
        /// <summary>
        /// Logs each progress update as compact JSON and forwards interim curves through the same
        /// DataReceived event as the final results. Subscribers therefore receive repeated curves
        /// for a side during a run, and once more when OnStart reports the final measurement.
        /// </summary>
        private void Speechmap_onMeasurementProgress(object sender, IGallaviaSpeechmapMeasurementProgress progress)
        {
            // Data for each side
            AutoRealEarHelper.LogMessage(nameof(GallaviaRemAidedSubOperation) + "." + nameof(Speechmap_onMeasurementProgress) + ": Progress = " + JsonConvert.SerializeObject(progress, Formatting.None));

            // Check for/process measurement data for left
            if (progress.left_ltass != null && progress.left_ltass.points.Any())
            {
                var inputLevel = InputLevel;
                var measurementType = MeasurementType;
                var inputLevelCategory = Level;
                var points = Tool.ConvertPoints(progress.left_ltass);
                var percentile30 = Tool.ConvertPoints(progress.left_percentile30);
                var percentile99 = Tool.ConvertPoints(progress.left_percentile99);

                // Fire "measurement data received" event
                DataReceived?.Invoke(this, FittingSide.Left, points, inputLevel, measurementType, inputLevelCategory, percentile30, percentile99);
            }

            // Check for/process measurement data for right
            if (progress.right_ltass != null && progress.right_ltass.points.Any())
            {
                // The right side is checked on its own, as in OnStart, because one update can
                // carry both ears.
                var inputLevel = InputLevel;
                var measurementType = MeasurementType;
                var inputLevelCategory = Level;
                var points = Tool.ConvertPoints(progress.right_ltass);
                var percentile30 = Tool.ConvertPoints(progress.right_percentile30);
                var percentile99 = Tool.ConvertPoints(progress.right_percentile99);

                // Fire "measurement data received" event
                DataReceived?.Invoke(this, FittingSide.Right, points, inputLevel, measurementType, inputLevelCategory, percentile30, percentile99);
            }
        }
        #endregion
    }
}
