/*
 * Holds the graph state for a real-ear composite measurement view: response curves in three
 * families (automatic initial, automatic validation, manual-adjust validation) at Soft, Average,
 * Loud and, for validation families, MPO levels, plus speech regions, prior targets and audiogram
 * overlays. Data arrives in bulk through LoadRemTargetMatchModel or piecemeal through
 * ProcessMeasurementData, and both route each curve by measurement type and input level into one
 * property. Setters raise change notifications so derived flags and AverageSpeechRegion stay
 * current for bindings. ShowSpeechRegion then picks which single region flag is set.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews.AutoRealEar;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PositiveEnumIndex = System.Int32;
using PositiveIntegralValue = System.Double;


namespace ProFit.Application.FittingViews.FittingGraphs.ViewModels.REM
{
    /// <summary>
    /// MEF export with NonShared creation, so each import receives its own instance and no curve
    /// state is shared between graphs.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CompositeMeasurementsViewModel: BinauralFittingViewModel
    {
        #region Member variables

        /// <summary>
        /// Automatic initial measurement curves, one slot per input level; MPO has no slot in this
        /// family.
        /// </summary>
        LevelCurveViewModel _softCurve;
        LevelCurveViewModel _averageCurve;
        LevelCurveViewModel _loudCurve;

        /// <summary>
        /// Automatic validation curves; unlike the initial family this one includes an MPO slot.
        /// </summary>
        LevelCurveViewModel _softValidationCurve;
        LevelCurveViewModel _averageValidationCurve;
        LevelCurveViewModel _loudValidationCurve;
        LevelCurveViewModel _mpoValidationCurve;

        /// <summary>
        /// Manual-adjust validation curves, filled only for
        /// MeasurementType.ManualAdjustValidationMeasurement.
        /// </summary>
        LevelCurveViewModel _softManualAdjustCurve;
        LevelCurveViewModel _averageManualAdjustCurve;
        LevelCurveViewModel _loudManualAdjustCurve;
        LevelCurveViewModel _mpoManualAdjustCurve;

        /// <summary>
        /// Speech regions built from a lower and an upper curve. Average has two slots so automatic
        /// and manual-adjust regions never overwrite each other.
        /// </summary>
        RegionViewModel _softSpeechRegion;
        RegionViewModel _averageSpeechRegion;
        RegionViewModel _averageManualAdjustSpeechRegion;
        RegionViewModel _loudSpeechRegion;

        /// <summary>
        /// Backing fields for the SoftTargetCurve, AverageTargetCurve and LoudTargetCurve
        /// properties.
        /// </summary>
        LevelCurveViewModel _previousSoftTargetCurve;
        LevelCurveViewModel _previousAverageTargetCurve;
        LevelCurveViewModel _previousLoudTargetCurve;

        CurveViewModel _airConductionThreshold;
        UncomfortableLevelViewModel _uncomfortableLevel;

        /// <summary>
        /// Visibility flags written only through ShowSpeechRegion and ClearMeasurements, since
        /// their setters are private.
        /// </summary>
        bool _showSoftSpeechRegion;
        bool _showAverageSpeechRegion;
        bool _showLoudSpeechRegion;

        #endregion Member variables


        #region Constructors

        /// <summary>
        /// MEF calls this constructor and passes the shared view-model context on to the base
        /// class.
        /// </summary>
        [ImportingConstructor]
        public CompositeMeasurementsViewModel([Import] IFittingViewModelContext vmContext)
            : base(vmContext)
        {
        }

        #endregion Constructors


        #region Public properties

        /// <summary>
        /// Filled by MEF property injection after construction, so it is not yet set while the
        /// constructor runs.
        /// </summary>
        [Import]
        public Framework.Components.FittingSide Side
        {
            get;
            set;
        }

        /// <summary>
        /// Source of truth for our Soft response curve.
        /// </summary>
        public LevelCurveViewModel SoftCurve
        {
            get => _softCurve;
            set
            {
                // HasAnySoftCurves is computed, so its notification is raised by hand, and only
                // when SetProperty reports that the curve actually changed.
                if (SetProperty(ref _softCurve, value))
                    OnPropertyChanged(nameof(HasAnySoftCurves));
            }
        }

        /// <summary>
        /// Source of truth for our Average response curve.
        /// </summary>
        public LevelCurveViewModel AverageCurve
        {
            get => _averageCurve;
            set
            {
                // No derived property depends on the Average curve, so only the plain notification
                // is raised here.
                SetProperty(ref _averageCurve, value);
            }
        }

        /// <summary>
        /// Source of truth for our Loud response curve.
        /// </summary>
        public LevelCurveViewModel LoudCurve
        {
            get => _loudCurve;
            set
            {
                if (SetProperty(ref _loudCurve, value))
                    OnPropertyChanged(nameof(HasAnyLoudCurves));
            }
        }

        /// <summary>
        /// Source of truth for our Soft validation response curve.
        /// </summary>
        public LevelCurveViewModel SoftValidationCurve
        {
            get => _softValidationCurve;
            set
            {
                if (SetProperty(ref _softValidationCurve, value))
                    OnPropertyChanged(nameof(HasAnySoftCurves));
            }
        }

        /// <summary>
        /// Source of truth for our Average validation response curve.
        /// </summary>
        public LevelCurveViewModel AverageValidationCurve
        {
            get => _averageValidationCurve;
            set
            {
                SetProperty(ref _averageValidationCurve, value);
            }
        }

        /// <summary>
        /// Source of truth for our Loud validation response curve.
        /// </summary>
        public LevelCurveViewModel LoudValidationCurve
        {
            get => _loudValidationCurve;
            set
            {
                if (SetProperty(ref _loudValidationCurve, value))
                    OnPropertyChanged(nameof(HasAnyLoudCurves));
            }
        }

        /// <summary>
        /// Source of truth for our MPO validation response curve.
        /// </summary>
        public LevelCurveViewModel MPOValidationCurve
        {
            get => _mpoValidationCurve;
            set
            {
                if (SetProperty(ref _mpoValidationCurve, value))
                    OnPropertyChanged(nameof(HasAnyMPOCurves));
            }
        }

        /// <summary>
        /// Source of truth for our Soft manual-adjust response curve.
        /// </summary>
        public LevelCurveViewModel SoftManualAdjustCurve
        {
            get => _softManualAdjustCurve;
            set
            {
                if (SetProperty(ref _softManualAdjustCurve, value))
                    OnPropertyChanged(nameof(HasAnySoftCurves));
            }
        }

        /// <summary>
        /// Source of truth for our Average manual-adjust response curve.
        /// </summary>
        public LevelCurveViewModel AverageManualAdjustCurve
        {
            get => _averageManualAdjustCurve;
            set
            {
                // Raises AverageSpeechRegion rather than a HasAny flag, because the presence of
                // this curve decides which Average region that getter returns.
                if (SetProperty(ref _averageManualAdjustCurve, value))
                    OnPropertyChanged(nameof(AverageSpeechRegion));
            }
        }

        /// <summary>
        /// Source of truth for our Loud manual-adjust response curve.
        /// </summary>
        public LevelCurveViewModel LoudManualAdjustCurve
        {
            get => _loudManualAdjustCurve;
            set
            {
                if (SetProperty(ref _loudManualAdjustCurve, value))
                    OnPropertyChanged(nameof(HasAnyLoudCurves));
            }
        }

        /// <summary>
        /// Source of truth for our MPO manual-adjust response curve.
        /// </summary>
        public LevelCurveViewModel MPOManualAdjustCurve
        {
            get => _mpoManualAdjustCurve;
            set
            {
                if (SetProperty(ref _mpoManualAdjustCurve, value))
                    OnPropertyChanged(nameof(HasAnyMPOCurves));
            }
        }

        /// <summary>
        /// Source of truth for the speech region.
        /// </summary>
        public RegionViewModel SoftSpeechRegion
        {
            get => _softSpeechRegion;
            set
            {
                SetProperty(ref _softSpeechRegion, value);
            }
        }

        /// <summary>
        /// Source of truth for the speech region.
        /// </summary>
        public RegionViewModel AverageSpeechRegion
        {
            // Returns the manual-adjust region whenever a manual-adjust Average curve exists, even
            // if that region is still null. For example, after the curve is loaded but before its
            // region is, this yields null although _averageSpeechRegion may hold a region.
            get =>
                AverageManualAdjustCurve != null
                ? AverageManualAdjustSpeechRegion
                : _averageSpeechRegion;
            // The setter always writes the automatic field, not what the getter returns, so
            // assigning and then reading can give different objects while a manual-adjust Average
            // curve exists.
            set
            {
                SetProperty(ref _averageSpeechRegion, value);
            }
        }

        /// <summary>
        /// Source of truth for the speech region.
        /// </summary>
        public RegionViewModel AverageManualAdjustSpeechRegion
        {
            get => _averageManualAdjustSpeechRegion;
            set
            {
                // Notifies AverageSpeechRegion too, since that getter may be returning this
                // region.
                if (SetProperty(ref _averageManualAdjustSpeechRegion, value))
                    OnPropertyChanged(nameof(AverageSpeechRegion));
            }
        }

        /// <summary>
        /// Source of truth for the speech region.
        /// </summary>
        public RegionViewModel LoudSpeechRegion
        {
            get => _loudSpeechRegion;
            set
            {
                SetProperty(ref _loudSpeechRegion, value);
            }
        }

        /// <summary>
        /// Target curve loaded from the match model, drawn for comparison with the measured Soft
        /// curves.
        /// </summary>
        public LevelCurveViewModel SoftTargetCurve
        {
            get => _previousSoftTargetCurve;
            set
            {
                SetProperty(ref _previousSoftTargetCurve, value);
            }
        }

        public LevelCurveViewModel AverageTargetCurve
        {
            get => _previousAverageTargetCurve;
            set
            {
                SetProperty(ref _previousAverageTargetCurve, value);
            }
        }

        public LevelCurveViewModel LoudTargetCurve
        {
            get => _previousLoudTargetCurve;
            set
            {
                SetProperty(ref _previousLoudTargetCurve, value);
            }
        }

        /// <summary>
        /// Audiogram threshold overlay; set to null when the loaded model carries none.
        /// </summary>
        public CurveViewModel AirConductionThreshold
        {
            get => _airConductionThreshold;
            set
            {
                SetProperty(ref _airConductionThreshold, value);
            }
        }

        public UncomfortableLevelViewModel UncomfortableLevel
        {
            get => _uncomfortableLevel;
            set
            {
                SetProperty(ref _uncomfortableLevel, value);
            }
        }

        /// <summary>
        /// True only while Soft is the selected level and a Soft region exists; see
        /// ShowSpeechRegion.
        /// </summary>
        public bool ShowSoftSpeechRegion
        {
            get => _showSoftSpeechRegion;
            private set
            {
                SetProperty(ref _showSoftSpeechRegion, value);
            }
        }

        public bool ShowAverageSpeechRegion
        {
            get => _showAverageSpeechRegion;
            private set
            {
                SetProperty(ref _showAverageSpeechRegion, value);
            }
        }

        public bool ShowLoudSpeechRegion
        {
            get => _showLoudSpeechRegion;
            private set
            {
                SetProperty(ref _showLoudSpeechRegion, value);
            }
        }

        /// <summary>
        /// Computed on each read; the Soft curve setters raise its notification when they change.
        /// </summary>
        public bool HasAnySoftCurves =>
            SoftCurve != null
            || SoftValidationCurve != null
            || SoftManualAdjustCurve != null;

        public bool HasAnyLoudCurves =>
            LoudCurve != null
            || LoudValidationCurve != null
            || LoudManualAdjustCurve != null;

        /// <summary>
        /// No automatic initial MPO curve exists, so only the two validation families count.
        /// </summary>
        public bool HasAnyMPOCurves =>
            MPOValidationCurve != null
            || MPOManualAdjustCurve != null;

        #endregion Public properties


        #region Public methods

        /// <summary>
        /// Resets every slot. The flags are forced false at the end, although the ShowSpeechRegion
        /// call inside ClearManualAdjustValidationMeasurements has already computed false, because
        /// all regions are null by then.
        /// </summary>
        public void ClearMeasurements()
        {
            SoftCurve = null;
            AverageCurve = null;
            LoudCurve = null;

            ClearValidationMeasurements();
            ClearManualAdjustValidationMeasurements();
            ClearPreviousTargetsAndAudiogramData();

            ShowSoftSpeechRegion =
            ShowAverageSpeechRegion =
            ShowLoudSpeechRegion = false;
        }

        public void ClearValidationMeasurements()
        {
            SoftValidationCurve = null;
            AverageValidationCurve = null;
            LoudValidationCurve = null;
            MPOValidationCurve = null;

            // Assigning AverageSpeechRegion clears only the automatic Average field; the
            // manual-adjust Average region is cleared in ClearManualAdjustValidationMeasurements.
            SoftSpeechRegion =
            AverageSpeechRegion =
            LoudSpeechRegion = null;
        }

        public void ClearManualAdjustValidationMeasurements()
        {
            SoftManualAdjustCurve = null;
            AverageManualAdjustCurve = null;
            // Clearing the curve before the region means AverageSpeechRegion falls back to the
            // automatic field from this point on.
            AverageManualAdjustSpeechRegion = null;
            LoudManualAdjustCurve = null;
            MPOManualAdjustCurve = null;

            // Re-evaluates visibility now that AverageSpeechRegion reads the automatic region
            // again; this also sets the Soft and Loud flags to false.
            ShowSpeechRegion(InputLevelCategory.Average);
        }

        public void ClearPreviousTargetsAndAudiogramData()
        {
            SoftTargetCurve = null;
            AverageTargetCurve = null;
            LoudTargetCurve = null;

            AirConductionThreshold = null;
            UncomfortableLevel = null;
        }

        /// <summary>
        /// At most one flag ends up true: the selected level's, and only if its region exists. MPO
        /// hides all three, and unlisted values leave the flags as they are.
        /// </summary>
        public void ShowSpeechRegion(InputLevelCategory inputLevelCategory)
        {
            switch (inputLevelCategory)
            {
                case InputLevelCategory.Soft:
                    ShowSoftSpeechRegion = SoftSpeechRegion != null;
                    ShowAverageSpeechRegion = false;
                    ShowLoudSpeechRegion = false;
                    break;

                case InputLevelCategory.Average:
                    ShowSoftSpeechRegion = false;
                    // Reads through the AverageSpeechRegion getter, so with a manual-adjust
                    // Average curve present the flag follows the manual-adjust region.
                    ShowAverageSpeechRegion = AverageSpeechRegion != null;
                    ShowLoudSpeechRegion = false;
                    break;

                case InputLevelCategory.Loud:
                    ShowSoftSpeechRegion = false;
                    ShowAverageSpeechRegion = false;
                    ShowLoudSpeechRegion = LoudSpeechRegion != null;
                    break;

                case InputLevelCategory.MPO:
                    ShowSoftSpeechRegion = false;
                    ShowAverageSpeechRegion = false;
                    ShowLoudSpeechRegion = false;
                    break;

                default:
                    break;
            }
        }

        #endregion Public methods


        #region Private functions

        /// <summary>
        /// Wraps a target model and stores it in the slot for its level. Only Soft, Average and
        /// Loud have target slots; any other level throws.
        /// </summary>
        void InitializeTarget(InputLevelCategory inputLevelCategory, LevelCurveSetModel<PositiveEnumIndex, PositiveIntegralValue> targetModel)
        {
            var viewModel = new LevelCurveViewModel(targetModel);

            switch (inputLevelCategory)
            {
                case InputLevelCategory.Soft:
                    SoftTargetCurve = viewModel;
                    break;

                case InputLevelCategory.Average:
                    AverageTargetCurve = viewModel;
                    break;

                case InputLevelCategory.Loud:
                    LoudTargetCurve = viewModel;
                    break;

                default:
                    throw new System.NotImplementedException($"Unhandled {nameof(InputLevelCategory)}: {inputLevelCategory}.");
            }
        }

        void InitializeAirConductionThresholdAndUncomfortableLevel(
            CurveSetModel<PositiveEnumIndex, PositiveIntegralValue> airConductionThresholdModel,
            UncomfortableLevelModel uncomfortableLevelModel)
        {
            // Each overlay is rebuilt from its model, or set to null when the model is null, so a
            // model without audiogram data clears any earlier overlay.
            AirConductionThreshold = airConductionThresholdModel == null ? null : new CurveViewModel(airConductionThresholdModel);
            UncomfortableLevel = uncomfortableLevelModel == null ? null : new UncomfortableLevelViewModel(uncomfortableLevelModel.Data, uncomfortableLevelModel.Type);
        }

        /// <summary>
        /// Wraps a measurement model and stores it in the slot picked by type and level. Each valid
        /// pair returns from inside the nested switch; any pair that falls out, such as
        /// AutomaticInitialMeasurement with MPO, reaches the throw at the end.
        /// </summary>
        void InitializeMeasurement(MeasurementType measurementType, InputLevelCategory inputLevelCategory, LevelCurveSetModel<PositiveEnumIndex, PositiveIntegralValue> measurementModel)
        {
            // Checked with ThrowIfNull before wrapping, unlike InitializeSpeechRegion, which
            // accepts a null model.
            measurementModel.ThrowIfNull(nameof(measurementModel));

            var viewModel = new LevelCurveViewModel(measurementModel);

            switch (measurementType)
            {
                case MeasurementType.AutomaticInitialMeasurement:
                    switch (inputLevelCategory)
                    {
                        case InputLevelCategory.Soft:
                            SoftCurve = viewModel;
                            return;

                        case InputLevelCategory.Average:
                            AverageCurve = viewModel;
                            return;

                        case InputLevelCategory.Loud:
                            LoudCurve = viewModel;
                            return;
                    }
                    break;

                case MeasurementType.AutomaticValidationMeasurement:
                    switch (inputLevelCategory)
                    {
                        case InputLevelCategory.Soft:
                            SoftValidationCurve = viewModel;
                            return;

                        case InputLevelCategory.Average:
                            AverageValidationCurve = viewModel;
                            return;

                        case InputLevelCategory.Loud:
                            LoudValidationCurve = viewModel;
                            return;

                        case InputLevelCategory.MPO:
                            MPOValidationCurve = viewModel;
                            return;
                    }
                    break;

                case MeasurementType.ManualAdjustValidationMeasurement:
                    switch (inputLevelCategory)
                    {
                        case InputLevelCategory.Soft:
                            SoftManualAdjustCurve = viewModel;
                            return;

                        case InputLevelCategory.Average:
                            AverageManualAdjustCurve = viewModel;
                            return;

                        case InputLevelCategory.Loud:
                            LoudManualAdjustCurve = viewModel;
                            return;

                        case InputLevelCategory.MPO:
                            MPOManualAdjustCurve = viewModel;
                            return;
                    }
                    break;
            }

            throw new System.InvalidOperationException($"Unexpected combination of {nameof(MeasurementType)} and {nameof(InputLevelCategory)}: {measurementType}, {inputLevelCategory}");
        }

        /// <summary>
        /// Builds a region view model, or null when the model is null, which clears the slot. Soft
        /// and Loud ignore the measurement type, Average splits by it, and MPO or other levels are
        /// ignored without error.
        /// </summary>
        void InitializeSpeechRegion(MeasurementType measurementType, InputLevelCategory inputLevelCategory, LevelCurveSetModel<PositiveEnumIndex, PositiveIntegralValue> measurementModel)
        {
            var viewModel = measurementModel == null ? null : new RegionViewModel(measurementModel);

            switch (inputLevelCategory)
            {
                case InputLevelCategory.Soft:
                    SoftSpeechRegion = viewModel;
                    return;

                case InputLevelCategory.Average:
                    if (measurementType == MeasurementType.ManualAdjustValidationMeasurement)
                        AverageManualAdjustSpeechRegion = viewModel;
                    else
                        AverageSpeechRegion = viewModel;
                    return;

                case InputLevelCategory.Loud:
                    LoudSpeechRegion = viewModel;
                    return;
            }
        }

        /// <summary>
        /// Adds one incoming curve to its slot. When a view model already exists it is updated in
        /// place, so the same instance stays bound. Otherwise a new model is built from the level,
        /// the input level and this single curve and stored through InitializeMeasurement.
        /// </summary>
        void ProcessCurveMeasurementData(MeasurementType measurementType, InputLevelCategory inputLevelCategory, PositiveEnumIndex inputLevel, SortedList<PositiveEnumIndex, PositiveIntegralValue> curveData)
        {
            // ThrowIfNullOrEmpty guards the curve; ProcessMeasurementData already skips null or
            // empty curves, so this matters only for other callers.
            curveData.ThrowIfNullOrEmpty(nameof(curveData));

            LevelCurveViewModel viewModel;

            // Same type and level mapping as InitializeMeasurement, but unsupported pairs throw
            // NotImplementedException here instead of InvalidOperationException.
            switch (measurementType)
            {
                case MeasurementType.AutomaticInitialMeasurement:
                    switch (inputLevelCategory)
                    {
                        case InputLevelCategory.Soft:
                            viewModel = SoftCurve;
                            break;

                        case InputLevelCategory.Average:
                            viewModel = AverageCurve;
                            break;

                        case InputLevelCategory.Loud:
                            viewModel = LoudCurve;
                            break;

                        default:
                            throw new System.NotImplementedException($"Measurement type {measurementType} and/or input level {inputLevelCategory} not implemented.");
                    }
                    break;

                case MeasurementType.AutomaticValidationMeasurement:
                    switch (inputLevelCategory)
                    {
                        case InputLevelCategory.Soft:
                            viewModel = SoftValidationCurve;
                            break;

                        case InputLevelCategory.Average:
                            viewModel = AverageValidationCurve;
                            break;

                        case InputLevelCategory.Loud:
                            viewModel = LoudValidationCurve;
                            break;

                        case InputLevelCategory.MPO:
                            viewModel = MPOValidationCurve;
                            break;

                        default:
                            throw new System.NotImplementedException($"Measurement type {measurementType} and/or input level {inputLevelCategory} not implemented.");
                    }
                    break;

                case MeasurementType.ManualAdjustValidationMeasurement:
                    switch (inputLevelCategory)
                    {
                        case InputLevelCategory.Soft:
                            viewModel = SoftManualAdjustCurve;
                            break;

                        case InputLevelCategory.Average:
                            viewModel = AverageManualAdjustCurve;
                            break;

                        case InputLevelCategory.Loud:
                            viewModel = LoudManualAdjustCurve;
                            break;

                        case InputLevelCategory.MPO:
                            viewModel = MPOManualAdjustCurve;
                            break;

                        default:
                            throw new System.NotImplementedException($"Measurement type {measurementType} and/or input level {inputLevelCategory} not implemented.");
                    }
                    break;

                default:
                    throw new System.NotImplementedException($"Measurement type {measurementType} and/or input level {inputLevelCategory} not implemented.");
            }

            if (viewModel != null)
            {
                // Passes a set of one curve; the region path below passes two.
                viewModel.UpdateCurveSet(new[] { curveData });
            }
            else
            {
                var model = new LevelCurveSetModel<PositiveEnumIndex, PositiveIntegralValue>(inputLevelCategory, inputLevel, new[] { curveData });
                InitializeMeasurement(measurementType, inputLevelCategory, model);
            }
        }

        /// <summary>
        /// Like ProcessCurveMeasurementData but for a two-curve region. The lower curve comes first
        /// and the upper second, both when updating and when creating.
        /// </summary>
        void ProcessSpeechRegionMeasurementData(MeasurementType measurementType, InputLevelCategory inputLevelCategory, PositiveEnumIndex inputLevel, SortedList<PositiveEnumIndex, PositiveIntegralValue> lowerCurveData, SortedList<PositiveEnumIndex, PositiveIntegralValue> upperCurveData)
        {
            // MPO has no speech region, so its data is dropped before validation and throws
            // nothing.
            if (inputLevelCategory == InputLevelCategory.MPO)
                return;

            lowerCurveData.ThrowIfNullOrEmpty(nameof(lowerCurveData));
            upperCurveData.ThrowIfNullOrEmpty(nameof(upperCurveData));

            RegionViewModel viewModel;

            switch (inputLevelCategory)
            {
                case InputLevelCategory.Soft:
                    viewModel = SoftSpeechRegion;
                    break;

                case InputLevelCategory.Average:
                    // Average keeps two regions apart, so manual-adjust data never overwrites the
                    // automatic validation region. The automatic region is read from its field,
                    // since AverageSpeechRegion yields the manual-adjust region whenever a
                    // manual-adjust Average curve exists.
                    viewModel = measurementType == MeasurementType.ManualAdjustValidationMeasurement
                        ? AverageManualAdjustSpeechRegion
                        : _averageSpeechRegion;
                    break;

                case InputLevelCategory.Loud:
                    viewModel = LoudSpeechRegion;
                    break;

                default:
                    throw new System.NotImplementedException($"Measurement type {measurementType} and/or input level {inputLevelCategory} not implemented.");
            }

            // An existing region is updated in place. Otherwise a new one is created and routed by
            // InitializeSpeechRegion, which again sends Average manual-adjust data to its own
            // slot.
            if (viewModel != null)
            {
                viewModel.UpdateCurveSet(new[] { lowerCurveData, upperCurveData });
            }
            else
            {
                var model = new LevelCurveSetModel<PositiveEnumIndex, PositiveIntegralValue>(inputLevelCategory, inputLevel, new[] { lowerCurveData, upperCurveData });
                InitializeSpeechRegion(measurementType, inputLevelCategory, model);
            }
        }

        #endregion Private functions


        #region Public functions

        /// <summary>
        /// Entry point for incremental measurement data. A null or empty curve list skips the curve
        /// step, and the region step runs only when both boundary lists have data.
        /// </summary>
        public void ProcessMeasurementData(MeasurementType measurementType, InputLevelCategory inputLevelCategory, PositiveEnumIndex inputLevel, SortedList<PositiveEnumIndex, PositiveIntegralValue> curveData, SortedList<PositiveEnumIndex, PositiveIntegralValue> regionLowerCurveData, SortedList<PositiveEnumIndex, PositiveIntegralValue> regionUpperCurveData)
        {
            if (curveData != null && curveData.Any())
            {
                ProcessCurveMeasurementData(measurementType, inputLevelCategory, inputLevel, curveData);
            }

            if (regionLowerCurveData != null && regionLowerCurveData.Any() && regionUpperCurveData != null && regionUpperCurveData.Any())
            {
                ProcessSpeechRegionMeasurementData(measurementType, inputLevelCategory, inputLevel, regionLowerCurveData, regionUpperCurveData);
            }

            // Runs even when both steps were skipped, so each call moves the visible region to
            // this level. For example, an MPO call with only curve data hides every region.
            ShowSpeechRegion(inputLevelCategory);
        }

        /// <summary>
        /// Fills the view from a stored match model in a fixed order: targets, audiogram overlays,
        /// the three curve families, automatic regions, manual-adjust regions, then visibility. It
        /// does not clear first, so curve and region slots that the model does not supply keep
        /// their current values.
        /// </summary>
        public void LoadRemTargetMatchModel(RemTargetMatchModel model, bool hidePostAdjustmentCurvesWhenManualAdjustValidationCurvesExist = false)
        {
            model.ThrowIfNull(nameof(model));

            // Average targets are always loaded. Soft and Loud targets are loaded only when the
            // model has measurements at that level, and MPO targets are skipped by the switch.
            if (model.HasAnyTargets)
            {
                foreach (var curveModel in model.Targets)
                {
                    switch (curveModel.InputLevelCategory)
                    {
                        case InputLevelCategory.Soft:
                        case InputLevelCategory.Average:
                        case InputLevelCategory.Loud:
                            if (curveModel.InputLevelCategory != InputLevelCategory.Soft || model.HasAnySoftMeasurements)
                            {
                                if (curveModel.InputLevelCategory != InputLevelCategory.Loud || model.HasAnyLoudMeasurements)
                                {
                                    InitializeTarget(curveModel.InputLevelCategory, curveModel);
                                }
                            }
                            break;
                    }
                }
            }
            // Runs even when the model has no targets, so missing overlay data here clears
            // existing overlays.
            InitializeAirConductionThresholdAndUncomfortableLevel(model.AirConductionThreshold, model.UncomfortableLevel);

            if (model.HasAnyAutomaticInitialMeasurements)
            {
                foreach (var measurement in model.MostRecentAutomaticInitialMeasurements)
                {
                    InitializeMeasurement(MeasurementType.AutomaticInitialMeasurement, measurement.Key, measurement.Value);
                }
            }

            if (model.HasAnyAutomaticValidationMeasurements)
            {
                foreach (var measurement in model.MostRecentAutomaticValidationMeasurements)
                {
                    InitializeMeasurement(MeasurementType.AutomaticValidationMeasurement, measurement.Key, measurement.Value);
                }
            }

            // Manual-adjust curves come after automatic validation curves so the optional hiding
            // below can remove validation curves that were just loaded.
            if (model.HasAnyManualAdjustValidationMeasurements)
            {
                foreach (var measurement in model.MostRecentManualAdjustValidationMeasurements)
                {
                    InitializeMeasurement(MeasurementType.ManualAdjustValidationMeasurement, measurement.Key, measurement.Value);

                    // For each level with a manual-adjust curve, the matching automatic validation
                    // curve is set to null. MPO validation curves are kept, and any level outside
                    // the four listed throws.
                    if (hidePostAdjustmentCurvesWhenManualAdjustValidationCurvesExist)
                    {
                        switch (measurement.Key)
                        {
                            case InputLevelCategory.MPO:
                                break;

                            case InputLevelCategory.Soft:
                                SoftValidationCurve = null;
                                break;

                            case InputLevelCategory.Average:
                                AverageValidationCurve = null;
                                break;

                            case InputLevelCategory.Loud:
                                LoudValidationCurve = null;
                                break;

                            default:
                                throw new System.InvalidOperationException($"Unexpected {nameof(InputLevelCategory)} for manual adjust adjustment response curves: {measurement.Key}");
                        }
                    }
                }
            }

            if (model.HasAnyAutomaticValidationSpeechRegions)
            {
                foreach (var measurement in model.MostRecentAutomaticValidationSpeechRegions)
                {
                    InitializeSpeechRegion(MeasurementType.AutomaticValidationMeasurement, measurement.Key, measurement.Value);
                }
            }

            // Loaded after the manual-adjust curves. Until this loop runs, AverageSpeechRegion may
            // return a null manual-adjust region even though the automatic one is already set.
            if (model.HasAnyManualAdjustValidationSpeechRegions)
            {
                foreach (var measurement in model.MostRecentManualAdjustValidationSpeechRegions)
                {
                    InitializeSpeechRegion(MeasurementType.ManualAdjustValidationMeasurement, measurement.Key, measurement.Value);
                }
            }

            // Runs last, after both region families are in place, so the Average flag reflects
            // whichever region AverageSpeechRegion now selects.
            ShowSpeechRegion(InputLevelCategory.Average);
        }

        #endregion Public functions
    }
}
