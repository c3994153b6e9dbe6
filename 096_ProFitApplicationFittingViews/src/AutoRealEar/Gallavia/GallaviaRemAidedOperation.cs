/*
 * Runs an aided real-ear measurement by building one sub-operation per selected input level and
 * measurement type, then running them one at a time on the calling thread. OnStart applies the max
 * sound level if the tool supports it and fills two lists through AddMeasurement. Unless only
 * measuring, it repeats the whole initial list until the tolerance callback accepts it, and then
 * runs each validation sub-operation once. Each run waits on a shared reset event that the
 * sub-operation's state events set. OnStop shares a lock with RunMeasurement so that a stop
 * request cannot slip between the stop check and the start of a run.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Gallavia.FittingSystem;
using ProFit.Framework.Components;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
    /// <summary>
    /// Aided measurement on Gallavia. It holds one sub-operation per level and type, runs the
    /// initial runs repeatedly until they are within tolerance, then runs the validation runs once
    /// each.
    /// </summary>
    public class GallaviaRemAidedOperation : GallaviaRemOperation, IRemAidedOperation
    {
        /// <summary>
        /// Released by MeasurementOp_StateUpdated when the running sub-operation reaches Complete
        /// or a later state, and reset before each run so that a signal from the previous
        /// sub-operation cannot release the wait early.
        /// </summary>
        private readonly ManualResetEvent _measurementCompleteSignal = new ManualResetEvent(false);
        /// <summary>
        /// Initial sub-operations in the order they are run; each pass of the tolerance loop runs
        /// all of them again.
        /// </summary>
        private List<GallaviaRemAidedSubOperation> _measurementOperations = new List<GallaviaRemAidedSubOperation>();
        private List<GallaviaRemAidedSubOperation> _validationMeasurementOperations = new List<GallaviaRemAidedSubOperation>();
        /// <summary>
        /// Held by RunMeasurement around its stop check and Start, and by OnStop, so a stop is
        /// either seen by the check or finds the sub-operation already started.
        /// </summary>
        private readonly object _lockStop = new object();

        public GallaviaRemAidedOperation(GallaviaRemTool tool) : base(tool)
        {
        }

        public override RemOperationType Operation => RemOperationType.AidedMeasurement;

        public override bool CanStop => true;

        public int MaxSoundLevel { get; private set; }
        public bool MeasureSoft { get; private set; }
        public bool MeasureMedium { get; private set; }
        public bool MeasureLoud { get; private set; }
        public int MPOSweepLevel { get; private set; }
        public bool MeasureOnly { get; private set; }

        public event RemMeasurementDataHandler DataReceived;
        public RemAidedMeasurementCompleteHandler MeasurementCompleteHandler { get; set; }
        public Func<IRemOperation, bool> AreWithinToleranceHandler { get; set; }
        public Action<IRemOperation, bool> MuteHandler { get; set; }

        protected override void Dispose(bool disposing)
        {
            // Detaches the handlers before disposing each sub-operation so that no late event
            // reaches this instance.
            foreach (var measurementOp in _measurementOperations.Concat(_validationMeasurementOperations))
            {
                measurementOp.MuteHandler = null;
                measurementOp.DataReceived -= MeasurementOp_DataReceived;
                measurementOp.StatusUpdated -= MeasurementOp_StatusUpdated;
                measurementOp.StateUpdated -= MeasurementOp_StateUpdated;
                measurementOp.Dispose();
            }

            _measurementCompleteSignal.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only stores the values; OnStart reads them, so this has to be called before the
        /// operation starts. A value of -1 for mpoSweepLevel leaves out the MPO sweep run, and -1
        /// for maxSoundLevel selects the 150 key in OnStart.
        /// </summary>
        public void SetParameters(int maxSoundLevel, bool measureSoft, bool measureMedium, bool measureLoud, int mpoSweepLevel, bool measureOnly)
        {
            MaxSoundLevel = maxSoundLevel;
            MeasureSoft = measureSoft;
            MeasureMedium = measureMedium;
            MeasureLoud = measureLoud;
            MPOSweepLevel = mpoSweepLevel;
            MeasureOnly = measureOnly;
        }

        private void AddMeasurement(InputLevelCategory level, int testNumber, MeasurementType measurementType)
        {
            // Max uses the constructor that takes the MPO sweep level, and every other category
            // uses the constructor that takes the level category.
            var measurementOp = (level == InputLevelCategory.Max)
                ? new GallaviaRemAidedSubOperation(Tool, MPOSweepLevel, measurementType, testNumber)
                : new GallaviaRemAidedSubOperation(Tool, level, measurementType, testNumber);

            measurementOp.MuteHandler = MuteHandler;
            measurementOp.DataReceived += MeasurementOp_DataReceived;
            measurementOp.StatusUpdated += MeasurementOp_StatusUpdated;
            measurementOp.StateUpdated += MeasurementOp_StateUpdated;

            // The type decides the list. OnStart only ever adds Max as a validation type, so the
            // initial list never holds a Max run.
            switch (measurementType)
            {
                case MeasurementType.AutomaticInitialMeasurement:
                    _measurementOperations.Add(measurementOp);
                    break;
                case MeasurementType.AutomaticValidationMeasurement:
                case MeasurementType.ManualAdjustValidationMeasurement:
                    _validationMeasurementOperations.Add(measurementOp);
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        private void MeasurementOp_DataReceived(IRemOperation sender, FittingSide side, SortedList<int, double> dataPoints, int inputLevel, MeasurementType measurementType, InputLevelCategory level = InputLevelCategory.Medium, SortedList<int, double> speechRegionLower = null, SortedList<int, double> speechRegionUpper = null)
        {
            // Re-raises the sub-operation's data with this operation as the sender, so listeners
            // only need to subscribe here.
            DataReceived?.Invoke(this, side, dataPoints, inputLevel, measurementType, level, speechRegionLower, speechRegionUpper);
        }

        private void MeasurementOp_StatusUpdated(IRemOperation operation)
        {
            SetStatus(operation.Status);
        }
        
        private void MeasurementOp_StateUpdated(IRemOperation operation)
        {
            // Relies on the state order: Complete and every state after it count as finished, so
            // both Error and Stopped release the wait.
            if (operation.State >= RemOperationState.Complete)
            {
                _measurementCompleteSignal.Set();
            }
        }

        /// <summary>
        /// Returns true only when the sub-operation completed and its result was stored. On a
        /// failed run it calls the mute handler with true and copies the sub-operation's error or
        /// stop onto this operation.
        /// </summary>
        private bool RunMeasurement(GallaviaRemAidedSubOperation measurement)
        {
            _measurementCompleteSignal.Reset();
            measurement.Reset();

            lock (_lockStop)
            {
                if (CheckStoppedOrError()) { return false; }

                var inputDb = measurement.InputLevel;
                var inputDbString = inputDb.ToString(CultureInfo.InvariantCulture);
                string statusStringFormat;
                switch (measurement.MeasurementType)
                {
                    case MeasurementType.AutomaticInitialMeasurement:
                        statusStringFormat = UITranslator.GetString(AutoRealEarManualStrings.iaearInitialMeasurementAtLevelInputDB);
                        break;
                    case MeasurementType.AutomaticValidationMeasurement:
                        statusStringFormat = measurement.Level == InputLevelCategory.Max ? UITranslator.GetString(AutoRealEarManualStrings.iaearValidationMeasurementMPOSweepLevelDB) : UITranslator.GetString(AutoRealEarManualStrings.iaearValidationMeasurementAtLevelInputDB);
                        break;
                    case MeasurementType.ManualAdjustValidationMeasurement:
                        statusStringFormat = measurement.Level == InputLevelCategory.Max ? UITranslator.GetString(AutoRealEarManualStrings.iaearValidationMeasurementManualAdjustMPOSweepLevelDB) : UITranslator.GetString(AutoRealEarManualStrings.iaearValidationMeasurementManualAdjustAtLevelInputDB);
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // The input level is formatted with the invariant culture, so the number is
                // written the same way under every UI locale.
                var statusString = string.Format(CultureInfo.InvariantCulture, statusStringFormat, inputDbString);
                SetStatus(statusString);
                switch (measurement.MeasurementType)
                {
                    case MeasurementType.AutomaticInitialMeasurement:
                        AutoRealEarHelper.LogMessage(FormattableString.Invariant($"{nameof(GallaviaRemAidedOperation)}.{nameof(RunMeasurement)}: Starting the initial measurement run at {inputDbString} dB SPL ({measurement.Level})."));
                        break;
                    case MeasurementType.AutomaticValidationMeasurement:
                        AutoRealEarHelper.LogMessage(FormattableString.Invariant($"{nameof(GallaviaRemAidedOperation)}.{nameof(RunMeasurement)}: Starting the validation measurement run at {inputDbString} dB SPL ({measurement.Level})."));
                        break;
                    case MeasurementType.ManualAdjustValidationMeasurement:
                        AutoRealEarHelper.LogMessage(FormattableString.Invariant($"{nameof(GallaviaRemAidedOperation)}.{nameof(RunMeasurement)}: Starting the manual adjust validation measurement run at {inputDbString} dB SPL ({measurement.Level})."));
                        break;
                }

                measurement.Start();
            }

            // Waits with no timeout; only a state update from the sub-operation releases it,
            // including the stop that OnStop forwards to it.
            _measurementCompleteSignal.WaitOne();

            if (measurement.State != RemOperationState.Complete)
            {
                MuteHandler.Invoke(this, true);

                // don't overwrite the error from the measurement if it had one
                if (measurement.State == RemOperationState.Error)
                {
                    SetError(measurement.Error);
                }
                else if (measurement.State == RemOperationState.Stopped)
                {
                    SetStopped();
                }

                return false;
            }

            // only if the measurement was successful, try and store the data to the tool
            // since the tool may not partially support its storage
            var measureStored = MeasurementCompleteHandler?.Invoke(this, Tool.MeasureSide, measurement.Level, measurement.MeasurementType) ?? true;
            if (!measureStored)
            {
                SetError(new RemToolError(RemToolErrorType.General));
                return false;
            }

            return true;
        }

        protected override void OnReset()
        {
            _measurementCompleteSignal.Reset();
            // New lists are created because OnStart adds to them on every start; keeping the old
            // ones would run the earlier sub-operations again.
            _measurementOperations = new List<GallaviaRemAidedSubOperation>();
            _validationMeasurementOperations = new List<GallaviaRemAidedSubOperation>();
            
            base.OnReset();
        }

        protected override void OnStart()
        {
            // RunMeasurement and the loops below call MuteHandler without a null check, so it is
            // checked here before any work starts.
            if (MuteHandler == null)
            {
                throw new Exception("MuteHandler must be set before execution.");
            }

            if (Tool.SupportsMaxSoundLevel)
            {
                // A MaxSoundLevel of -1 picks the 150 key. Any other value must match a key
                // exactly, or the lookup returns null.
                var maxlevel = MaxSoundLevel == -1 ? Tool.MaxSoundLevels.FirstOrDefault(l => l.key == "150") : Tool.MaxSoundLevels.FirstOrDefault(l => l.key == MaxSoundLevel.ToString(CultureInfo.InvariantCulture));
                if (maxlevel == null)
                {
                    // Picks the key closest to MaxSoundLevel. On a tie the later key wins because
                    // the comparison is strict. For example, 118 with keys 115 and 120 gives
                    // distances 3 and 2, so 120 is chosen. An empty list makes Aggregate throw.
                    maxlevel = Tool.MaxSoundLevels.Aggregate((x, y) => Math.Abs(int.Parse(x.key, CultureInfo.InvariantCulture) - MaxSoundLevel) < Math.Abs(int.Parse(y.key, CultureInfo.InvariantCulture) - MaxSoundLevel) ? x : y);
                    AutoRealEarHelper.LogMessage($@"{nameof(GallaviaRemAidedOperation)}.{nameof(OnStart)}: Max sound level {MaxSoundLevel} not supported; falling back to closest supported level = {maxlevel.key}");
                }

                // Blocks until the fitting system raises onSetConfiguration, so the level is
                // applied before any sub-operation is built or run.
                this.ExecuteSynchronousCommand<bool>("Setting max sound level = " + maxlevel.key,
                    () => Tool.FittingSystem.SetConfiguration(maxlevel),
                    cmd => Tool.FittingSystem.onSetConfiguration += cmd.OnComplete,
                    cmd => Tool.FittingSystem.onSetConfiguration -= cmd.OnComplete);
            }

            // One test number per selected level, shared by its initial and validation runs. For
            // example, with soft, loud and an MPO sweep selected, soft gets 1, loud gets 2 and Max
            // gets 3.
            var levelNumber = 1;
            if (MeasureOnly)
            {
                if (MeasureSoft)
                {
                    AddMeasurement(InputLevelCategory.Soft, levelNumber, MeasurementType.ManualAdjustValidationMeasurement);
                    levelNumber++;
                }
                if (MeasureMedium)
                {
                    AddMeasurement(InputLevelCategory.Medium, levelNumber, MeasurementType.ManualAdjustValidationMeasurement);
                    levelNumber++;
                }
                if (MeasureLoud)
                {
                    AddMeasurement(InputLevelCategory.Loud, levelNumber, MeasurementType.ManualAdjustValidationMeasurement);
                    levelNumber++;
                }

                if (MPOSweepLevel != -1)
                {
                    AddMeasurement(InputLevelCategory.Max, levelNumber, MeasurementType.ManualAdjustValidationMeasurement);
                    levelNumber++;
                }
            }
            else
            {
                if (MeasureSoft)
                {
                    AddMeasurement(InputLevelCategory.Soft, levelNumber, MeasurementType.AutomaticInitialMeasurement);
                    AddMeasurement(InputLevelCategory.Soft, levelNumber, MeasurementType.AutomaticValidationMeasurement);
                    levelNumber++;
                }
                if (MeasureMedium)
                {
                    AddMeasurement(InputLevelCategory.Medium, levelNumber, MeasurementType.AutomaticInitialMeasurement);
                    AddMeasurement(InputLevelCategory.Medium, levelNumber, MeasurementType.AutomaticValidationMeasurement);
                    levelNumber++;
                }
                if (MeasureLoud)
                {
                    AddMeasurement(InputLevelCategory.Loud, levelNumber, MeasurementType.AutomaticInitialMeasurement);
                    AddMeasurement(InputLevelCategory.Loud, levelNumber, MeasurementType.AutomaticValidationMeasurement);
                    levelNumber++;
                }

                if (MPOSweepLevel != -1)
                {
                    AddMeasurement(InputLevelCategory.Max, levelNumber, MeasurementType.AutomaticValidationMeasurement);
                    levelNumber++;
                }
            }

            if (!MeasureOnly)
            {
                bool startMeasurement;
                // Reruns every initial sub-operation until AreWithinToleranceHandler returns true.
                // With no handler set, one pass is enough.
                do
                {
                    foreach (var measurement in _measurementOperations)
                    {
                        if (!RunMeasurement(measurement))
                        {
                            // if the orchestrated measurement failed then we need to unmute since some sound
                            // may be left playing
                            MuteHandler.Invoke(this, true);
                            return;
                        }
                    }
                    MuteHandler.Invoke(this, true);
                    // Catches a stop or an error that arrives between the end of the last run and
                    // the tolerance check.
                    if (CheckStoppedOrError()) { return; }
                    var tolerancesValid = AreWithinToleranceHandler == null || AreWithinToleranceHandler.Invoke(this);
                    startMeasurement = !tolerancesValid;
                } while (startMeasurement);
            }

            foreach (var measurement in _validationMeasurementOperations)
            {
                if (!RunMeasurement(measurement))
                {
                    // if the orchestrated measurement failed then we need to unmute since some sound
                    // may be left playing
                    MuteHandler.Invoke(this, true);
                    return;
                }
            }

            MuteHandler.Invoke(this, true);
            SetComplete();

        }

        protected override void OnStop()
        {
            lock (_lockStop)
            {
                // Looks in the initial list first and then in the validation list. When nothing is
                // executing, this operation is marked stopped directly. Otherwise the stop is
                // forwarded to the sub-operation, and RunMeasurement then reports it through its
                // Stopped state.
                var measurement = _measurementOperations.FirstOrDefault(op => op.State == RemOperationState.Executing) ?? _validationMeasurementOperations.FirstOrDefault(op => op.State == RemOperationState.Executing);
                if (measurement == null)
                {
                    SetStopped();
                }
                else
                {
                    measurement.Stop();
                }

                // Set in both branches so that CheckStoppedOrError stops the loops before the next
                // run starts.
                StopSignal.Set();
            }
        }

        protected bool CheckStoppedOrError()
        {
            // Polls the stop signal with a zero timeout, so it never blocks. A pending stop sets
            // the Stopped state, while an existing error is reported as it is, without any change.
            if (StopSignal.WaitOne(0))
            {
                SetStopped();
                return true;
            }
            if (State == RemOperationState.Error)
            {
                return true;
            }

            return false;
        }
    }
}
