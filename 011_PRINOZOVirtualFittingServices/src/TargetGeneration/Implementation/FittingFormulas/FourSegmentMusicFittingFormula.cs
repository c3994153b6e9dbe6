/*
 * Builds a music-program gain target for one side and preset. It takes a native music target,
 * reduces it to three speech-stimulus fitting spectra at 50, 65 and 80 dB, and runs them through a
 * fixed chain of correction components. GenerateTarget drives the work: CreateMusicNativeTarget
 * makes the three starting spectra in 2cc, dB SPL form. ProcessResults then passes them through
 * the injected components, each taking the previous step's output, and ends by converting to the
 * caller's coupler mode, level unit and stimulus type. A non-null targetCalculations dictionary
 * receives the native spectra and is handed to the stages that accept it. The class keeps no
 * per-call state of its own, since its fields are readonly dependencies.
 */
namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulas
{
   using System;
   using System.Collections.Generic;
   using System.Linq;

   using PRINOZO.Common.ComponentFramework;
   using PRINOZO.Common.ComponentFramework.Data;
   using PRINOZO.Common.Extensions.System;
   using PRINOZO.Common.Logging;
   using PRINOZO.VirtualFitting.ComponentFramework.Data;
   using PRINOZO.VirtualFitting.Features.Environments;
   using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
   using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
   using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;

   /// <summary>
   /// Target generator reported as the Music formula. An instance can only produce targets once
   /// every constructor argument is set and the two NeedsDependency fields hold instances.
   /// </summary>
   public class FourSegmentMusicFittingFormula : ITargetGenerator
   {
      #region Fields

      /// <summary>
      /// Produces the raw per-frequency knee data that CreateMusicNativeTarget reduces to three
      /// spectra. The components declared below it are called once each, in a fixed order, by
      /// ProcessResults.
      /// </summary>
      [SubMembersNeedDependencies] private readonly IMusicTargetGenerator _musicTargetGenerator;

      [SubMembersNeedDependencies] private readonly ITargetVentInteractionMinimizer _targetVentInteractionMinimizer;

      [SubMembersNeedDependencies] private readonly IAirBoneGapCorrector _airBoneGapCorrector;

      [SubMembersNeedDependencies] private readonly IFourSegmentHighFrequencyRollOffApplier _highFrequencyRollOffApplier;

      [SubMembersNeedDependencies] private readonly IBinauralCorrectionApplier _binauralCorrectionApplier;

      [SubMembersNeedDependencies] private readonly IInsertionGainNonNegativeCorrector _insertionGainNonNegativeCorrector;

      [SubMembersNeedDependencies] private readonly IFrequencySetConverter _frequencySetConverter;

      [SubMembersNeedDependencies] private readonly ILowFrequencyRuleApplier _lowFrequencyRuleApplier;

      [SubMembersNeedDependencies] private readonly IGainLimitApplier _gainLimitApplier;

      /// <summary>
      /// The constructor does not assign this field, yet CreateMusicNativeTarget calls it on every
      /// run. It must therefore be populated before GenerateTarget is used.
      /// </summary>
      [NeedsDependency] private readonly IInputStimulusProviderService _inputStimulusProviderService;

      /// <summary>
      /// Also left unassigned by the constructor. It is only read when the environment override
      /// does not decide whether the preset's environment is non-acoustic.
      /// </summary>
      [NeedsDependency] private readonly IEnvironmentsFeature _environmentsFeature;

      [SubMembersNeedDependencies] private readonly ITargetOffsetApplier _targetOffsetApplier;

      [SubMembersNeedDependencies] private readonly ITargetViewConverter _targetViewConverter;

      /// <summary>
      /// Bound in the constructor with this instance as its category. It is used only to write the
      /// three native spectra at debug level.
      /// </summary>
      private readonly ICategorizedLogger _categorizedLogger;

      /// <summary>
      /// Music-specific offset step. It runs after the low-frequency rule and just before view
      /// conversion, whereas _targetOffsetApplier runs much earlier in the chain.
      /// </summary>
      private readonly IMusicTargetOffsetApplier _musicTargetOffsetApplier;

      #endregion

      #region Constructors

      /// <summary>
      /// Each argument is passed through ThrowIfNull with its parameter name, and the returned
      /// value is stored. This rejects missing dependencies at construction rather than partway
      /// through a target calculation.
      /// </summary>
      public FourSegmentMusicFittingFormula(IMusicTargetGenerator musicTargetGenerator,
                                            ITargetVentInteractionMinimizer targetVentInteractionMinimizer,
                                            IAirBoneGapCorrector airBoneGapCorrector,
                                            IFourSegmentHighFrequencyRollOffApplier highFrequencyRollOffApplier,
                                            IBinauralCorrectionApplier binauralCorrectionApplier,
                                            IInsertionGainNonNegativeCorrector insertionGainNonNegativeCorrector,
                                            IFrequencySetConverter frequencySetConverter,
                                            ILowFrequencyRuleApplier lowFrequencyRuleApplier,
                                            ITargetOffsetApplier targetOffsetApplier,
                                            ITargetViewConverter targetViewConverter,
                                            IGainLimitApplier gainLimitApplier,
                                            IMusicTargetOffsetApplier musicTargetOffsetApplier,
                                            Logger logger)
      {
         _musicTargetGenerator = musicTargetGenerator.ThrowIfNull(nameof(musicTargetGenerator));
         _targetVentInteractionMinimizer = targetVentInteractionMinimizer.ThrowIfNull(nameof(targetVentInteractionMinimizer));
         _airBoneGapCorrector = airBoneGapCorrector.ThrowIfNull(nameof(airBoneGapCorrector));
         _highFrequencyRollOffApplier = highFrequencyRollOffApplier.ThrowIfNull(nameof(highFrequencyRollOffApplier));
         _binauralCorrectionApplier = binauralCorrectionApplier.ThrowIfNull(nameof(binauralCorrectionApplier));
         _insertionGainNonNegativeCorrector = insertionGainNonNegativeCorrector.ThrowIfNull(nameof(insertionGainNonNegativeCorrector));
         _frequencySetConverter = frequencySetConverter.ThrowIfNull(nameof(frequencySetConverter));
         _lowFrequencyRuleApplier = lowFrequencyRuleApplier.ThrowIfNull(nameof(lowFrequencyRuleApplier));
         _targetOffsetApplier = targetOffsetApplier.ThrowIfNull(nameof(targetOffsetApplier));
         _targetViewConverter = targetViewConverter.ThrowIfNull(nameof(targetViewConverter));
         _gainLimitApplier = gainLimitApplier.ThrowIfNull(nameof(gainLimitApplier));
         _musicTargetOffsetApplier = musicTargetOffsetApplier.ThrowIfNull(nameof(musicTargetOffsetApplier));
         // The logger itself is not kept. Only the categorized logger bound to this instance is
         // stored.
         _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
      }

      #endregion

      #region Properties

      /// <summary>
      /// Passed as the formula identifier to the input stimulus lookup and to most pipeline stages,
      /// so those stages see this target as the Music formula.
      /// </summary>
      public FittingFormulaName FittingFormulaName => FittingFormulaName.Music;

      /// <summary>
      /// Exposes the same gain limit component that ProcessResults calls. Callers reach the
      /// instance that shapes this formula's results, not a separate copy.
      /// </summary>
      public IGainLimitApplier GainLimitApplier => _gainLimitApplier;

      #endregion

      #region Methods

      /// <summary>
      /// Returns a Target holding one processed spectrum per input level category. If inputLevels
      /// is empty, the Target contains no spectra. environmentOverride, when given, replaces the
      /// preset's environment in the non-acoustic check and is forwarded to the stages that accept
      /// it.
      /// </summary>
      public ITarget GenerateTarget(Side side,
                                    int presetIndex,
                                    IReadOnlyList<int> inputLevels,
                                    CouplerMode couplerMode,
                                    LevelUnit levelUnit,
                                    InputStimulusType inputStimulusType,
                                    IPatientData patientData,
                                    int binauralCorrection,
                                    double airBoneGapCorrectionPercentage,
                                    Spectrum maxTarget,
                                    IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
                                    EnvironmentName environmentOverride = null)
      {
         // maxTarget is only consumed by the final view conversion. Checking it first makes a
         // missing value fail before the native target and pipeline run.
         maxTarget.ThrowIfNull(nameof(maxTarget));

         var target = new Target(patientData, FittingFormulaName.IsLinearFittingFormula, FittingFormulaName, false);

         // Enumerable.Any throws ArgumentNullException for a null list. Beyond this emptiness
         // check, the spectra built below are always for 50, 65 and 80 dB and are not taken from
         // inputLevels.
         if (!inputLevels.Any()) return target;

         // Produces three native spectra keyed 50, 65 and 80. If targetCalculations is non-null,
         // their results are recorded there as a side effect.
         var musicNativeTargetDictionary = CreateMusicNativeTarget(side, presetIndex, targetCalculations, environmentOverride);

         // Threads the native spectra through every correction stage and the final view
         // conversion. The result is again keyed by input level.
         var target20Db100Db = ProcessResults(side,
                                              presetIndex,
                                              couplerMode,
                                              levelUnit,
                                              inputStimulusType,
                                              binauralCorrection,
                                              airBoneGapCorrectionPercentage,
                                              maxTarget,
                                              musicNativeTargetDictionary,
                                              targetCalculations,
                                              environmentOverride);

         // The integer keys are dropped here. Each spectrum is filed under its own
         // InputLevelCategory, which the Target exposes to callers.
         foreach (var item in target20Db100Db)
         {
            target.Add(item.Value.InputLevelCategory, item.Value);
         }

         return target;
      }

      /// <summary>
      /// Turns the music generator's knee-point data for one side into three third-octave
      /// FittingSpectrum objects. Each is paired with a speech stimulus band at 50, 65 or 80 dB and
      /// fixed at 2cc and dB SPL.
      /// </summary>
      private IReadOnlyDictionary<int,FittingSpectrum> CreateMusicNativeTarget(Side side,
                                                                               int presetIndex,
                                                                               IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
                                                                               EnvironmentName environmentOverride = null)
      {
         // Each entry maps a frequency to an indexable list of knee points. Every list needs at
         // least four entries, because indexes 2 and 3 are read below.
         var musicNativeTarget = _musicTargetGenerator.GenerateTarget(side).GetInputGainTargets();

         var dictionarySoftInputLevel = new Dictionary<int, double>();
         var dictionaryModerateInputLevel = new Dictionary<int, double>();
         var dictionaryLoudInputLevel = new Dictionary<int, double>();
         var dictionaryLowInputLevel = new Dictionary<int, double>();
         var dictionaryHighInputLevel = new Dictionary<int, double>();
         var dictionaryAverageInputLevel = new Dictionary<int, double>();

         // Dictionary.Add throws ArgumentException if the same frequency appears twice in the
         // generator's output.
         foreach (var kvp in musicNativeTarget)
         {
            var frequency = kvp.Key;
            var knee = kvp.Value;
            // Soft and moderate share the gain of knee[2], and loud uses knee[3]. For example, if
            // at 1000 Hz knee[2].Gain is 20 and knee[3].Gain is 12, the soft and moderate spectra
            // both hold 20 at 1000 Hz and the loud spectrum holds 12.
            dictionarySoftInputLevel.Add(frequency, knee[2].Gain);
            dictionaryModerateInputLevel.Add(frequency, knee[2].Gain);
            dictionaryLoudInputLevel.Add(frequency, knee[3].Gain);
            dictionaryLowInputLevel.Add(frequency, knee[2].InputLevel);
            dictionaryHighInputLevel.Add(frequency, knee[3].InputLevel);
            dictionaryAverageInputLevel.Add(frequency, (knee[2].InputLevel + knee[3].InputLevel) / 2);
         }

         // An explicit override decides the environment type. Only when it does not decide is the
         // environment of the preset at presetIndex consulted, which requires presetIndex to be a
         // valid index into FeaturePresets.
         var isNonAcousticEnvironment = environmentOverride?.IsNonAcousticEnvironment
                                        ?? _environmentsFeature
                                              .FeaturePresets[presetIndex]
                                              .Environment
                                              .Position
                                              .IsNonAcousticEnvironment;

         // Dictionary enumerates Keys and Values in matching order, so each gain stays paired with
         // its frequency in the Spectrum and its SpectrumDefinition.
         var soft = new Spectrum(dictionarySoftInputLevel.Values,
                                 new SpectrumDefinition(dictionarySoftInputLevel.Keys));
         var moderate = new Spectrum(dictionaryModerateInputLevel.Values,
                                     new SpectrumDefinition(dictionaryModerateInputLevel.Keys));
         var loud = new Spectrum(dictionaryLoudInputLevel.Values, new SpectrumDefinition(dictionaryLoudInputLevel.Keys));
         // Requests third-octave speech stimuli for the same three levels, on the frequency
         // converter's output definition. The acoustic flag passed is the inverse of
         // isNonAcousticEnvironment.
         var thirdOctaveBandwidthInputStimulus = _inputStimulusProviderService
                                                .GetThirdOctaveBandwidthInputStimulus(new[] {50, 65, 80},
                                                                                      InputStimulusType.Speech,
                                                                                      0,
                                                                                      FittingFormulaName,
                                                                                      _frequencySetConverter.OutputDefinition,
                                                                                      !isNonAcousticEnvironment,
                                                                                      true);

         // Bands are chosen by level, whatever the local names say. The 50 dB band goes with soft,
         // 65 with moderate and 80 with loud in the dictionary below.
         var lowThirdOctaveBand = thirdOctaveBandwidthInputStimulus[50];
         var highThirdOctaveBand = thirdOctaveBandwidthInputStimulus[65];
         var averageThirdOctaveBand = thirdOctaveBandwidthInputStimulus[80];

         _categorizedLogger.Debug("Music soft native target", soft);
         _categorizedLogger.Debug("Music moderate native target", moderate);
         _categorizedLogger.Debug("Music loud native target", loud);

         // The keys match each spectrum's own level. All three start as 2cc, speech, dB SPL, and
         // the caller's coupler mode, level unit and stimulus type are applied only at the end of
         // ProcessResults.
         var musicNativeTargetDictionary = new Dictionary<int, FittingSpectrum>
         {
            {
               50,
               new FittingSpectrum(soft,
                                   Bandwidth.ThirdOctave,
                                   lowThirdOctaveBand,
                                   50,
                                   CouplerMode.TwoCc,
                                   InputStimulusType.Speech,
                                   LevelUnit.DbSpl)
            },
            {
               65,
               new FittingSpectrum(moderate,
                                   Bandwidth.ThirdOctave,
                                   highThirdOctaveBand,
                                   65,
                                   CouplerMode.TwoCc,
                                   InputStimulusType.Speech,
                                   LevelUnit.DbSpl)
            },
            {
               80,
               new FittingSpectrum(loud,
                                   Bandwidth.ThirdOctave,
                                   averageThirdOctaveBand,
                                   80,
                                   CouplerMode.TwoCc,
                                   InputStimulusType.Speech,
                                   LevelUnit.DbSpl)
            }
         };

         // targetCalculations is optional. When it is null, nothing is recorded and the native
         // spectra are returned unchanged.
         if (targetCalculations != null)
         {
            const string formula = "Native target";

            foreach (var fittingSpectrum in musicNativeTargetDictionary.Values)
            {
               // The indexer requires the caller's dictionary to contain every category produced
               // here. A standard dictionary throws KeyNotFoundException for a missing one. The
               // recorded value is each spectrum's output in third-octave bandwidth.
               targetCalculations[fittingSpectrum.InputLevelCategory]
                  .SetResult(fittingSpectrum.GetOutputSpectrum(Bandwidth.ThirdOctave), formula);
            }
         }

         return musicNativeTargetDictionary;
      }

      /// <summary>
      /// Runs the fixed correction chain, where each stage receives the previous stage's result.
      /// Reordering stages changes which corrections see which values; for example, the gain limit
      /// sees the vent-minimized target, and the low-frequency rule sees the limited one.
      /// </summary>
      private IReadOnlyDictionary<int, FittingSpectrum> ProcessResults(Side side,
                                                                       int presetIndex,
                                                                       CouplerMode couplerMode,
                                                                       LevelUnit levelUnit,
                                                                       InputStimulusType inputStimulusType,
                                                                       int binauralCorrection,
                                                                       double airBoneGapCorrectionPercentage,
                                                                       Spectrum maxTarget,
                                                                       IReadOnlyDictionary<int, FittingSpectrum> musicNativeTargetDictionary,
                                                                       IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
                                                                       EnvironmentName environmentOverride = null)
      {
         // Binaural correction runs first, on the native spectra, and is not given
         // targetCalculations.
         var binauralCorrectionAppliedTarget = _binauralCorrectionApplier.CreatesBinauralCorrectionAppliedTarget(musicNativeTargetDictionary,
                                                                                                                 binauralCorrection);

         // Moves the spectra onto the converter's frequency set. This is the same OutputDefinition
         // used for the stimulus bands in CreateMusicNativeTarget.
         var frequencySetConverterAppliedTarget = _frequencySetConverter.CreateFrequencySetConvertedTarget(binauralCorrectionAppliedTarget,
                                                                                                            targetCalculations);

         // The second stage that does not receive targetCalculations. It is scaled by
         // airBoneGapCorrectionPercentage for this side.
         var airBoneGapCorrectedTarget20Db100Db = _airBoneGapCorrector.CreateAirBoneGapCorrectedTarget(frequencySetConverterAppliedTarget,
                                                                                                       side,
                                                                                                       FittingFormulaName,
                                                                                                       airBoneGapCorrectionPercentage);

         // Roll-off depends on the preset as well as the formula, so presetIndex must be valid
         // here too.
         var highFrequencyRollOffAppliedAppliedTarget = _highFrequencyRollOffApplier.CreatesHighFrequencyRollOffAppliedTarget(airBoneGapCorrectedTarget20Db100Db,
                                                                                                                              FittingFormulaName,
                                                                                                                              presetIndex,
                                                                                                                              targetCalculations);

         // Applied after roll-off and before any offsets, so the later offset, vent and limit
         // stages start from its corrected values.
         var insertionGainNonNegativeCorrectedTarget = _insertionGainNonNegativeCorrector.CreateInsertionGainNonNegativeTarget(highFrequencyRollOffAppliedAppliedTarget,
                                                                                                                               targetCalculations);

         // Despite the variable name, this holds the output of the general target offset step;
         // vent minimization follows on the next line.
         var ventInteractionMinimizedTarget20Db100Db = _targetOffsetApplier.CreateTargetOffsetAppliedTarget(insertionGainNonNegativeCorrectedTarget,
                                                                                                             presetIndex,
                                                                                                             targetCalculations,
                                                                                                             environmentOverride);
         // The only stage besides the final conversion that receives the caller's couplerMode.
         var targetMinimalVentInteraction = _targetVentInteractionMinimizer.CreatesTargetThatMinimizesVentInteraction(ventInteractionMinimizedTarget20Db100Db,
                                                                                                                      presetIndex,
                                                                                                                      FittingFormulaName,
                                                                                                                      side,
                                                                                                                      couplerMode,
                                                                                                                      targetCalculations,
                                                                                                                      environmentOverride);

         // The same instance exposed through the GainLimitApplier property.
         var targetWithGainLimitApplied = _gainLimitApplier.ApplyGainLimit(targetMinimalVentInteraction,
                                                                           FittingFormulaName,
                                                                           presetIndex,
                                                                           targetCalculations,
                                                                           environmentOverride);

         // Receives the gain-limited target. Its output goes to the music-specific offset step.
         var efficiencyApplied20_100DbTarget = _lowFrequencyRuleApplier.CreateLowFrequencyRuleAppliedTarget(targetWithGainLimitApplied,
                                                                                                            FittingFormulaName,
                                                                                                            presetIndex,
                                                                                                            targetCalculations,
                                                                                                            environmentOverride);

         // Applies the music offsets last among the corrections, so no later stage other than view
         // conversion changes them.
         var offsetAppliedTarget20Db100Db = _musicTargetOffsetApplier.CreateTargetOffsetAppliedTarget(efficiencyApplied20_100DbTarget,
                                                                                                      targetCalculations);
         // Converts from the internal 2cc, speech, dB SPL form to the requested coupler mode,
         // level unit and stimulus type, with maxTarget passed in for this step.
         var result = _targetViewConverter.ConvertFittingSpectrumsToSpecifiedView(offsetAppliedTarget20Db100Db,
                                                                                  couplerMode,
                                                                                  levelUnit,
                                                                                  inputStimulusType,
                                                                                  maxTarget,
                                                                                  presetIndex,
                                                                                  FittingFormulaName,
                                                                                  targetCalculations,
                                                                                  environmentOverride);

         // Keyed as the input was. GenerateTarget re-files each entry by its InputLevelCategory.
         return result;
      }

      #endregion
   }
}
