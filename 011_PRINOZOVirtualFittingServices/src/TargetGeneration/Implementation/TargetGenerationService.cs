/*
 * Builds per-preset fitting targets and raises a change event whenever anything that feeds them
 * changes. A request is validated, and then the preset's formula, environment, patient data and
 * target preferences are resolved. A maximum target is built first, and its output spectrum is
 * handed to the per-formula generator, which produces the soft, moderate and loud gain targets.
 * The maximum target is appended to the result when a maximum-category level was requested. After
 * dependency resolution, handlers on adjustments and features either raise Changed at once or,
 * during a suppression transaction, queue the preset index to be flushed when the outer
 * transaction finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation
{
    /// <summary>
    ///     Service that generates fitting targets.
    /// </summary>
    public class TargetGenerationService : ITargetGenerationService, IDetailedTargetGenerationService,
        IDependencyResolutionListener, IMatrixChangeListener
    {
        /// <summary>
        ///     Fitting formula lookup.
        /// </summary>
        [SubMembersNeedDependencies] private readonly IReadOnlyDictionary<FittingFormulaName, ITargetGenerator> _fittingFormulas;

        /// <summary>
        ///     Component that provide target that is used when calculating target
        /// </summary>
        [SubMembersNeedDependencies] private readonly IMaximumTargetProvider _maximumTargetProvider;

        /// <summary>
        ///     Component that provide threshold vales to be used in MPO-culling stage.
        /// </summary>
        [SubMembersNeedDependencies] private readonly IThresholdProvider _thresholdProvider;

        /// <summary>
        ///     Fitting configuration service.
        /// </summary>
        [NeedsDependency] private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        ///     Acoustic options feature.
        /// </summary>
        [NeedsDependency] private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        /// <summary>
        ///     Environment Service.
        /// </summary>
        [NeedsDependency] private readonly IEnvironmentsFeature _environmentsFeature;

        /// <summary>
        ///     Patient information service.
        /// </summary>
        [NeedsDependency] private readonly IPatientInformationFeature _patientInformationFeature;

        /// <summary>
        ///     Patient data.
        /// </summary>
        [NeedsDependency] private readonly INotifyingPatientData _notifyingPatientData;

        /// <summary>
        ///     Targets Preferences.
        /// </summary>
        [NeedsDependency] private readonly INotifyingTargetPreferences _notifyingTargetPreferences;

        /// <summary>
        /// Mixed level targets meco gain parameter provider
        /// </summary>
        [NeedsDependency] private readonly IMaximumMecoGainProvider _maximumMecoGainProvider;

        /// <summary>
        /// Measured Real Ear Data Feature
        /// </summary>
        [NeedsDependency(Required = false)] private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        /// <summary>
        /// Fitting Formula options service
        /// </summary>
        [NeedsDependency] private readonly IFittingFormulaOptions _fittingFormulaOptions;

        /// <summary>
        /// Target changed event suppressor
        /// </summary>
        [NeedsDependency] private readonly ITargetChangedEventSuppressor _targetChangedEventSuppressor;

        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Preset indices whose target changed while a suppression transaction was in progress; a
        /// null entry stands for a change not tied to any preset, and the set keeps one entry per
        /// index until the flush clears it.
        /// </summary>
        private readonly HashSet<int?> _presetsThatHaveHadTheirTargetChanged = new HashSet<int?>();

        /// <summary>
        ///     Create new instance of target generation service.
        /// </summary>
        /// <param name="fittingFormulas">List of fitting formula services</param>
        /// <param name="maximumTargetProvider">The maximum target provider</param>
        /// <param name="thresholdProvider">The threshold provider</param>
        /// <param name="logger">Logger.</param>
        public TargetGenerationService(IReadOnlyDictionary<FittingFormulaName, ITargetGenerator> fittingFormulas,
            IMaximumTargetProvider maximumTargetProvider,
            IThresholdProvider thresholdProvider,
            Logger logger)
        {
            // Only the formula lookup, maximum target provider and logger are checked here; the
            // threshold provider may be null, and the fields marked NeedsDependency are not
            // assigned in this constructor but are read later by OnDependenciesResolved.
            _fittingFormulas = fittingFormulas.ThrowIfNull(nameof(fittingFormulas));
            _maximumTargetProvider = maximumTargetProvider.ThrowIfNull(nameof(maximumTargetProvider));
            // No null check, so GetSplThresholds falls back to returning null when no threshold
            // provider was supplied.
            _thresholdProvider = thresholdProvider;
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        /// <summary>
        ///     See <see cref="ITargetGenerationService.GenerateTarget" />.
        /// </summary>
        public ITarget GenerateTarget(int presetIndex, IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType,
            int? binauralCorrectionOverride = null, EnvironmentName environmentOverride = null)
        {
            inputLevels.ThrowIfNull(nameof(inputLevels));
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            // The formula comes from the preset's fitting configuration, so callers of this
            // overload cannot choose it; GenerateTargetForFittingFormula is the path for an
            // explicit formula.
            FittingFormulaName fittingFormulaName = _fittingConfigurationFeature.GetFittingFormulaForPreset(presetIndex);

            return GenerateTarget(presetIndex, inputLevels, couplerMode, levelUnit, inputStimulusType, fittingFormulaName, binauralCorrectionOverride, null, environmentOverride);
        }

        /// <summary>
        ///     See <see cref="ITargetGenerationService.GenerateTargetForFittingFormula" />.
        /// </summary>
        public ITarget GenerateTargetForFittingFormula(FittingFormulaName fittingFormula, int presetIndex,
            IReadOnlyList<int> inputLevels, CouplerMode couplerMode, LevelUnit levelUnit,
            InputStimulusType inputStimulusType, int? binauralCorrectionOverride=null,  EnvironmentName environmentOverride=null)
        {
            fittingFormula.ThrowIfNull(nameof(fittingFormula));
            inputLevels.ThrowIfNull(nameof(inputLevels));
            presetIndex.ThrowIfNegative(nameof(presetIndex));

            return GenerateTarget(presetIndex, inputLevels, couplerMode, levelUnit, inputStimulusType, fittingFormula, binauralCorrectionOverride, null, environmentOverride);
        }


        /// <summary>
        ///  See <see cref="IDetailedTargetGenerationService.GenerateDetailedTarget" />.
        /// </summary>
        public IDetailedTarget  GenerateDetailedTarget (int presetIndex, IReadOnlyList<int> inputLevels,
            CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, int? binauralCorrectionOverride = null, 
            FittingFormulaName fittingFormulaNameOverride=null, EnvironmentName environmentOverride = null)
        {
            var targetCalculations = new Dictionary<InputLevelCategory, ISpectrumCalculation>();
            // An explicit formula override wins; otherwise the preset's configured formula is
            // used, and the same name is stored in the returned DetailedTarget.
            FittingFormulaName fittingFormulaName = fittingFormulaNameOverride ?? _fittingConfigurationFeature.GetFittingFormulaForPreset(presetIndex);
            // The ITarget result is discarded here; only the per-category calculations recorded
            // into targetCalculations during generation reach the caller, wrapped in the
            // DetailedTarget.
            GenerateTarget(presetIndex, inputLevels, couplerMode, levelUnit, inputStimulusType, fittingFormulaName, binauralCorrectionOverride, targetCalculations, environmentOverride);
            return new DetailedTarget(targetCalculations, fittingFormulaName);
        }

        #region IThresholdProviderService Implementation

        /// <summary>
        ///     See <see cref="ITargetGenerationService.GetSplThresholds" />.
        /// </summary>
        public Spectrum GetSplThresholds(CouplerMode couplerMode)
        {
            // Thresholds come from the live notifying patient data, not a snapshot, and the result
            // is null when no threshold provider exists.
            return _thresholdProvider?.GetSplThreshold(couplerMode, _notifyingPatientData);
        }

        #endregion IThresholdProviderService Implementation

        /// <summary>
        /// See <see cref="ITargetGenerationService.GenerateTargetForFittingFormula" />.
        /// </summary>
        private ITarget GenerateTarget(int presetIndex, IReadOnlyList<int> inputLevels, CouplerMode couplerMode, 
                LevelUnit levelUnit, InputStimulusType inputStimulusType, FittingFormulaName fittingFormula,
                int? binauralCorrectionOverride = null, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations = null,
                EnvironmentName environmentOverride = null)
        {
            // Duplicate input levels are rejected because each level's category becomes a
            // dictionary key below, and Dictionary.Add throws on a repeated key.
            inputLevels.ThrowIfNull(nameof(inputLevels)).ThrowIfHasDuplicate(nameof(inputLevels));
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            fittingFormula.ThrowIfNull(nameof(fittingFormula));
            // The ear comes from the fitting configuration's side position and is passed to the
            // generator; it also labels every log line.
            Side ear = _fittingConfigurationFeature.Side.Position.AsEnum();

            _categorizedLogger.Debug("Starting generation of " + fittingFormula + " target for " + ear);
            _categorizedLogger.Debug(FormattableString.Invariant($"Target inputs preset {presetIndex} {couplerMode} {levelUnit} {inputStimulusType} input levels {string.Join(",",inputLevels)}"));
            
            if (environmentOverride != null)
            {
                _categorizedLogger.Debug(FormattableString.Invariant($"Environment override  {environmentOverride}"));
            }

            if (binauralCorrectionOverride != null)
            {
                _categorizedLogger.Debug(FormattableString.Invariant($"Binaural correction override  {binauralCorrectionOverride.Value}"));
            }

            // Patient data and target preferences are converted once per call, so the maximum
            // target and the gain targets are computed from the same values even if the notifying
            // sources change meanwhile.
            IPatientData patientData = _notifyingPatientData.ToPatientData();
            ITargetPreferences targetPreferences = _notifyingTargetPreferences.ToTargetPreferences();

            // For the Dslio5Rule formula with an Adult patient type, the binaural correction is
            // forced to 0, which also stops the fallback to the preferences' binaural correction
            // below; for other patient types, any caller override is kept.
            if (_fittingFormulaOptions != null && fittingFormula == FittingFormulaName.Dslio5Rule)
            {
                binauralCorrectionOverride = _fittingFormulaOptions.PatientType == PatientType.Adult ? 0 : binauralCorrectionOverride;
            }

            // Picks the first requested level whose category is Max; FirstOrDefault yields 0 when
            // there is none, so a value of 0 is treated as no maximum level requested.
            int maximumOutputLevel = inputLevels.FirstOrDefault(key => FittingSpectrum.GetInputLevelCategory(key) == InputLevelCategory.Max);
            bool isMaximumInputContained = maximumOutputLevel != 0;

            if (targetCalculations != null && isMaximumInputContained)
            {
                // The Max calculation entry is created before the maximum target is generated, so
                // that the entry can be handed to the maximum target provider to fill in.
                targetCalculations.Add(InputLevelCategory.Max, SpectrumCalculation.CreateTarget(maximumOutputLevel, inputStimulusType));
            }

            // An environment override replaces the preset's environment; without one, presetIndex
            // must be a valid index into FeaturePresets.
            EnvironmentName envName = environmentOverride ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;
            // The non-acoustic flag is only passed to the maximum target provider; the gain
            // generator instead receives environmentOverride directly.
            bool isNonAcousticEnvironment = envName.IsNonAcousticEnvironment;

            _categorizedLogger.Debug("Generate maximum target for " + ear);

            // The calculation argument is the Max entry only when details are being recorded and a
            // maximum level was requested; otherwise null is passed.
            FittingSpectrum maximumTarget = _maximumTargetProvider.GenerateMaximumTarget(
                couplerMode, patientData, fittingFormula, isNonAcousticEnvironment, targetCalculations != null && isMaximumInputContained ? targetCalculations[InputLevelCategory.Max] : null);

            // An unsupported formula raises InvalidOperationException; this check runs only after
            // the maximum target has already been generated.
            if (!_fittingFormulas.ContainsKey(fittingFormula))
            {
                throw new InvalidOperationException("Fitting formula " + fittingFormula + " is not supported");
            }

            // Max-category levels are stripped out first, and the rest are normalized to exactly
            // three gain levels, so the generator always receives one level each for soft,
            // moderate and loud.
            IReadOnlyList<int> remainingLevelsForTargetGeneration = GetGainLevelsNeededForTargetGeneration(
                inputLevels.Where(x => FittingSpectrum.GetInputLevelCategory(x) != InputLevelCategory.Max).ToList(), 
                fittingFormula);

            // One calculation entry is recorded per normalized level, keyed by category; because
            // normalization yields one level per category, these keys do not collide with each
            // other or with the Max entry.
            if (targetCalculations != null)
            {
                foreach (int inputLevel in remainingLevelsForTargetGeneration)
                {
                    targetCalculations.Add(FittingSpectrum.GetInputLevelCategory(inputLevel), SpectrumCalculation.CreateTarget(inputLevel, inputStimulusType));
                }
            }

            ITargetGenerator generatorService = _fittingFormulas[fittingFormula];

            _categorizedLogger.Debug("Generate gain targets for " + ear);

            // An explicit binaural correction, including a forced 0 from the Dslio5Rule case,
            // takes precedence over the preferences value; the maximum target's output spectrum
            // and the calculation dictionary are handed on to the generator.
            ITarget target = generatorService.GenerateTarget(ear, presetIndex, remainingLevelsForTargetGeneration, 
                couplerMode, levelUnit, inputStimulusType, patientData, binauralCorrectionOverride ?? targetPreferences.BinauralCorrection,
                            targetPreferences.AirBoneGapCorrectionPercentage, maximumTarget.GetOutputSpectrum(), targetCalculations, environmentOverride);
            
            // if a maximum output was provided, add it to the results and we'll make sure the gain returned is for maximum output
            if (isMaximumInputContained)
            {
                ((Target)target).Add(maximumTarget.InputLevelCategory, maximumTarget);
            }

            // Logs every category's output spectrum to three decimals, including the maximum
            // target when it was added.
            foreach (KeyValuePair<InputLevelCategory, FittingSpectrum> levelTarget in target)
            {
                _categorizedLogger.Debug(FormattableString.Invariant($"Final Target {levelTarget.Key} {levelTarget.Value.GetOutputSpectrum().ToString("f3")}"));
            }

            _categorizedLogger.Debug("Done generating target for " + ear);

            return target;
        }

        /// <summary>
        /// Returns exactly three levels, in soft, moderate and loud order, whatever was requested.
        /// </summary>
        private static IReadOnlyList<int> GetGainLevelsNeededForTargetGeneration(IReadOnlyList<int> gainTargetInputs, FittingFormulaName fittingFormula)
        {
            // The Music formula ignores the requested levels and always uses 50, 65 and 80.
            if (fittingFormula == FittingFormulaName.Music)
            {
                return new[] { 50, 65, 80 };
            }

            // Only the first level in each category is used, and 0 from FirstOrDefault marks a
            // missing category.
            int soft = gainTargetInputs.FirstOrDefault(x => FittingSpectrum.GetInputLevelCategory(x) == InputLevelCategory.Soft);
            int moderate = gainTargetInputs.FirstOrDefault(x => FittingSpectrum.GetInputLevelCategory(x) == InputLevelCategory.Moderate);
            int loud = gainTargetInputs.FirstOrDefault(x => FittingSpectrum.GetInputLevelCategory(x) == InputLevelCategory.Loud);

            // A missing category takes its default; for example, if the only requested level is a
            // Soft-category 55, the result is 55, 65 and 80.
            return new List<int>
            {
                soft == 0 ? 50 : soft,
                moderate == 0 ? 65 : moderate,
                loud == 0 ? 80 : loud
            };
        }

        /// <summary>
        /// The event argument carries the preset index affected, or null when the change is not
        /// tied to a single preset.
        /// </summary>
        public event EventHandler<TargetChangedEventArgs> Changed;

        #region Implementation of IDependencyResolutionListener

        /// <summary>
        ///     See <see cref="IDependencyResolutionListener.OnDependenciesResolved" />.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // Fire events when nav position changes, which affects the entire feature.
            SubscribeToPositionChanged(_acousticOptionsFeature.ModelingVent);
            // Each adjustment is subscribed through a helper that skips null adjustments, so an
            // absent option adds no handler.
            SubscribeToPositionChanged(_acousticOptionsFeature.Earpiece);
            SubscribeToPositionChanged(_acousticOptionsFeature.Earbud);
            SubscribeToPositionChanged(_acousticOptionsFeature.FitDepth);
            SubscribeToPositionChanged(_acousticOptionsFeature.RicReceiverType);
            // Changes of fitting formula or side are treated as affecting every preset, so these
            // raise events with a null preset index.
            SubscribeToPositionChanged(_fittingConfigurationFeature.FittingFormula);
            SubscribeToPositionChanged(_fittingConfigurationFeature.Side);

            if (_acousticOptionsFeature != null)
            {
                _acousticOptionsFeature.ModelChanged += (sender, args) => FireOrQueueTargetChangedEvent();
            }

            _patientInformationFeature.AudiogramChanged += (sender, args) => FireOrQueueTargetChangedEvent();
            _notifyingPatientData.Changed += (sender, args) => FireOrQueueTargetChangedEvent();
            _notifyingTargetPreferences.Changed += (sender, args) => FireOrQueueTargetChangedEvent();
            // DSL target changes go through a filter that reacts only while Dslio5Rule is the
            // selected formula.
            _fittingFormulaOptions.DslioTargetChanged += OnDslioTargetChanged;

            // The measured real ear data dependency is optional, so it is subscribed only when
            // present.
            if (_measuredRealEarDataFeature != null)
            {
                _measuredRealEarDataFeature.ModelChanged += (sender, args) => FireOrQueueTargetChangedEvent();
            }

            foreach (IEnvironmentsFeaturePreset environmentsFeaturePreset in _environmentsFeature.FeaturePresets)
            {
                // Environment changes are the only source here that reports a specific preset,
                // captured per iteration from that preset's index.
                environmentsFeaturePreset.Environment.PositionChanged += (sender, args) => FireOrQueueTargetChangedEvent(environmentsFeaturePreset.PresetIndex);
            }

            // The last preset index announced during a flush, shared by the handler below across
            // transactions; int.MaxValue is a sentinel that matches no real preset or null.
            int? changedActiveForPreset = int.MaxValue;
            TargetChangedEventSuppressor.OuterTransactionFinished += (s, args) =>
            {
                // On the outer transaction's end, each queued index is announced once, since the
                // HashSet has already removed duplicates queued within the transaction.
                foreach (int? presetIndex in _presetsThatHaveHadTheirTargetChanged)
                {
                    int? originalChangedActiveForPreset = changedActiveForPreset;
                    int? innerChangedActiveForPreset = presetIndex;

                    if (originalChangedActiveForPreset == innerChangedActiveForPreset)
                    {
                        // This will only occur if this service has calculated that two preset settings will result in the same target
                        // based on the current settings.  In this scenario we will skip needlessly firing an additional TargetChanged
                        // event for a change that has no effect.  Note that this will only occur if the changes are consecutive.
                        // A -> B -> A  will result in 3 events firing
                        // A -> A -> A  will result in 1 event
                        //
                        // It would be better to not waste the CPU time calculating changes that don't need to be calculated, but
                        // we don't know that this would result in the same target until after we have already calculated it, and 
                        // the cost to do the calculation right now is higher than the minor overhead of occasionally firing an 
                        // unnecessary event.
                        return;
                    }

                    // The announced index is remembered so the comparison above can detect a
                    // repeat of the same preset.
                    changedActiveForPreset = presetIndex;
                    Changed?.Invoke(this, new TargetChangedEventArgs(presetIndex));
                }

                // After the queued indices have been announced, the queue and the sentinel are
                // reset so the next transaction starts fresh.
                _presetsThatHaveHadTheirTargetChanged.Clear();
                changedActiveForPreset = int.MaxValue;
            };
        }

        /// <summary>
        /// Generic so that any adjustment type can be subscribed; every position change is reported
        /// without a preset index.
        /// </summary>
        private void SubscribeToPositionChanged<T>(IAdjustment<T> adjustment)
        {
            if (adjustment != null)
            {
                adjustment.PositionChanged += (sender, args) => FireOrQueueTargetChangedEvent();
            }
        }

        /// <summary>
        /// While a suppression transaction is in progress, the change is only recorded and
        /// announced later by the OuterTransactionFinished handler; outside a transaction, Changed
        /// fires immediately, possibly with no subscribers.
        /// </summary>
        private void FireOrQueueTargetChangedEvent(int? presetIndex = null)
        {
            if (TargetChangedEventSuppressor.TransactionCurrentlyInProgress)
            {
                _presetsThatHaveHadTheirTargetChanged.Add(presetIndex);
            }
            else
            {
                Changed?.Invoke(this, new TargetChangedEventArgs(presetIndex));
            }
        }

        /// <summary>
        /// This exposes the injected suppressor, and both FireOrQueueTargetChangedEvent and
        /// OnDependenciesResolved read it through this property.
        /// </summary>
        public ITargetChangedEventSuppressor TargetChangedEventSuppressor => _targetChangedEventSuppressor;

        private void OnDslioTargetChanged(object sender, EventArgs e)
        {
            // The filter reads the formula position at event time, so the event is ignored if a
            // different formula is selected.
            if (_fittingConfigurationFeature.FittingFormula.Position == FittingFormulaName.Dslio5Rule)
            {
                FireOrQueueTargetChangedEvent();
            }
        }

        #endregion

        #region Implementation of IMatrixChangeListener

        /// <summary>
        /// Requires a Music entry in the formula lookup that is a FourSegmentMusicFittingFormula,
        /// because it is cast directly.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            FourSegmentMusicFittingFormula musicService = (FourSegmentMusicFittingFormula)_fittingFormulas[FittingFormulaName.Music];
            // The maximum channel gain for the new configuration is assigned before the calculator
            // is notified, so the calculator's own update sees the new limits.
            musicService.GainLimitApplier.Maximum2ccGainWithoutEnteringOclCalculator.MaximumChannelGain = _maximumMecoGainProvider.GetMaximumMecoGainParameterValues(newHearingAidConfiguration);
            musicService.GainLimitApplier.Maximum2ccGainWithoutEnteringOclCalculator.AfterMatrixChanged(newHearingAidConfiguration, newReceiver);
            // The target changes for all presets, so the event is raised or queued with a null
            // preset index.
            FireOrQueueTargetChangedEvent();
        }

        #endregion
    }
}
