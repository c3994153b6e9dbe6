/*
 * Tracks automatic gain acclimation for one side. It keeps four adjustments (enabled, paused,
 * starting level, duration) and a step counter plus a partial step time, which are read and
 * written through the parameter access object. Elapsed hours are rebuilt from those two stored
 * values and the per-step duration that the current Duration position selects. Percent complete,
 * days remaining and State all compare that elapsed figure against a fixed six-step total.
 * SyncWithOtherSide copies stored progress from the binaural partner and Reset clears it, and both
 * finish by raising ModelChanged. Duration and starting level stay editable only before any time
 * has accumulated, and this is recomputed after a sync and after deserialization completes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation
{
    public class AutomaticGainAcclimationSubFeature : IAutomaticGainAcclimationSubFeature, IAutomaticGainAcclimationServiceAccess, IModelInputGainAcclimationReduction, IModelChangeNotifier, IGainAcclimationSerialization, IDependencyResolutionListener
    {
        /// <summary>
        /// Minutes represented by one stored time unit; BaseTimeUnitsToHour divides it by 60 to
        /// turn position map step values into hours.
        /// </summary>
        private readonly double _autoAccDurationWriteFrequencyInMinutes;
        private readonly IAutoAcclimationParameterAccess _parameterAccess;
        /// <summary>
        /// Index into the current Duration position's parameter values that holds the per-step
        /// duration; chosen once in the constructor.
        /// </summary>
        private readonly int _durationStepInHoursCalculationParameterIndex;
        private readonly int _channelCount;

        /// <summary>
        /// True only while Reset runs; exposed through IsResetting so the enabled-change handler in
        /// GainAcclimationFeature can ignore changes made by the reset itself.
        /// </summary>
        private bool _isResetting;
        /// <summary>
        /// Keys must match the case labels in SerializeForTargetMatch, which pick the current
        /// position values for each key.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyList<ParameterIdentifier>> _adjustmentParameterIdentifiers;
        /// <summary>
        /// Divisor for DaysRemaining: every 10 accumulated hours count as one day.
        /// </summary>
        private const double NUMBER_OF_HOURS_PER_DAY = 10;
        /// <summary>
        /// The total duration is this many steps times the per-step duration, e.g. 6 × 10 h = 60 h.
        /// </summary>
        private const double MAX_NUMBER_OF_STEPS = 6;

        /// <summary>
        /// Binaural partner whose progress is copied in SyncWithOtherSide, which throws if it was
        /// not supplied.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IAutomaticGainAcclimationServiceAccess _otherSide;

        /// <summary>
        /// Never assigned in this class; OnDependenciesResolved subscribes to it rather than the
        /// constructor.
        /// </summary>
        [NeedsDependency]
        private readonly IDeserializationNotifier _deserializationNotifier;

        public IAdjustment<bool> IsEnabled { get; }
        public IAdjustment<bool> IsPaused { get; }
        public IAdjustment<int> StartingLevel { get; }
        public IAdjustment<AcclimationDuration> Duration { get; }
        public int PercentComplete
        {
            get
            {
                double totalDurationInHours = TotalDurationInHours;
                double totalTimeElapsedInHours = TotalTimeElapsedInHours;
                // Returns 0 when the duration is zero (avoiding division by zero); elapsed time
                // past the total is capped, so an overrun never reports more than 100.
                if (totalDurationInHours != 0)
                {
                    // Example: with a 60 h total, 23 h elapsed gives floor(38.33) = 38, and 70 h
                    // elapsed is capped at 60 and gives 100.
                    double result = (double) Math.Floor(Math.Min(totalTimeElapsedInHours, totalDurationInHours)/totalDurationInHours*100);
                    return Convert.ToInt32(result, CultureInfo.InvariantCulture);
                }
                return 0;
            }
        }
        public int DaysRemaining
        {
            get { return GetDurationRemainingInDays(); }
        }
        public AutomaticGainAcclimationState State
        {
            // Checks run in this order, so an enabled feature with zero remaining time reports
            // Complete even when nothing has elapsed (for instance with a zero total), and a
            // paused feature with no elapsed time still reports Setup.
            get
            {
                if (!IsEnabled.Position)
                {
                    return AutomaticGainAcclimationState.Off;
                }

                if (0 == TotalTimeRemainingInHours)
                {
                    return AutomaticGainAcclimationState.Complete;
                }

                if (0 == TotalTimeElapsedInHours)
                {
                    return AutomaticGainAcclimationState.Setup;
                }

                if (!IsPaused.Position)
                {
                    return AutomaticGainAcclimationState.Running;
                }

                return AutomaticGainAcclimationState.Paused;
            }
        }

        public AutomaticGainAcclimationSubFeature(IAdjustmentFactory adjustmentFactory,
                                                  IPositionMap<bool> isEnabledPositionMap,
                                                  IPositionMap<bool> isPausedPositionMap,
                                                  IPositionMap<int> startingLevelPositionMap,
                                                  IPositionMap<AcclimationDuration> durationPositionMap,
                                                  IAutoAcclimationParameterAccess parameterManager,
                                                  double autoAccDurationWriteFrequencyInMinutes,
                                                  int channelCount,
                                                  Logger logger)
        {
            if (adjustmentFactory == null)
            {
                throw new ArgumentNullException("adjustmentFactory");
            }
            if (isEnabledPositionMap == null)
            {
                throw new ArgumentNullException("isEnabledPositionMap");
            }
            if (isPausedPositionMap == null)
            {
                throw new ArgumentNullException("isPausedPositionMap");
            }
            if (startingLevelPositionMap == null)
            {
                throw new ArgumentNullException("startingLevelPositionMap");
            }
            if (durationPositionMap == null)
            {
                throw new ArgumentNullException("durationPositionMap");
            }

            _parameterAccess = parameterManager.ThrowIfNull("parameterManager");

            const string categoryName = "AutomaticGainAcclimationSubFeature";
            ICategorizedLogger categorizedLogger = logger.BindCategory(categoryName);
            IsEnabled = adjustmentFactory.CreateAdjustment(isEnabledPositionMap, "IAutomaticGainAcclimationSubFeature", "IsEnabled", categorizedLogger);
            IsPaused = adjustmentFactory.CreateAdjustment(isPausedPositionMap, "IAutomaticGainAcclimationSubFeature", "IsPaused", categorizedLogger);
            StartingLevel = adjustmentFactory.CreateAdjustment(startingLevelPositionMap, "IAutomaticGainAcclimationSubFeature", "StartingLevel", categorizedLogger);
            Duration = adjustmentFactory.CreateAdjustment(durationPositionMap, "IAutomaticGainAcclimationSubFeature", "Duration", categorizedLogger);

            // IsPaused, StartingLevel and Duration follow IsEnabled through these rules.
            IsPaused.DependsOn(IsEnabled, IsPausedDependsOnIsEnabledRule.Common);
            StartingLevel.DependsOn(IsEnabled, new EnableBasedOnBooleanAdjustmentRule<int>());
            Duration.DependsOn(IsEnabled, new EnableBasedOnBooleanAdjustmentRule<AcclimationDuration>());

            _adjustmentParameterIdentifiers = new Dictionary<string, IReadOnlyList<ParameterIdentifier>>
            {
                { "IsEnabled", isEnabledPositionMap.ParameterIdentifiers },
                { "IsPaused", isPausedPositionMap.ParameterIdentifiers },
                { "StartingLevel", startingLevelPositionMap.ParameterIdentifiers },
                { "Duration", durationPositionMap.ParameterIdentifiers },
            };
            _autoAccDurationWriteFrequencyInMinutes = autoAccDurationWriteFrequencyInMinutes;
            _channelCount = channelCount;
            var nonRoundedStepResolution = new ParameterIdentifier("#NonRoundedStepResolution");
            // When the duration map lists the #NonRoundedStepResolution identifier, its value is
            // used as the per-step duration; otherwise the index of the step duration parameter
            // named by the parameter access is used.
            _durationStepInHoursCalculationParameterIndex = Enumerable.Contains(durationPositionMap.ParameterIdentifiers, nonRoundedStepResolution)
                ? durationPositionMap.GetParameterIndex(nonRoundedStepResolution.Name)
                : durationPositionMap.GetParameterIndex(_parameterAccess.StepDurationParameterIdentifier.Name);

            // Reductions are reported from the start; GetReductionValues returns zeros while this
            // is false.
            GainAcclimationReductionAppliedInModeling = true;
        }

        // Update the time parameters from the other side's values.
        public void SyncWithOtherSide()
        {
            // The partner comes from binaural dependency resolution, so a call made before it is
            // set throws.
            if(_otherSide == null)
            {
                throw new ArgumentNullException("_otherSide");
            }

            // Nothing is copied unless both sides are enabled.
            if ( (!IsEnabled.Position) || (!_otherSide.IsEnabled.Position))
            {
                return;
            }

            // The counter and the partial step span together define elapsed time, so both are
            // taken from the partner.
            _parameterAccess.StepCounter = _otherSide.StepCounter;
            _parameterAccess.StepTimeSpan = _otherSide.StepTimeSpan;

            IsPaused.Position = _otherSide.IsPaused.Position;

            // Copied progress can move elapsed time above zero, which must lock Duration and
            // StartingLevel.
            SetDurationAndStartingLevelEnabledState();

            // Raised only after the step values and pause state have been copied.
            TimeParametersSyncedFromOtherSide?.Invoke(this, EventArgs.Empty);

            FireModelChanged(); // Update other feature criteria

        }

        /// <summary>
        /// Deserialized step values can change elapsed time, so the editable state is recomputed
        /// once loading finishes.
        /// </summary>
        private void OnDeserializationCompleted(object sender, EventArgs e)
        {
            SetDurationAndStartingLevelEnabledState();
        }
        private void SetDurationAndStartingLevelEnabledState()
        {
            // Editable only in the Setup phase, meaning enabled with nothing elapsed; once the
            // first step completes or any partial time is stored, both become read-only.
            Duration.Enabled = IsEnabled.Position && (TotalTimeElapsedInHours == 0);
            StartingLevel.Enabled = Duration.Enabled;
        }

        public void Reset()
        {
            // Set before any change so the IsEnabled handler in GainAcclimationFeature skips
            // reacting; the finally clears it even when a step throws.
            _isResetting = true;
            try
            {
                // Adjustments are reset first and then the stored counters, so ModelChanged fires
                // only once all values are back at their defaults.
                ResetAdjustments();
                ResetAutoAccLogParameters(); // persist to device
                FireModelChanged(); // Update other feature criteria
            }
            finally
            {
                _isResetting = false;
            }
        }

        private void ResetAdjustments()
        {
            // The pause flag is written only when its adjustment is currently enabled.
            if (IsPaused.Enabled)
            {
                IsPaused.Position = false;
            }

            // The starting level is written with its adjustment switched on, then its enabled
            // state is set back to follow IsEnabled; Duration below follows the same pattern with
            // OneMonth as its default.
            StartingLevel.Enabled = true;
            StartingLevel.Position = 1;
            StartingLevel.Enabled = IsEnabled.Position; // restore default dependent state

            Duration.Enabled = true;
            Duration.Position = AcclimationDuration.OneMonth;
            Duration.Enabled = IsEnabled.Position; // restore default dependent state
        }

        private void ResetAutoAccLogParameters()
        {
            // A zero counter and a zero span make elapsed time zero, which puts an enabled feature
            // back into the Setup state.
            _parameterAccess.StepCounter = 0;
            _parameterAccess.StepTimeSpan = TimeSpan.Zero;
        }

        private int GetDurationRemainingInDays()
        {
            // Any time left within the last day counts as a whole day
            if (TotalTimeRemainingInHours > 0 && TotalTimeRemainingInHours <= NUMBER_OF_HOURS_PER_DAY)
            {
                return 1;
            }

            // Example: 37 h remaining rounds to 37 and gives ceil(3.7) = 4, 10.4 h rounds to 10
            // and gives 1, 10.5 h rounds away from zero to 11 and gives 2, and 0 h gives 0.
            double roundedHoursRemaining = Math.Round(TotalTimeRemainingInHours, MidpointRounding.AwayFromZero);
            return Convert.ToInt32(Math.Ceiling(roundedHoursRemaining / NUMBER_OF_HOURS_PER_DAY), CultureInfo.InvariantCulture);
        }

        public double TotalTimeRemainingInHours
        {
            // Hours remaining can't go below 0, this indicates "complete"
            get { return Math.Max(TotalDurationInHours - TotalTimeElapsedInHours, 0); }
        }

        /// <summary>
        /// Compares only the partial step span, not the step counter, and reads the other side
        /// through its service access interface.
        /// </summary>
        public bool IsStepTimeTheSameAsTheOtherSide(IAutomaticGainAcclimationSubFeature otherSideAutoAccFeature)
        {
            if (otherSideAutoAccFeature == null)
            {
                throw new ArgumentNullException("otherSideAutoAccFeature");
            }
            TimeSpan otherStepTimeSpan = (otherSideAutoAccFeature as IAutomaticGainAcclimationServiceAccess).StepTimeSpan;
            return StepTimeSpan == otherStepTimeSpan;
        }

        public double TotalTimeElapsedInHours
        {
            get
            {
                // Example: with 10 h per step, counter 2 and a 3 h span give 3 + 2 × 10 = 23 h
                // elapsed.
                int stepCounter = _parameterAccess.StepCounter;
                TimeSpan stepTimeSpan = _parameterAccess.StepTimeSpan;

                // Add up step time span and completed steps
                return stepTimeSpan.TotalHours + (stepCounter * DurationPerStepInHours);
            }
        }

        /// <summary>
        /// Position map step values are in stored time units and are converted to hours using the
        /// write frequency.
        /// </summary>
        private double TimePerStepInHours(double value)
        {
            return BaseTimeUnitsToHour(value);
        }

        private double BaseTimeUnitsToHour(double value)
        {
            // Example: with a 15 minute write frequency, a value of 40 gives 40 × 0.25 = 10 hours.
            return value * (_autoAccDurationWriteFrequencyInMinutes/60);
        }

        private double TotalDurationInHours
        {
            get { return MAX_NUMBER_OF_STEPS * DurationPerStepInHours; }
        }

        private double DurationPerStepInHours
        {
            // Get number of hours it takes to accumulate gain change one step
            get
            {
                // Reads the current Duration position's value at the index chosen in the
                // constructor, so changing Duration changes every derived time figure.
                object value = Duration.PositionMap[Duration.Position].ParameterValues[_durationStepInHoursCalculationParameterIndex];
                double timePerStep = Convert.ToDouble(value, CultureInfo.InvariantCulture);

                return TimePerStepInHours(timePerStep);
            }
        }

        public void SetGainOffsetParameterValue(double[] value)
        {
            _parameterAccess.SetGainOffsets(value);
        }
        public void SetVectorStepParameterValue(int parameterIndex, bool[] value)
        {
            _parameterAccess.SetVectorFlag(parameterIndex, value);
        }
        public int StepParameterCount
        {
            get {return _parameterAccess.NumberOfSupportedSteps;}
        }

        public bool IsResetting { get { return _isResetting; } }
        public int StepCounter { get { return _parameterAccess.StepCounter; } }
        public TimeSpan StepTimeSpan { get {return _parameterAccess.StepTimeSpan;} }

        public double[] GetReductionValues()
        {
            return GetReductionValuesFromParameterAccess();
        }

        private double[] GetReductionValuesFromParameterAccess()
        {
            // The array always has _channelCount entries, left at zero when reduction is not
            // applied in modeling or the feature is disabled.
            var reductionValues = new double[_channelCount];

            if (GainAcclimationReductionAppliedInModeling)
            {
                if (IsEnabled.Position)
                {
                    for (int channelNumber = 0; channelNumber < _channelCount; channelNumber++)
                    {
                        // Each channel takes the gain offset stored in the parameter access for
                        // that channel number.
                        reductionValues[channelNumber] = _parameterAccess.GetGainOffset(channelNumber);
                    }
                }
            }

            return reductionValues;
        }
        public bool GainAcclimationReductionAppliedInModeling { get; set; }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public void FireModelChanged()
        {
            // Raised with the default input source value.
            ModelChanged?.Invoke(this, new ModelChangedEventArgs(default(MecoModelInputSource)));
        }

        public event EventHandler TimeParametersSyncedFromOtherSide;

        public ReadOnlyModeledInstrumentValues SerializeForTargetMatch()
        {
            var instrumentValues = new ReadOnlyModeledInstrumentValues();
            InstrumentValues writableInstrumentValues = instrumentValues;

            // Identifier i of each adjustment is paired with value i of its current position, so
            // each position map's values must be in the same order as its ParameterIdentifiers.
            foreach (var kvp in _adjustmentParameterIdentifiers)
            {
                IReadOnlyList<object> values = null;
                switch (kvp.Key)
                {
                    case "IsEnabled":
                        values = IsEnabled.PositionMap[IsEnabled.Position].ParameterValues;
                        break;
                    case "Duration":
                        values = Duration.PositionMap[Duration.Position].ParameterValues;
                        break;
                    case "StartingLevel":
                        values = StartingLevel.PositionMap[StartingLevel.Position].ParameterValues;
                        break;
                    case "IsPaused":
                        values = IsPaused.PositionMap[IsPaused.Position].ParameterValues;
                        break;
                }

                for (var index = 0; index < kvp.Value.Count; index++)
                {
                    ParameterIdentifier parameterIdentifier = kvp.Value[index];
                    writableInstrumentValues.Add(parameterIdentifier, values[index]);
                }
            }

            // The parameter access's own values are appended after the four adjustments.
            instrumentValues.AddRange(_parameterAccess.SerializeForTargetMatch());

            return instrumentValues;
        }

        /// <summary>
        /// Runs after injected dependencies are set, so the deserialization notifier is available
        /// to subscribe to here.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;
        }
    }
}
