/*
 * Simulates an aided real-ear measurement without hardware. SetParameters stores which input
 * levels to run and the MPO sweep level. OnStart then runs ISTS measurements for each selected
 * level and an optional MPO sweep, sending curves through DataReceived every 100 ms. After each
 * level MeasurementCompleteHandler may reject the result, which ends the run with an error. OnStop
 * cancels a token that the sleep loops poll, so a stop lands within about one step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFitStringEnums;
using SpectrumDefinition = PRINOZO.Common.ComponentFramework.Data.SpectrumDefinition;

namespace ProFit.Application.FittingViews.AutoRealEar.Simulated
{
    public class SimpleSimulatedAidedOperation : SimpleSimulatedRemOperation, IRemAidedOperation
    {
        /// <summary>
        /// Exists only while OnStart runs; OnStop cancels it and the measurement loops check it
        /// between steps.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        public SimpleSimulatedAidedOperation(SimpleSimulatedRemTool tool) : base(tool)
        {
        }

        public override RemOperationType Operation
        {
            get { return RemOperationType.AidedMeasurement; }
        }

        public override bool CanStop
        {
            get { return true; }
        }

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

        /// <summary>
        /// OnStart reads these values directly; without a call every level is false and the sweep
        /// level is 0, so no ISTS level runs but a sweep at 0 does.
        /// </summary>
        public void SetParameters(int maxSoundLevel, bool measureSoft, bool measureMedium, bool measureLoud,
            int mpoSweepLevel, bool measureOnly)
        {
            MaxSoundLevel = maxSoundLevel;
            MeasureSoft = measureSoft;
            MeasureMedium = measureMedium;
            MeasureLoud = measureLoud;
            MPOSweepLevel = mpoSweepLevel;
            MeasureOnly = measureOnly;
        }

        protected override void OnStart()
        {
            try
            {
                // The using disposes the source when the run ends, and the finally block clears
                // the field so a later OnStop finds null and does nothing.
                using (_cancellationToken = new CancellationTokenSource())
                {
                    // Measure-only runs validate once, with no tolerance loop; a stop or a
                    // rejected level returns without SetComplete.
                    if (MeasureOnly)
                    {
                        if (!SimulateISTSMeasurements(MeasurementType.ManualAdjustValidationMeasurement) ||
                            !SimulateMPOSweepMeasurement(MeasurementType.ManualAdjustValidationMeasurement))
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Pass 0 is the initial measurement and pass 1 the validation. Pass 0
                        // repeats until the tolerance handler returns true. If that handler is
                        // null, the comparison is false, so pass 0 repeats until the run is
                        // stopped or rejected. Pass 1 always breaks after one round.
                        for (int i = 0; i < 2; i++)
                        {
                            while (true)
                            {
                                if (!SimulateISTSMeasurements(i == 0
                                    ? MeasurementType.AutomaticInitialMeasurement
                                    : MeasurementType.AutomaticValidationMeasurement))
                                {
                                    return;
                                }

                                if (i != 0 || AreWithinToleranceHandler?.Invoke(this) == true)
                                {
                                    break;
                                }
                            }
                        }

                        if (!SimulateMPOSweepMeasurement(MeasurementType.AutomaticValidationMeasurement))
                        {
                            return;
                        }
                    }

                    // Reached only when every measurement step returned true.
                    SetComplete();
                }
            }
            finally
            {
                _cancellationToken = null;
            }
        }

        /// <summary>
        /// Returns false after a stop or a rejected level, so OnStart ends without completing.
        /// </summary>
        private bool SimulateISTSMeasurements(MeasurementType measurementType)
        {
            foreach (InputLevelCategory inputLevelCategory in new[]
            {
                InputLevelCategory.Soft,
                InputLevelCategory.Medium,
                InputLevelCategory.Loud,
            })
            {
                // Levels not selected are skipped; with all three off the method returns true at
                // once, with no status and no data.
                if (inputLevelCategory == InputLevelCategory.Soft && !MeasureSoft ||
                    inputLevelCategory == InputLevelCategory.Medium && !MeasureMedium ||
                    inputLevelCategory == InputLevelCategory.Loud && !MeasureLoud)
                {
                    continue;
                }

                // The same level appears in the status text and is sent with each curve.
                int levelInHearingAidTestBox = Tool.InputLevels[inputLevelCategory];
                string levelInHearingAidTestBoxText =
                    levelInHearingAidTestBox.ToString(CultureInfo.InvariantCulture);
                string statusFormat;
                switch (measurementType)
                {
                    case MeasurementType.AutomaticInitialMeasurement:
                        statusFormat = UITranslator.GetString(ProFitStringKeys.AutoREM_Status_InitialMeasurement);
                        break;
                    case MeasurementType.AutomaticValidationMeasurement:
                        statusFormat = UITranslator.GetString(ProFitStringKeys.AutoREM_Status_AutomaticValidation);
                        break;
                    case MeasurementType.ManualAdjustValidationMeasurement:
                        statusFormat = UITranslator.GetString(ProFitStringKeys.AutoREM_Status_ManualValidation);
                        break;
                    default:
                        // Only the three listed types have a status text.
                        throw new NotImplementedException();
                }
                SetStatus(string.Format(CultureInfo.InvariantCulture, statusFormat,
                    levelInHearingAidTestBoxText));

                // 30 steps of 100 ms make each level last about three seconds. Cancellation is
                // checked before each step's data goes out, so a stopped run sends no further
                // curves.
                for (int i = 0; i < 30; i++)
                {
                    Thread.Sleep(100);
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        SetStopped();
                        return false;
                    }

                    foreach (FittingSide side in new SideHelper(Tool.MeasureSide).SingleSideIterator)
                    {
                        // The last argument is true only for the initial measurement.
                        DataReceived?.Invoke(this, side,
                            Tool.GenerateISTSCurve(side, inputLevelCategory,
                                measurementType == MeasurementType.AutomaticInitialMeasurement),
                            Tool.InputLevels[inputLevelCategory],
                            measurementType, inputLevelCategory, null, null);
                    }
                }

                // A false result ends the run with a general error; a null handler gives null,
                // which is not false, so the level counts as accepted.
                if (MeasurementCompleteHandler?.Invoke(this, Tool.MeasureSide, inputLevelCategory, measurementType) == false)
                {
                    SetError(new RemToolError(RemToolErrorType.General));
                    return false;
                }
            }

            return true;
        }

        private bool SimulateMPOSweepMeasurement(MeasurementType measurementType)
        {
            // A sweep level of -1 skips the sweep and counts as success.
            if (MPOSweepLevel == -1)
            {
                return true;
            }

            string successfulLevelInHearingAidTestBoxText =
                MPOSweepLevel.ToString(CultureInfo.InvariantCulture);
            string statusFormat;
            switch (measurementType)
            {
                case MeasurementType.AutomaticValidationMeasurement:
                    statusFormat = UITranslator.GetString(ProFitStringKeys.AutoREM_Status_SoundMeasurementAction);
                    break;
                case MeasurementType.ManualAdjustValidationMeasurement:
                    statusFormat = UITranslator.GetString(ProFitStringKeys.AutoREM_Status_ManualSoundMeasurement);
                    break;
                default:
                    throw new NotImplementedException();
            }

            SetStatus(string.Format(CultureInfo.InvariantCulture, statusFormat,
                successfulLevelInHearingAidTestBoxText));

            Random random = new Random();

            // One curve per side collects the points found so far; points persist across steps, so
            // the sweep fills in over time.
            Pair<SortedList<int, double>> curves = new Pair<SortedList<int, double>>(new SortedList<int, double>(),
                new SortedList<int, double>());

            for (int i = 0; i < 30; i++)
            {
                Thread.Sleep(100);
                if (_cancellationToken.IsCancellationRequested)
                {
                    SetStopped();
                    return false;
                }

                // The band of admitted indices grows with progress. If the list held 30
                // frequencies, step 15 would admit indices 0 to 15 and step 29 all of them.
                double progressInfluence = (double) i / 30;
                List<int> frequencies = SpectrumDefinition.ThirdOctave.Frequencies.ToList();
                double highestFrequencyFoundThisTry = progressInfluence * frequencies.Count();
                foreach (SortedList<int, double> curve in curves.ViewFrom(Tool.MeasureSide))
                {
                    foreach (int frequency in SpectrumDefinition.ThirdOctave.Frequencies)
                    {
                        // Frequencies at or below 125 Hz or at or above 10 kHz are never filled,
                        // and a point keeps its first value.
                        if (frequency <= 125 || frequency >= 10000 ||
                            frequencies.IndexOf(frequency) > highestFrequencyFoundThisTry ||
                            curve.ContainsKey(frequency))
                        {
                            continue;
                        }

                        // NextDouble is in [0, 1), so each point lands in [MPOSweepLevel - 2,
                        // MPOSweepLevel + 2).
                        double randomDifference = random.NextDouble() * 4.0 - 2.0;
                        curve[frequency] = MPOSweepLevel + randomDifference;
                    }
                }

                foreach (FittingSide side in new SideHelper(Tool.MeasureSide).SingleSideIterator)
                {
                    // A copy is sent because the collecting curve keeps changing in later steps;
                    // receivers get a fixed snapshot.
                    SortedList<int, double> copy = new SortedList<int, double>();
                    foreach (KeyValuePair<int, double> entry in curves[side])
                    {
                        copy.Add(entry.Key, entry.Value);
                    }

                    DataReceived?.Invoke(this, side, copy, MPOSweepLevel,
                        measurementType, InputLevelCategory.MPO, null, null);
                }
            }

            if (MeasurementCompleteHandler?.Invoke(this, Tool.MeasureSide, InputLevelCategory.MPO, measurementType) == false)
            {
                SetError(new RemToolError(RemToolErrorType.General));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only requests cancellation; the running loop sees it at its next check, calls SetStopped
        /// and returns false.
        /// </summary>
        protected override void OnStop()
        {
            _cancellationToken?.Cancel();
        }
    }
}
