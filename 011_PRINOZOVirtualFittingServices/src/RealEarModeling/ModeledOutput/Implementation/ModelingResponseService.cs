/*
 * Computes modeled hearing-aid responses (output or gain spectra per input level, full-on gain,
 * min/max ranges and audiometer limits) by feeding input stimuli through the electroacoustic model
 * calculations. Most requests go through GetModeledResponseInternal or the spectra overload of
 * GetModeledResponse, then through CalculateLimitedAndSmoothedGainResponses. That method runs each
 * level through GetGainResponse, unit conversion, optional smoothing and overlap correction, and
 * the max output spectrum caps every level. Per-source controls come from a dictionary built in
 * OnDependenciesResolved, so that method must run before any query. Queries that must move
 * controls run on a cached cloned aid under a lock. Change events from features are collected per
 * source and raised as ModelChanged when the outer suppression transaction finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.FullOnGain.Implementation;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.Streaming;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Stateless from the caller's view: every query rebuilds its result from the current controls,
    /// and the fields only hold dependencies, lazily built spectrum definitions, the pending change
    /// set and the cached clone.
    /// </summary>
    public class ModelingResponseService : IModelingResponseService, IStatelessVirtualFittingService, IVirtualFittingService, IModelChangeNotifier, IDependencyResolutionListener, IMatrixChangeListener
    {
        /// <summary>
        /// Replaced in AfterMatrixChanged; the clone is built from this configuration's key, so the
        /// two must change together.
        /// </summary>
        [NeedsDependency]
        private IHearingAidConfiguration _hearingAidConfiguration;

        [NeedsDependency]
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        /// <summary>
        /// Optional, so it may be null; it is only passed on to the clone factory.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly ILogicalParameterInterfaceVersion _logicalParameterInterfaceVersion;

        [NeedsDependency]
        private readonly IInputStimulusProviderService _inputStimulusProviderService;

        [NeedsDependency]
        private readonly IElectroAcousticModel _electroAcousticModel;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;

        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        [NeedsDependency]
        private readonly INotifyingPatientData _notifyingPatientData;

        [NeedsDependency]
        private readonly IChannelConfiguration _channelConfiguration;

        [NeedsDependency]
        private readonly IPatientData _patientData;

        [NeedsDependency]
        private readonly ITargetPreferences _targetPreferences;

        /// <summary>
        /// Used by ApplyResponseSmoothing; its own dependencies are resolved through the
        /// SubMembersNeedDependencies marker, and it is supplied by the constructor.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IModelCalculation _responseSmoothingCalculation;

        /// <summary>
        /// Produces the max output spectrum from no input in GetMaxOutputFittingSpectrumInternal;
        /// like the smoothing calculation it comes from the constructor.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IModelCalculation _maxOutputCalculation;

        [NeedsDependency]
        private readonly VirtualHearingAidCreationData _virtualHearingAidCreationData;

        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;

        [NeedsDependency]
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;

        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;

        /// <summary>
        /// Optional; OnDependenciesResolved only subscribes to it when it is not null.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        [NeedsDependency]
        private readonly IFittingFormulaOptions _fittingFormulaOptions;

        /// <summary>
        /// Optional; when null or without streaming controls, no streaming source is added to the
        /// controls dictionary.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IStreamingFeature _streamingFeature;

        /// <summary>
        /// Maps each model input source (presets and, if present, streaming) to its controls; built
        /// in OnDependenciesResolved, and any query for a source not in it throws
        /// KeyNotFoundException from the indexer.
        /// </summary>
        private IDictionary<MecoModelInputSource, IMecoControls> _mecoControlsDictionary;

        /// <summary>
        /// Sources whose model changed since the last outer transaction ended; the set keeps each
        /// source once, so several changes to one source raise a single ModelChanged.
        /// </summary>
        private readonly HashSet<MecoModelInputSource> _mecoModelSourcesThatHaveChanged = new HashSet<MecoModelInputSource>();

        private readonly IModeledResponseSpectrumDefinitionExtender _modeledResponseSpectrumDefinitionExtender;

        /// <summary>
        /// Cache for ModeledResponseSpectrumDefinition, filled once on first read.
        /// </summary>
        private SpectrumDefinition _modeledResponseSpectrumDefinition;

        private SpectrumDefinition _audiometerFrequencies;

        private Spectrum _audiometerNoiseFloorHLdB;

        /// <summary>
        /// Clone used for what-if calculations; null until first needed and reset to null by
        /// AfterMatrixChanged so the next use rebuilds it.
        /// </summary>
        private IVirtualHearingAid _cachedClonedVha;

        /// <summary>
        /// Held by GetFullOnGainResponse and GetMinimumMaximumRange while they change and query the
        /// shared clone, so two callers cannot move its controls at the same time.
        /// </summary>
        private readonly object _clonedVhaLock = new object();

        public ModelingResponseService(IModelCalculation responseSmoothingCalculation, IModelCalculation maxOutputCalculation, IModeledResponseSpectrumDefinitionExtender modeledResponseSpectrumDefinitionExtender)
        {
            // Each argument is required; a null one throws here instead of failing later in a
            // calculation.
            _responseSmoothingCalculation = responseSmoothingCalculation.ThrowIfNull(nameof(responseSmoothingCalculation));
            _maxOutputCalculation = maxOutputCalculation.ThrowIfNull(nameof(maxOutputCalculation));
            _modeledResponseSpectrumDefinitionExtender = modeledResponseSpectrumDefinitionExtender.ThrowIfNull(nameof(modeledResponseSpectrumDefinitionExtender));
        }

        #region IModelingResponseService (interface) members

        public IReadOnlyDictionary<int, ISpectrumCalculation> GetDetailedModeledResponse(int presetIndex, IReadOnlyList<int> inputLevels, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, bool skipResponseSmoothing = false)
        {
            // Preset overloads only convert the index to a model input source and delegate; the
            // source-based overload does the work.
            return GetDetailedModeledResponse(presetIndex.ToMecoModelInputSource(), inputLevels, couplerMode, levelUnit, inputStimulusType, skipResponseSmoothing);
        }

        public IReadOnlyDictionary<int, ISpectrumCalculation> GetDetailedModeledResponse(MecoModelInputSource modelInputSource, IReadOnlyList<int> inputLevels, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, bool skipResponseSmoothing = false)
        {
            // Passing a dictionary makes the internal pipeline record every intermediate step per
            // input level, keyed by input level, instead of only returning the final spectra.
            Dictionary<int, ISpectrumCalculation> detailsDictionary = new Dictionary<int, ISpectrumCalculation>();
            GetModeledResponseInternal(modelInputSource, inputLevels, couplerMode, levelUnit, inputStimulusType, skipResponseSmoothing, false, detailsDictionary);
            return detailsDictionary;
        }

        public IReadOnlyDictionary<int, Spectrum> GetModeledResponse(int presetIndex, IReadOnlyList<int> inputLevels, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, bool skipResponseSmoothing = false)
        {
            return GetModeledResponse(presetIndex.ToMecoModelInputSource(), inputLevels, couplerMode, levelUnit, inputStimulusType, skipResponseSmoothing);
        }

        public IReadOnlyDictionary<int, Spectrum> GetModeledResponse(MecoModelInputSource modelInputSource, IReadOnlyList<int> inputLevels, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, bool skipResponseSmoothing = false)
        {
            return GetModeledResponseInternal(modelInputSource, inputLevels, couplerMode, levelUnit, inputStimulusType, skipResponseSmoothing, false);
        }

        public IReadOnlyDictionary<int, Spectrum> GetModeledInputsResponse(int presetIndex, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, bool skipResponseSmoothing = false)
        {
            return GetModeledInputsResponse(presetIndex.ToMecoModelInputSource(), couplerMode, levelUnit, inputStimulusType, skipResponseSmoothing);
        }

        public IReadOnlyDictionary<int, Spectrum> GetModeledInputsResponse(MecoModelInputSource modelInputSource, CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, bool skipResponseSmoothing = false)
        {
            // Reads the dedicated-music flag of the source's controls; a source missing from the
            // controls dictionary throws here.
            bool isDedicatedMusicEnabled = _mecoControlsDictionary[modelInputSource].GetIsDedicatedMusicEnabled();
            // With dedicated music only the three levels 50, 65 and 80 are modeled; otherwise
            // Enumerable.Range(1, 120) gives every level from 1 to 120 inclusive.
            int[] inputLevels = isDedicatedMusicEnabled ? new[] {50, 65, 80} : Enumerable.Range(1, 120).AsArray();
            // Input-response mode keeps the levels as given, adds no max output entry and skips
            // overlap correction.
            IReadOnlyDictionary<int, Spectrum> modeledResponses = GetModeledResponseInternal(modelInputSource, inputLevels, couplerMode, levelUnit, inputStimulusType, skipResponseSmoothing, true);
            // Despite its name this dictionary is keyed by frequency first and then by input
            // level, which is the transpose of the modeled responses.
            Dictionary<int, Dictionary<int, double>> inputLevelsToFrequencyToDbDictionaries = new Dictionary<int, Dictionary<int, double>>(inputLevels.Length);
            foreach (KeyValuePair<int, Spectrum> inputLevelAndSpectrum in modeledResponses)
            {
                int inputLevel = inputLevelAndSpectrum.Key;
                // Each frequency of each level's spectrum is copied into that frequency's inner
                // dictionary under the level, e.g. level 65 with 1000 Hz at 70 dB becomes entry
                // [1000][65] = 70.
                foreach (KeyValuePair<int, double> frequencyAndValue in inputLevelAndSpectrum.Value)
                {
                    int frequency = frequencyAndValue.Key;
                    if (!inputLevelsToFrequencyToDbDictionaries.ContainsKey(frequency))
                    {
                        inputLevelsToFrequencyToDbDictionaries[frequency] = new Dictionary<int, double>();
                    }
                    inputLevelsToFrequencyToDbDictionaries[frequency][inputLevel] = frequencyAndValue.Value;
                }
            }

            Dictionary<int, Spectrum> result = new Dictionary<int, Spectrum>(inputLevelsToFrequencyToDbDictionaries.Keys.Count);
            foreach (KeyValuePair<int, Dictionary<int, double>> inputLevelsToFrequencyToDbDictionary in inputLevelsToFrequencyToDbDictionaries)
            {
                // Each result spectrum uses input levels as its axis: for frequency 1000 with
                // levels 50, 65, 80 it holds the three dB values over a definition of {50, 65,
                // 80}, giving an input/output curve per frequency.
                result.Add(inputLevelsToFrequencyToDbDictionary.Key, new Spectrum(inputLevelsToFrequencyToDbDictionary.Value.Values, new SpectrumDefinition(inputLevelsToFrequencyToDbDictionary.Value.Keys)));
            }

            return result;
        }

        /// <summary>
        /// Core of the level-list queries: it splits the levels into gain levels and an optional
        /// max output level, builds the stimuli, and hands everything to
        /// CalculateLimitedAndSmoothedGainResponses; when spectrumCalculations is given, every step
        /// is recorded into it.
        /// </summary>
        private IReadOnlyDictionary<int, Spectrum> GetModeledResponseInternal(MecoModelInputSource modelInputSource,
            IReadOnlyList<int> inputLevels, CouplerMode couplerMode, LevelUnit levelUnit,
            InputStimulusType inputStimulusType, bool skipResponseSmoothing = false, bool generatingInputResponses = false,
            IDictionary<int, ISpectrumCalculation> spectrumCalculations = null)
        {
            // Duplicate levels are rejected because levels become dictionary keys further on,
            // where a repeat would throw on Add.
            inputLevels.ThrowIfNull(nameof(inputLevels)).ThrowIfHasDuplicate(nameof(inputLevels));

            //if generatingInputLevels/SettingSolutions, force inputLevels for Non-ACII to get responses from 1 through 120
            IList<int> gainInputLevels = generatingInputResponses ? inputLevels.AsList() : inputLevels.Where(level => FittingSpectrum.GetInputLevelCategory(level) != InputLevelCategory.Max).OrderBy(l => l).ToList();
            // FirstOrDefault returns 0 when no level is in the Max category, and 0 is what marks
            // max output as not requested.
            int maxOutputLevel = inputLevels.FirstOrDefault(level => FittingSpectrum.GetInputLevelCategory(level) == InputLevelCategory.Max);
            bool isMaxOutputRequested = !generatingInputResponses && maxOutputLevel != 0;
            // Without a requested max output level, 120 is used as the level for the max output
            // spectrum, which still caps the gain responses.
            maxOutputLevel = isMaxOutputRequested ? maxOutputLevel : 120;

            IMecoControls modelInputSourceMecoControls = _mecoControlsDictionary[modelInputSource];
            FittingFormulaName fittingFormulaOfModelInputSource = modelInputSourceMecoControls.GetCurrentFittingFormula();
            EnvironmentName environment = modelInputSourceMecoControls.GetCurrentEnvironment();

            ISpectrumCalculation maxOutputCalculation = null;
            // The max output entry is created before the max output spectrum is computed so that
            // its creation and view conversion steps are tracked.
            if (spectrumCalculations != null)
            {
                spectrumCalculations.Add(maxOutputLevel, SpectrumCalculation.Create(maxOutputLevel, inputStimulusType));
                maxOutputCalculation = spectrumCalculations[maxOutputLevel];
            }

            FittingSpectrum maxOutputFittingSpectrum = GetMaxOutputFittingSpectrumInternal(modelInputSource, couplerMode,
                maxOutputLevel, fittingFormulaOfModelInputSource, maxOutputCalculation);
            SpectrumDefinition inputSpectrumDefinition = InputSpectrumDefinition;
            // False for non-acoustic environments and for either test mode, so the stimulus then
            // leaves out the microphone location effect.
            bool inputInexIncludeMicrophoneLocEffect = GetShouldInputIncludeMicrophoneLocationEffect(modelInputSource);

            // The 100 Hz bandwidth stimulus is what the model processes; each spectrum is then
            // rewritten into the form the electroacoustic model accepts for this channel
            // configuration.
            IReadOnlyDictionary<int, Spectrum> inputStimulus100HzBandwidthsClipped = _inputStimulusProviderService.GetInputStimulus(gainInputLevels.AsReadOnlyList(), inputStimulusType, environment, fittingFormulaOfModelInputSource, inputSpectrumDefinition, Bandwidth.HundredHz, inputInexIncludeMicrophoneLocEffect, generatingInputResponses);
            Dictionary<int, Spectrum> tempDict = new Dictionary<int, Spectrum>();
            foreach (KeyValuePair<int, Spectrum> kvp in inputStimulus100HzBandwidthsClipped)
            {
                tempDict[kvp.Key] = InputStimulusConverter.Common.ConvertInputToElectroAcousticModelCompliantSpectrum(kvp.Value, _modelSpectrumProvider, _channelConfiguration);
            }
            inputStimulus100HzBandwidthsClipped = tempDict;

            // The third-octave stimulus is used to convert the model output back to third-octave
            // bands; its keys, not the requested list, decide which levels are modeled.
            IReadOnlyDictionary<int, Spectrum> inputStimulusThirdOctaveBandwidths = _inputStimulusProviderService.GetInputStimulus(gainInputLevels.AsReadOnlyList(), inputStimulusType, environment, fittingFormulaOfModelInputSource, inputSpectrumDefinition, Bandwidth.ThirdOctave, inputInexIncludeMicrophoneLocEffect, generatingInputResponses);
            IReadOnlyList<int> inputStimulusInputLevels = inputStimulusThirdOctaveBandwidths.Keys.AsReadOnlyList();

            if (spectrumCalculations != null)
            {
                foreach (int inputStimulusInputLevel in inputStimulusInputLevels)
                {
                    // Every modeled level gets its own tracking entry, seeded with its 100 Hz
                    // input so the later steps can add their results to it.
                    spectrumCalculations.Add(inputStimulusInputLevel, SpectrumCalculation.Create(inputStimulusInputLevel, inputStimulusType));
                    spectrumCalculations[inputStimulusInputLevel].SetResult(inputStimulus100HzBandwidthsClipped[inputStimulusInputLevel], $"{FittingSpectrum.GetInputLevelCategory(inputStimulusInputLevel)} Input, 100Hz bandwidth");
                }
            }

            IReadOnlyDictionary<int, Spectrum> limitedAndSmoothedGainResponses = CalculateLimitedAndSmoothedGainResponses(
                modelInputSource,
                inputStimulusInputLevels,
                couplerMode,
                levelUnit,
                inputStimulusType,
                inputStimulusThirdOctaveBandwidths,
                inputStimulus100HzBandwidthsClipped,
                maxOutputFittingSpectrum,
                isMaxOutputRequested,
                maxOutputLevel,
                skipResponseSmoothing,
                generatingInputResponses,
                spectrumCalculations);

            // The max output entry was only needed for tracking; it stays in the details only when
            // the caller asked for a Max-category level.
            if (spectrumCalculations != null && !isMaxOutputRequested)
            {
                spectrumCalculations.Remove(maxOutputLevel);
            }

            return limitedAndSmoothedGainResponses;
        }

        /// <summary>
        /// Decides, from the source's current environment and the two test-mode flags, whether
        /// input stimuli include the microphone location effect.
        /// </summary>
        private bool GetShouldInputIncludeMicrophoneLocationEffect(MecoModelInputSource modelInputSource)
        {
            EnvironmentName envronment = _mecoControlsDictionary[modelInputSource].GetCurrentEnvironment();
            if (envronment.IsNonAcousticEnvironment || _fittingConfigurationFeature.IsAidInTestMode || _fittingConfigurationFeature.InUserTestMode)
                return false;

            return true;
        }

        /// <summary>
        /// Rejects negative preset indexes before converting to a model input source.
        /// </summary>
        public IReadOnlyDictionary<int, Spectrum> GetModeledResponse(int presetIndex, IReadOnlyDictionary<int, Spectrum> inputLevelAndThirdOctaveBandwidthSpectra, CouplerMode couplerMode, LevelUnit levelUnit, bool skipResponseSmoothing = false)
        {
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            return GetModeledResponse(presetIndex.ToMecoModelInputSource(), inputLevelAndThirdOctaveBandwidthSpectra, couplerMode, levelUnit, skipResponseSmoothing);
        }

        /// <summary>
        /// Models responses for caller-supplied third-octave spectra keyed by input level; the
        /// stimulus type is fixed to bands of noise and no calculation details are recorded.
        /// </summary>
        public IReadOnlyDictionary<int, Spectrum> GetModeledResponse(MecoModelInputSource modelInputSource, IReadOnlyDictionary<int, Spectrum> inputLevelAndThirdOctaveBandwidthSpectra, CouplerMode couplerMode, LevelUnit levelUnit, bool skipResponseSmoothing = false)
        {
            // Better safe than sorry - a defensive (non-private) API should fail at least as badly as would the potential crash further inside.
            inputLevelAndThirdOctaveBandwidthSpectra.ThrowIfNullOrEmpty(nameof(inputLevelAndThirdOctaveBandwidthSpectra));
            // Same rule as the level-list path: the first Max-category key becomes the max output
            // level, otherwise 120 is used and no max output entry is returned.
            int maxOutputLevel = inputLevelAndThirdOctaveBandwidthSpectra.Keys.FirstOrDefault(level => FittingSpectrum.GetInputLevelCategory(level) == InputLevelCategory.Max);
            bool isMaxOutputRequested = maxOutputLevel != 0;
            maxOutputLevel = isMaxOutputRequested ? maxOutputLevel : 120;

            IMecoControls modelInputSourceMecoControls = _mecoControlsDictionary[modelInputSource];
            FittingFormulaName fittingFormulaOfModelInputSource = modelInputSourceMecoControls.GetCurrentFittingFormula();

            FittingSpectrum maxOutputFittingSpectrum = GetMaxOutputFittingSpectrum(modelInputSource, couplerMode, maxOutputLevel, fittingFormulaOfModelInputSource);

            IReadOnlyList<int> inputLevels = inputLevelAndThirdOctaveBandwidthSpectra.Keys.Where(level => FittingSpectrum.GetInputLevelCategory(level) != InputLevelCategory.Max).ToList();
            Dictionary<int, Spectrum> inputStimulusThirdOctaveBandwidths = new Dictionary<int, Spectrum>();
            Dictionary<int, Spectrum> inputStimulus100HzBandwidthsClipped = new Dictionary<int, Spectrum>();

            foreach (int level in inputLevels)
            {
                // Each third-octave spectrum is resampled onto the model input frequencies by
                // linear interpolation, and frequencies beyond its ends take the nearest end
                // value.
                Spectrum thirdOctaveSpect = inputLevelAndThirdOctaveBandwidthSpectra[level].AdaptWithInterpolation(_modelSpectrumProvider.GetInputSpectrumDefinition(), InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
                inputStimulusThirdOctaveBandwidths.Add(level, thirdOctaveSpect);
                // The third-octave spectrum serves as both output and reference of a fitting
                // spectrum so that the 100 Hz bandwidth version can be derived from it for the
                // model.
                FittingSpectrum oneHundredHzSpect = new FittingSpectrum(thirdOctaveSpect, thirdOctaveSpect, level, couplerMode, InputStimulusType.BandsOfNoise, levelUnit);
                inputStimulus100HzBandwidthsClipped.Add(level, oneHundredHzSpect.GetOutputSpectrum(Bandwidth.HundredHz));
            }

            return CalculateLimitedAndSmoothedGainResponses(
                modelInputSource,
                inputLevels,
                couplerMode,
                levelUnit,
                InputStimulusType.BandsOfNoise,
                inputStimulusThirdOctaveBandwidths,
                inputStimulus100HzBandwidthsClipped,
                maxOutputFittingSpectrum,
                isMaxOutputRequested,
                maxOutputLevel,
                skipResponseSmoothing,
                false,
                null);
        }

        /// <summary>
        /// Measures full-on gain on the clone so the real aid's parameters are not touched: the
        /// clone is put in test mode, loaded with full-on gain parameters and modeled with pure
        /// tones at levels 50 and 200 for preset 0.
        /// </summary>
        public Spectrum GetFullOnGainResponse(CouplerMode couplerMode, bool waxGuardApplied = true)
        {
            lock (_clonedVhaLock)
            {
                IVirtualHearingAid clonedVha = GetClonedVirtualHearingAid();

                // The using block releases adaptive tuning suppression even if modeling throws;
                // when the clone has no such feature the null resource is allowed by using.
                using (clonedVha.GetComponent<IAdaptiveTuningFeature>()?.SuppressAdaptiveTuning())
                {
                    clonedVha.GetComponent<IFittingConfigurationFeature>().IsAidInTestMode = true;
                    FullOnGainParameterService.Common.LoadFullOnGainParameters(clonedVha, _hearingAidConfiguration);

                    IReadOnlyDictionary<int, Spectrum> gainSpectrum = clonedVha
                        .GetComponent<IModelingResponseService>().GetModeledResponse(0, new[] { 50, 200 }, couplerMode,
                            LevelUnit.Gain, InputStimulusType.PureTone);
                    // The first entry of the result is used; with waxGuardApplied it is reduced by
                    // the wax guard response that the clone's receiver data gives on the same
                    // frequencies.
                    if (waxGuardApplied) return RemoveWaxGuard(gainSpectrum.First().Value, clonedVha);
                    return gainSpectrum.First().Value;
                }
            }
        }

        /// <summary>
        /// Subtracts, frequency by frequency, the receiver data's wax guard response evaluated on
        /// the spectrum's own definition.
        /// </summary>
        private static Spectrum RemoveWaxGuard(Spectrum spectrum, IVirtualHearingAid virtualHearingAid)
        {
            Spectrum waxGuard = virtualHearingAid.ElectroAcousticModel.GetComponent<IModelInputReceiverData>().GetHearClear2Response(spectrum.Definition);
            return spectrum - waxGuard;
        }

        /// <summary>
        /// Frequencies on which all modeled responses are returned; built once, so the product
        /// bandwidth read on first access is the one used.
        /// </summary>
        public SpectrumDefinition ModeledResponseSpectrumDefinition
        {
            get
            {
                return ThreadSafe.LazyInit(ref _modeledResponseSpectrumDefinition, () =>
                {
                    // Example: with model input frequencies running past 8000 Hz and a product
                    // bandwidth of 8000, frequencies above 8000 are dropped before the supplement
                    // frequencies are appended and the whole list is sorted.
                    int productBandwidth = _channelConfiguration.GetProductBandwidthInHz();
                    // First filter away any input model frequency surpassing precision limits, then concatenate the model response extension frequencies and sort it all.
                    return new SpectrumDefinition(_modelSpectrumProvider.GetInputSpectrumDefinition().Frequencies.Where(f => f <= productBandwidth).Concat(_modeledResponseSpectrumDefinitionExtender.GetModeledResponseSupplement()).OrderBy(f => f));
                });
            }
        }

        /// <summary>
        /// Rejects negative preset indexes before delegating to the source-based overload.
        /// </summary>
        public CurrentAcousticSettings GetCurrentAcousticSettings(int presetIndex, CouplerMode couplerMode, InputStimulusType inputStimulusType)
        {
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            return GetCurrentAcousticSettings(presetIndex.ToMecoModelInputSource(), couplerMode, inputStimulusType);
        }

        /// <summary>
        /// Derives three rounded figures from unsmoothed responses: the peak of the soft-level
        /// gain, the peak output for level 200 in dB SPL, and the soft peak minus the soft gain at
        /// 500 Hz.
        /// </summary>
        public CurrentAcousticSettings GetCurrentAcousticSettings(MecoModelInputSource modelInputSource, CouplerMode couplerMode, InputStimulusType inputStimulusType)
        {
            List<int> soft = new List<int> {50};
            Spectrum softResponse = GetModeledResponse(modelInputSource, soft, couplerMode, LevelUnit.Gain, inputStimulusType, true).Values.First();
            // Indexing by 500 expects 500 Hz to be a frequency of the modeled response definition.
            double gain500Hz = softResponse[500];

            // Math.Round with AwayFromZero rounds halves upward for positive values, e.g. a peak
            // of 42.5 gives 43.
            int maxOutput = Convert.ToInt32(Math.Round(softResponse.GetMaxValue(), MidpointRounding.AwayFromZero));
            List<int> full = new List<int> {200};
            int fullOnGain = Convert.ToInt32(Math.Round(GetModeledResponse(modelInputSource, full, couplerMode, LevelUnit.dBSPL, inputStimulusType, true)[200].GetMaxValue(), MidpointRounding.AwayFromZero));
            // Example: a peak of 43 and 20.4 dB gain at 500 Hz give 22.6, rounded to 23.
            int referenceTest = Convert.ToInt32(Math.Round(maxOutput - gain500Hz, MidpointRounding.AwayFromZero));

            // Constructor order is full-on gain, then the peak value, then the reference test
            // value.
            return new CurrentAcousticSettings(fullOnGain, maxOutput, referenceTest);
        }

        public SpectrumRange GetMinimumMaximumRange(int presetIndex, int inputLevel, CouplerMode couplerMode, LevelUnit levelUnit,
            InputStimulusType inputStimulusType, bool limitedByMaxOutput = true, IReadOnlyList<int> productChannelIndexesToMove = null)
        {
            return GetMinimumMaximumRange(presetIndex.ToMecoModelInputSource(), inputLevel, couplerMode, levelUnit,
                inputStimulusType, limitedByMaxOutput, productChannelIndexesToMove);
        }

        /// <summary>
        /// Finds the lowest and highest response reachable by moving the controls for one input
        /// level, on the clone under the lock so the real aid's settings stay as they are.
        /// </summary>
        public SpectrumRange GetMinimumMaximumRange(MecoModelInputSource modelInputSource, int inputLevel, CouplerMode couplerMode, LevelUnit levelUnit,
            InputStimulusType inputStimulusType, bool limitedByMaxOutput = true, IReadOnlyList<int> productChannelIndexesToMove = null)
        {
            lock (_clonedVhaLock)
            {
                IVirtualHearingAid clonedVha = GetClonedVirtualHearingAid();
                var clonedModelingService = clonedVha.GetComponent<IModelingResponseService>();
                IMecoFeature clonedMecoFeature = clonedVha.GetComponent<IMecoFeature>();
                IStreamingFeature clonedStreamingFeature = clonedVha.GetComponent<IStreamingFeature>();

                IMecoControls mecoControlsOnClone;
                // Preset-based sources use the clone's preset controls at the matching index; any
                // other source uses the clone's streaming controls.
                if (modelInputSource.SourceIsPresetBased())
                {
                    mecoControlsOnClone = clonedMecoFeature.FeaturePresets[modelInputSource.ToPresetIndex()];
                }
                else
                {
                    mecoControlsOnClone = clonedStreamingFeature.StreamingMecoControls;
                }

                IAdaptiveTuningFeature adaptiveTuningFeatureOnClone = clonedVha.GetComponent<IAdaptiveTuningFeature>();
                List<int> inputLevels = new List<int> { inputLevel };

                using (adaptiveTuningFeatureOnClone?.SuppressAdaptiveTuning()) // Turn off ATSS to get true minMax bounds
                {
                    // Move Meco controls for the desired input level to minimum possible setting
                    MoveMeco(mecoControlsOnClone, inputLevel, productChannelIndexesToMove, 0);

                    // The clone's own service is queried so the response reflects the clone's
                    // just-moved controls.
                    IReadOnlyDictionary<int, Spectrum> minimumResponse = clonedModelingService.GetModeledResponse(modelInputSource,
                        inputLevels, couplerMode, levelUnit, inputStimulusType);

                    // When not limited by MaxOutput, also move MaxOutput to maximum possible setting for the calculation of maximum response
                    if (!limitedByMaxOutput)
                    {
                        MoveMeco(mecoControlsOnClone, 200, productChannelIndexesToMove, int.MaxValue);
                    }

                    // Move Meco controls for the desired input level to maximum possible setting
                    MoveMeco(mecoControlsOnClone, inputLevel, productChannelIndexesToMove, int.MaxValue);

                    IReadOnlyDictionary<int, Spectrum> maximumResponse = clonedModelingService.GetModeledResponse(modelInputSource,
                        inputLevels, couplerMode, levelUnit, inputStimulusType);

                    // Each call passes one level, so the first entry of each result is that
                    // level's response, and the pair becomes the minimum/maximum range.
                    return new SpectrumRange(minimumResponse.First().Value, maximumResponse.First().Value);
                }
            }
        }

        /// <summary>
        /// Eight audiometer frequencies up to 4000 Hz when the product bandwidth is exactly 8000
        /// Hz, ten up to 8000 Hz otherwise; created lazily through ThreadSafe.LazyInit.
        /// </summary>
        private SpectrumDefinition AudiometerFrequencies
        {
            get
            {
                if (_channelConfiguration.GetProductBandwidthInHz() == 8000)
                {
                    return ThreadSafe.LazyInit(ref _audiometerFrequencies, () => new SpectrumDefinition(new List<int> { 250, 500, 750, 1000, 1500, 2000, 3000, 4000 }));
                }
                return ThreadSafe.LazyInit(ref _audiometerFrequencies, () => new SpectrumDefinition(new List<int> { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }));
            }
        }

        /// <summary>
        /// One value per audiometer frequency in the same order as AudiometerFrequencies, so the
        /// two lists must keep equal lengths (8 or 10).
        /// </summary>
        private Spectrum AudiometerNoiseFloorHLdB
        {
            get
            {
                if (_channelConfiguration.GetProductBandwidthInHz() == 8000)
                {
                    return ThreadSafe.LazyInit(ref _audiometerNoiseFloorHLdB, () => new Spectrum(new List<double> { 0, 0, 0, 0, 5, 5, 5, 5 }, AudiometerFrequencies));
                }
                return ThreadSafe.LazyInit(ref _audiometerNoiseFloorHLdB, () => new Spectrum(new List<double> { 0, 0, 0, 0, 5, 5, 5, 5, 0, 0 }, AudiometerFrequencies));
            }
        }

        /// <summary>
        /// Computes per-frequency audiometer limits from the receiver's system saturation; the
        /// threshold limit is the highest hearing loss the available test tone level can support,
        /// and the other limit comes from the fixed noise floor.
        /// </summary>
        public (AudiogramSpectrum spontaneous, AudiogramSpectrum standard) GetAudiometerLimitsHLdB()
        {
            var modelInputReceiverData = _electroAcousticModel.GetComponent<IModelInputReceiverData>();
            // The limits cannot be derived without receiver data, so the call fails instead of
            // returning partial limits.
            if (modelInputReceiverData == null)
                throw new InvalidOperationException("No model input receiver data found");

            Spectrum systemSaturation = modelInputReceiverData.SystemSaturation.AdaptWithInterpolation(AudiometerFrequencies, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
            Spectrum maxTwoCcSplFromSystemSaturation = _acousticViewConversionService.ConvertTwoCCSPLToRealEarSplForAudiometer(systemSaturation, AudiometerFrequencies);
            // The converted saturation is lowered by 3 dB at every frequency before it is turned
            // into hearing loss.
            maxTwoCcSplFromSystemSaturation -= 3;

            List<AudiogramPoint> thresholdPoints = new List<AudiogramPoint>();
            List<AudiogramPoint> uncomfortablePoints = new List<AudiogramPoint>();
            foreach (int frequency in AudiometerFrequencies.Frequencies)
            {
                uncomfortablePoints.Add(new AudiogramPoint(frequency, Convert.ToInt32(AudiometerNoiseFloorHLdB[frequency])));
                
                // Converts the available sound pressure level at this frequency into a hearing
                // loss value for insert earphones.
                double maxHearingLossThatTestPressureCanSupport = AudiometerHearingLossToSoundPressureLevelConverter.FromSoundPressureLevelForInsertEarphonesToHearingLoss(frequency, maxTwoCcSplFromSystemSaturation[frequency]);
                
                // Bound audiometer threshold test tones to 5dB Hearing Loss steps
                maxHearingLossThatTestPressureCanSupport = (int)Math.Floor(maxHearingLossThatTestPressureCanSupport / 5) * 5;

                thresholdPoints.Add(new AudiogramPoint(frequency, Convert.ToInt32(maxHearingLossThatTestPressureCanSupport)));
            }

            AudiogramSpectrum thresholdLimits = new AudiogramSpectrum(thresholdPoints);
            AudiogramSpectrum uncomfortableLoudnessLimits = new AudiogramSpectrum(uncomfortablePoints);

            // Callers see the declared tuple names, so the threshold limits arrive as spontaneous
            // and the uncomfortable loudness limits as standard.
            return (threshold: thresholdLimits, uncomfortableLoudness: uncomfortableLoudnessLimits);
        }
        #endregion

        public int GetValidInputLevel(int inputLevel, int presetIndex)
        {
            return GetValidInputLevel(inputLevel, presetIndex.ToMecoModelInputSource());
        }
        
        /// <summary>
        /// With dedicated music on, any level is snapped to the single level modeled for its
        /// category (50, 65 or 80), matching the levels GetModeledInputsResponse uses; without it
        /// the level is returned unchanged.
        /// </summary>
        public int GetValidInputLevel(int inputLevel, MecoModelInputSource modelInputSource)
        {
            if (!_mecoControlsDictionary[modelInputSource].GetIsDedicatedMusicEnabled())
                return inputLevel;

            InputLevelCategory inputLevelCategory = FittingSpectrum.GetInputLevelCategory(inputLevel);
            switch (inputLevelCategory)
            {
                case InputLevelCategory.Soft:
                    return 50;
                case InputLevelCategory.Moderate:
                    return 65;
                case InputLevelCategory.Loud:
                    return 80;
                // Max-category levels are never snapped, since they select the max output response
                // rather than a gain level.
                case InputLevelCategory.Max:
                    return inputLevel;
                default:
                    throw new NotSupportedException("Unsupported Input Level Category " + inputLevelCategory);
            }
        }

        #region IModelChangeNotifier implementation

        public IModelChangedEventSuppressor ModelChangedEventSuppressor => _modelChangedEventSuppressor;

        /// <summary>
        /// Raised only from the OuterTransactionFinished handler, once per recorded source.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion

        #region IDependencyResolutionListener (interface) members

        /// <summary>
        /// Must run before any query: it builds the controls dictionary and wires every change
        /// source to the pending set.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _mecoControlsDictionary = new Dictionary<MecoModelInputSource, IMecoControls>();
            if (_mecoFeature?.FeaturePresets != null)
                _mecoControlsDictionary = _mecoFeature?.FeaturePresets.ToDictionary(p => p.ModelInputSource, p => (IMecoControls)p);
            if (_streamingFeature?.StreamingMecoControls != null)
            {
                IMecoControls streamingMecoControls = _streamingFeature.StreamingMecoControls;
                // The indexer adds the streaming source or replaces an entry already keyed by it.
                _mecoControlsDictionary[streamingMecoControls.ModelInputSource] = streamingMecoControls;
            }

            // Full model changes are recorded with the source the event reports; the other
            // subscriptions below record Global.
            _electroAcousticModel.GetComponent<IModelCalculations>().GetModelCalculation(ModelCalculationType.Full).ModelChanged += (sender, args) => _mecoModelSourcesThatHaveChanged.Add(args.ModelInputSource);

            SubscribeToPositionChangedThatAffectsAllPresetsForModelChange(_acousticOptionsFeature.ModelingVent);
            SubscribeToPositionChangedThatAffectsAllPresetsForModelChange(_acousticOptionsFeature.Earpiece);
            SubscribeToPositionChangedThatAffectsAllPresetsForModelChange(_acousticOptionsFeature.Earbud);
            SubscribeToPositionChangedThatAffectsAllPresetsForModelChange(_acousticOptionsFeature.FitDepth);
            SubscribeToPositionChangedThatAffectsAllPresetsForModelChange(_acousticOptionsFeature.RicReceiverType);
            // Acoustic option, patient, measured real-ear and formula changes affect every source,
            // so they are recorded as Global.
            if (_acousticOptionsFeature != null) _acousticOptionsFeature.ModelChanged += (sender, args) => _mecoModelSourcesThatHaveChanged.Add(MecoModelInputSource.Global);

            _notifyingPatientData.Changed += (sender, args) => _mecoModelSourcesThatHaveChanged.Add(MecoModelInputSource.Global);
            if (_measuredRealEarDataFeature != null)
            {
                _measuredRealEarDataFeature.ModelChanged += (sender, args) => _mecoModelSourcesThatHaveChanged.Add(MecoModelInputSource.Global);
            }
            // Formula option changes only count while the current fitting formula is Dslio5Rule.
            _fittingFormulaOptions.ModelChanged += (sender, args) => { if (_fittingConfigurationFeature.FittingFormula.Position == FittingFormulaName.Dslio5Rule) _mecoModelSourcesThatHaveChanged.Add(MecoModelInputSource.Global); };
            _fittingConfigurationFeature.FittingFormula.PositionChanged += (sender, args) =>
            {
                // Switching to or from Dslio5Rule is recorded, because the options only matter on
                // one side of such a switch.
                if (args.OldPosition == FittingFormulaName.Dslio5Rule || args.NewPosition == FittingFormulaName.Dslio5Rule)
                {
                    _mecoModelSourcesThatHaveChanged.Add(MecoModelInputSource.Global);
                }
            };

            // Changes are batched: events only fill the set, and the set is flushed and cleared
            // when the outermost suppression transaction ends.
            ModelChangedEventSuppressor.OuterTransactionFinished += (sender, args) =>
            {
                foreach (MecoModelInputSource modelInputSource in _mecoModelSourcesThatHaveChanged)
                {
                    ModelChanged?.Invoke(this, new ModelChangedEventArgs(modelInputSource));
                }
                // Cleared after all sources were raised, so a handler that adds a source during
                // the loop would change the set being enumerated.
                _mecoModelSourcesThatHaveChanged.Clear();
            };
        }

        /// <summary>
        /// Skips adjustments that are null, so optional acoustic options simply add no
        /// subscription.
        /// </summary>
        private void SubscribeToPositionChangedThatAffectsAllPresetsForModelChange<T>(IAdjustment<T> adjustment)
        {
            if (adjustment != null) adjustment.PositionChanged += (sender, args) => _mecoModelSourcesThatHaveChanged.Add(MecoModelInputSource.Global);
        }

        #endregion

        /// <summary>
        /// Turns modeled stimuli into final spectra in a fixed order: gain per level, conversion to
        /// the requested unit, optional smoothing, overlap correction, then the max output entry,
        /// all resampled onto ModeledResponseSpectrumDefinition.
        /// </summary>
        private IReadOnlyDictionary<int, Spectrum> CalculateLimitedAndSmoothedGainResponses(MecoModelInputSource modelInputSource, IReadOnlyList<int> gainInputLevels,
            CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType,
            IReadOnlyDictionary<int, Spectrum> inputStimuliThirdOctaveSpectra,
            IReadOnlyDictionary<int, Spectrum> inputStimuli100HzSpectra, FittingSpectrum maxOutputFittingSpectrum,
            bool isMaxOutputRequested, int maxOutputLevel,
            bool skipResponseSmoothing, bool generatingInputResponses,
            IDictionary<int, ISpectrumCalculation> spectrumCalculations)
        {
            Dictionary<int, FittingSpectrum> gainResponses = new Dictionary<int, FittingSpectrum>(gainInputLevels.Count);

            foreach (int gainInputLevel in gainInputLevels)
            {
                ISpectrumCalculation spectrumCalculation = null;
                if (spectrumCalculations != null)
                {
                    // When details are tracked, an entry must already exist for every level here;
                    // GetModeledResponseInternal creates them before calling.
                    spectrumCalculation = spectrumCalculations[gainInputLevel];
                }

                FittingSpectrum gainResponse = GetGainResponse(modelInputSource, couplerMode, inputStimulusType, gainInputLevel, inputStimuliThirdOctaveSpectra[gainInputLevel], inputStimuli100HzSpectra[gainInputLevel], maxOutputFittingSpectrum, spectrumCalculation);
                gainResponses.Add(gainInputLevel, gainResponse);
            }

            IDictionary<int, FittingSpectrum> gainResponsesConvertedToDesiredUnit = ConvertToGain(gainResponses, levelUnit, modelInputSource, spectrumCalculations);
            IDictionary<int, FittingSpectrum> responseSmoothingResponses = skipResponseSmoothing ? gainResponsesConvertedToDesiredUnit : ApplyResponseSmoothing(gainResponsesConvertedToDesiredUnit, modelInputSource, spectrumCalculations);
            // Overlap correction would mix the 1 to 120 level sweep into three categories, so
            // input-response mode skips it.
            IDictionary<int, FittingSpectrum> gainResponsesWithCorrectedOverlaps = generatingInputResponses ? responseSmoothingResponses : CorrectGainSpectrumOverlap(responseSmoothingResponses, spectrumCalculations);
            if (isMaxOutputRequested)
            {
                // The max output entry is added after overlap correction so it is never limited by
                // the gain responses.
                gainResponsesWithCorrectedOverlaps.Add(maxOutputLevel, new FittingSpectrum(maxOutputFittingSpectrum, maxOutputFittingSpectrum.GetOutputSpectrum().AdaptWithInterpolation(ModeledResponseSpectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension)));
            }

            return gainResponsesWithCorrectedOverlaps.Select(x => new KeyValuePair<int, Spectrum>(x.Key, x.Value.GetOutputSpectrum().AdaptWithInterpolation(ModeledResponseSpectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension))).ToDictionary();
        }

        /// <summary>
        /// Smooths each level's output spectrum separately with a fresh intermediate data object,
        /// resamples it onto the modeled response frequencies, and keeps the other fitting metadata
        /// of the original.
        /// </summary>
        private IDictionary<int, FittingSpectrum> ApplyResponseSmoothing(IDictionary<int, FittingSpectrum> inputResponses, MecoModelInputSource modelInputSource, IDictionary<int, ISpectrumCalculation> spectrumCalculations)
        {
            Dictionary<int, FittingSpectrum> finalOutput = new Dictionary<int, FittingSpectrum>();
            foreach (KeyValuePair<int, FittingSpectrum> inputResponse in inputResponses)
            {
                IntermediateModelData intermediateModelData = new IntermediateModelData();
                Spectrum gainResponseWithSmoothing = _responseSmoothingCalculation.ProcessTowardsEar(inputResponse.Value.GetOutputSpectrum(), modelInputSource, ref intermediateModelData).AdaptWithInterpolation(ModeledResponseSpectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);

                finalOutput.Add(inputResponse.Key, new FittingSpectrum(inputResponse.Value, gainResponseWithSmoothing));
                if (spectrumCalculations != null)
                {
                    spectrumCalculations[inputResponse.Key].SetResult(gainResponseWithSmoothing, "Apply smoothing");
                }
            }
            return finalOutput;
        }
        
        private SpectrumDefinition InputSpectrumDefinition => _modelSpectrumProvider.GetInputSpectrumDefinition();

        /// <summary>
        /// Public entry points record no calculation details, so they pass null for the tracking
        /// entry.
        /// </summary>
        public FittingSpectrum GetMaxOutputFittingSpectrum(int presetIndex, CouplerMode couplerMode, int maxOutputLevel, FittingFormulaName fittingFormula)
        {
            return GetMaxOutputFittingSpectrumInternal(presetIndex.ToMecoModelInputSource(), couplerMode, maxOutputLevel, fittingFormula, null);
        }

        public FittingSpectrum GetMaxOutputFittingSpectrum(MecoModelInputSource modelInputSource, CouplerMode couplerMode, int maxOutputLevel, FittingFormulaName fittingFormula)
        {
            return GetMaxOutputFittingSpectrumInternal(modelInputSource, couplerMode, maxOutputLevel, fittingFormula, null);
        }

        /// <summary>
        /// Builds the max output spectrum as a 2cc dB SPL fitting spectrum, referenced to a
        /// pure-tone level-90 stimulus on the same frequencies, and converts it to real-ear SPL
        /// only for the RealEar coupler mode.
        /// </summary>
        private FittingSpectrum GetMaxOutputFittingSpectrumInternal(MecoModelInputSource modelInputSource, CouplerMode couplerMode, int maxOutputLevel, FittingFormulaName fittingFormula, ISpectrumCalculation spectrumCalculation)
        {
            IntermediateModelData intermedModelData = new IntermediateModelData();
            // The max output calculation takes no input spectrum, so null is passed.
            Spectrum maxOutput = _maxOutputCalculation.ProcessTowardsEar(null, modelInputSource, ref intermedModelData);
            if (spectrumCalculation != null)
            {
                spectrumCalculation.SetResult(maxOutput, "Create");
            }

            EnvironmentName environment = _mecoControlsDictionary[modelInputSource].GetCurrentEnvironment();

            // The microphone location effect is included whenever the environment is acoustic;
            // test modes are not consulted here.
            Spectrum maxOutputBaseSpectrum = _inputStimulusProviderService.GetInputStimulus(new[] { 90 }, InputStimulusType.PureTone, environment, fittingFormula, maxOutput.Definition, Bandwidth.ThirdOctave, !environment.IsNonAcousticEnvironment, false).Values.First();
            FittingSpectrum maxOutputFittingSpectrum = new FittingSpectrum(maxOutput, Bandwidth.ThirdOctave, maxOutputBaseSpectrum, maxOutputLevel, CouplerMode.TwoCc, InputStimulusType.PureTone, LevelUnit.dBSPL);

            // Any coupler mode other than RealEar leaves the spectrum in 2cc.
            if (couplerMode == CouplerMode.RealEar)
            {
                maxOutputFittingSpectrum = _acousticViewConversionService.ConvertToAcousticView(maxOutputFittingSpectrum, couplerMode, LevelUnit.dBSPL, fittingFormula, environment.IsNonAcousticEnvironment, spectrumCalculation);
                if (spectrumCalculation != null)
                {
                    spectrumCalculation.SetResult(maxOutputFittingSpectrum.GetOutputSpectrum(), "Convert to view");
                }
            }
            return maxOutputFittingSpectrum;
        }

        /// <summary>
        /// Returns the same dictionary when it is empty or dB SPL is requested; otherwise each
        /// spectrum is converted to the requested unit in its own coupler mode, using the source's
        /// formula and environment.
        /// </summary>
        private IDictionary<int, FittingSpectrum> ConvertToGain(IDictionary<int, FittingSpectrum> input, LevelUnit levelUnit, MecoModelInputSource modelInputSource, IDictionary<int, ISpectrumCalculation> spectrumCalculations)
        {
            if (!input.Any() || levelUnit == LevelUnit.dBSPL) return input;
            IMecoControls mecoControlsForRequestedModelInputSource = _mecoControlsDictionary[modelInputSource];
            Dictionary<int, FittingSpectrum> resultsInRequestedUnit = new Dictionary<int, FittingSpectrum>(input.Count);
            foreach (KeyValuePair<int, FittingSpectrum> inputItems in input)
            {
                ISpectrumCalculation spectrumCalculation = spectrumCalculations != null ? spectrumCalculations[inputItems.Key] : null;
                FittingSpectrum fittingSpectrum = _acousticViewConversionService.ConvertToAcousticView(inputItems.Value, inputItems.Value.CouplerMode, levelUnit, mecoControlsForRequestedModelInputSource.GetCurrentFittingFormula(), mecoControlsForRequestedModelInputSource.GetCurrentEnvironment().IsNonAcousticEnvironment, spectrumCalculation);
                resultsInRequestedUnit.Add(inputItems.Key, fittingSpectrum);
                if (spectrumCalculations != null)
                {
                    spectrumCalculations[inputItems.Key].SetResult(fittingSpectrum.GetOutputSpectrum(), "Convert to Gain");
                }
            }
            return resultsInRequestedUnit;
        }

        private IModelCalculation FullModelCalculation => _electroAcousticModel.GetComponent<IModelCalculations>().GetModelCalculation(ModelCalculationType.Full);

        /// <summary>
        /// Models one input level: runs the 100 Hz stimulus through the full model, converts the
        /// output to third-octave bands, converts to the requested coupler mode in dB SPL, then
        /// caps it by max output.
        /// </summary>
        private FittingSpectrum GetGainResponse(MecoModelInputSource modelInputSource, CouplerMode couplerMode,
            InputStimulusType inputStimulusType, int inputLevel,
            Spectrum inputStimulusThirdOctaveBandwidth,
            Spectrum inputStimulus100HzBandwidth,
            FittingSpectrum maxOutputFittingSpectrum,
            ISpectrumCalculation spectrumCalculation)
        {
            Spectrum outputStimulus100HzBandwidthMinusMaxOutput;
            // Pure tones are modeled one per 100 Hz bin, each processed independently, instead of
            // as one combined spectrum.
            if (inputStimulusType == InputStimulusType.PureTone)
            {
                IEnumerable<Tone> toneCollection = inputStimulus100HzBandwidth.Select(kvp => new Tone(kvp));
                var generatedResponse = FullModelCalculation.ProcessTonesIndependentlyTowardsEar(toneCollection, modelInputSource);
                outputStimulus100HzBandwidthMinusMaxOutput = new Spectrum(generatedResponse, inputStimulus100HzBandwidth.Definition);
            }
            else
            {
                IntermediateModelData intermedModelData = new IntermediateModelData();
                outputStimulus100HzBandwidthMinusMaxOutput = FullModelCalculation.ProcessTowardsEar(inputStimulus100HzBandwidth, modelInputSource, ref intermedModelData);
            }

            if (spectrumCalculation != null)
            {
                spectrumCalculation.SetResult(outputStimulus100HzBandwidthMinusMaxOutput, "Calculate Model");
            }

            // The 100 Hz output is turned into third-octave bands relative to the third-octave
            // stimulus, so all later steps work in third-octave bandwidth.
            Spectrum thirdOctaveMinusMaxOutput = new FittingSpectrum(outputStimulus100HzBandwidthMinusMaxOutput, Bandwidth.HundredHz, inputStimulusThirdOctaveBandwidth, inputLevel, CouplerMode.TwoCc, inputStimulusType, LevelUnit.dBSPL).GetOutputSpectrum();
            // The bandwidth difference is only tracked for noise stimuli.
            if (spectrumCalculation != null && inputStimulusType != InputStimulusType.PureTone)
            {
                Spectrum thirdOctaveMinusMaxOutputMinus100HzBandwidthMinusMaxOutput = thirdOctaveMinusMaxOutput - outputStimulus100HzBandwidthMinusMaxOutput;
                spectrumCalculation.TrackCalculationWithResult("Third Octave Conversion", "Subtract", thirdOctaveMinusMaxOutputMinus100HzBandwidthMinusMaxOutput, thirdOctaveMinusMaxOutput);
            }

            FittingSpectrum thirdOctaveMinusMaxOutputFittingSpectrum = new FittingSpectrum(thirdOctaveMinusMaxOutput, Bandwidth.ThirdOctave, inputStimulusThirdOctaveBandwidth, inputLevel, CouplerMode.TwoCc, inputStimulusType, LevelUnit.dBSPL);
            
            FittingSpectrum gainResponse2cc = _acousticViewConversionService.ConvertToAcousticView(thirdOctaveMinusMaxOutputFittingSpectrum, couplerMode, LevelUnit.dBSPL, _mecoControlsDictionary[modelInputSource].GetCurrentFittingFormula(), _mecoControlsDictionary[modelInputSource].GetCurrentEnvironment().IsNonAcousticEnvironment, spectrumCalculation);
            if (couplerMode != CouplerMode.TwoCc && spectrumCalculation != null)
            {
                spectrumCalculation.SetResult(gainResponse2cc.GetOutputSpectrum(), "Convert 2cc SPL to Real Ear SPL");
            }

            Spectrum gainResponse = gainResponse2cc.GetOutputSpectrum();
            Spectrum maxOutputAdapted = maxOutputFittingSpectrum.GetOutputSpectrum().AdaptWithInterpolation(gainResponse.Definition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
            // Takes the lower value at each frequency, e.g. 112 dB response against 108 dB max
            // output at 2000 Hz gives 108.
            Spectrum gainResponseLimitedByMaxOutput = Spectrum.SelectMinValues(gainResponse, maxOutputAdapted);
            if (spectrumCalculation != null)
            {
                spectrumCalculation.TrackCalculationWithResult("MaxOutput", "Limited", maxOutputAdapted, gainResponseLimitedByMaxOutput);
            }

            // Keeps the coupler mode, stimulus type and unit produced by the view conversion.
            return new FittingSpectrum(gainResponseLimitedByMaxOutput, Bandwidth.ThirdOctave, inputStimulusThirdOctaveBandwidth, inputLevel, gainResponse2cc.CouplerMode, gainResponse2cc.InputStimulusType, gainResponse2cc.LevelUnit);
        }

        /// <summary>
        /// Keeps soft, moderate and loud responses consistent with each other; with fewer than two
        /// responses there is nothing to compare, so the input is returned.
        /// </summary>
        private static IDictionary<int, FittingSpectrum> CorrectGainSpectrumOverlap(IDictionary<int, FittingSpectrum> limitedAndSmoothedResponses, IDictionary<int, ISpectrumCalculation> spectrumCalculations)
        {
            if (limitedAndSmoothedResponses.Count < 2) return limitedAndSmoothedResponses;
            FittingSpectrum softResponse = null;
            FittingSpectrum moderateResponse = null;
            FittingSpectrum loudResponse = null;
            Spectrum soft = null;
            Spectrum moderate = null;
            Spectrum loud = null;
            int softLevel = 0;
            int moderateLevel = 0;
            int loudLevel = 0;
            // Only one response per category is kept, the last one enumerated, and levels of any
            // other category are left out of the result.
            foreach (KeyValuePair<int, FittingSpectrum> inputLevelAndResponse in limitedAndSmoothedResponses)
            {
                if (inputLevelAndResponse.Value.InputLevelCategory == InputLevelCategory.Soft)
                {
                    softResponse = inputLevelAndResponse.Value;
                    soft = softResponse.GetOutputSpectrum();
                    softLevel = inputLevelAndResponse.Key;
                }
                else if (inputLevelAndResponse.Value.InputLevelCategory == InputLevelCategory.Moderate)
                {
                    moderateResponse = inputLevelAndResponse.Value;
                    moderate = moderateResponse.GetOutputSpectrum();
                    moderateLevel = inputLevelAndResponse.Key;
                }
                else if (inputLevelAndResponse.Value.InputLevelCategory == InputLevelCategory.Loud)
                {
                    loudResponse = inputLevelAndResponse.Value;
                    loud = loudResponse.GetOutputSpectrum();
                    loudLevel = inputLevelAndResponse.Key;
                }
            }

            // The unit of the soft response decides, or of the moderate one when soft is missing.
            if ((softResponse?.LevelUnit ?? moderateResponse.LevelUnit) == LevelUnit.dBSPL)
            {
                // In dB SPL output must not drop as level rises, so moderate is capped by loud
                // first and soft is then capped by the already-capped moderate; e.g. loud 92,
                // moderate 95, soft 94 at 1000 Hz all end at 92.
                moderate = LimitResponse(spectrumCalculations, moderate, loud, moderateLevel, "Overlap with loud", "Limited");
                soft = LimitResponse(spectrumCalculations, soft, moderate, softLevel, "Overlap with moderate", "Limited");
            }
            else
            {
                // In gain units gain must not rise with level, so moderate is capped by soft and
                // loud by the capped moderate.
                moderate = LimitResponse(spectrumCalculations, moderate, soft, moderateLevel, "Overlap with soft", "Limited");
                loud = LimitResponse(spectrumCalculations, loud, moderate, loudLevel, "Overlap with moderate", "Limited");
            }

            Dictionary<int, FittingSpectrum> responsesWithCorrectedOverlap = new Dictionary<int, FittingSpectrum>();
            AddResponseToResults(softResponse, soft, softLevel, responsesWithCorrectedOverlap);
            AddResponseToResults(moderateResponse, moderate, moderateLevel, responsesWithCorrectedOverlap);
            AddResponseToResults(loudResponse, loud, loudLevel, responsesWithCorrectedOverlap);
            return responsesWithCorrectedOverlap;
        }

        /// <summary>
        /// Caps a response by another only when both exist and have the same number of points;
        /// otherwise the response is returned unchanged.
        /// </summary>
        private static Spectrum LimitResponse(IDictionary<int, ISpectrumCalculation> spectrumCalculations, Spectrum limitedResponse, Spectrum limitingResponse,
            int level, string description, string operation)
        {
            if (limitedResponse != null && limitingResponse != null && limitedResponse.Count == limitingResponse.Count)
            {
                limitedResponse = Spectrum.SelectMinValues(limitedResponse, limitingResponse);
                TrackCalculationWithResult(spectrumCalculations, level, description, operation, limitingResponse, limitedResponse);
            }
            return limitedResponse;
        }

        /// <summary>
        /// Missing categories add nothing; present ones keep their original fitting metadata with
        /// the corrected spectrum.
        /// </summary>
        private static void AddResponseToResults(FittingSpectrum fittingResponse, Spectrum response,
            int level, Dictionary<int, FittingSpectrum> outputDictionary)
        {
            if (response != null)
            {
                outputDictionary.Add(level, new FittingSpectrum(fittingResponse, response));
            }
        }

        /// <summary>
        /// No-op when details are not being tracked.
        /// </summary>
        private static void TrackCalculationWithResult(IDictionary<int, ISpectrumCalculation> spectrumCalculations,
            int level, string description, string operation, Spectrum operand, Spectrum result)
        {
            if (spectrumCalculations == null) return;
            spectrumCalculations[level].TrackCalculationWithResult(description, operation, operand, result);
        }

        /// <summary>
        /// Callers must hold _clonedVhaLock. The first call builds the clone from the configuration
        /// key and copies of the patient and target preferences; later calls load this aid's
        /// serialized state into the existing clone with adaptive tuning suppressed during loading.
        /// </summary>
        private IVirtualHearingAid GetClonedVirtualHearingAid()
        {
            if (_cachedClonedVha == null)
            {
                ITargetPreferences targetPreferences = new TargetPreferences(_targetPreferences.BinauralCorrection, _targetPreferences.AirBoneGapCorrectionPercentage);
                IPatientData patient = new PatientData(_patientData.Birthdate, _patientData.Gender);
                _cachedClonedVha = MecoVirtualHearingAidFactory.CreateClonedVirtualHearingAid(_hearingAidConfiguration.ToHearingAidConfigurationKey(),
                    _firmwareConfigurationVersion, _logicalParameterInterfaceVersion, patient, targetPreferences,
                    _serializationOrchestrator, _virtualHearingAidCreationData, GetType().Name, null);
            }
            else
            {
                using (_cachedClonedVha.GetComponent<IAdaptiveTuningFeature>()?.SuppressAdaptiveTuning())
                {
                    ReadOnlyModeledInstrumentValues value = _serializationOrchestrator.Serialize(false);
                    _cachedClonedVha.SerializationOrchestrator.Deserialize(value.ToModeledValues(_cachedClonedVha.ElectroAcousticModel));
                }
            }
            
            return _cachedClonedVha;
        }

        /// <summary>
        /// Moves, for the category of inputLevel, the chosen product channels' adjustments to the
        /// enabled position closest to positionGoal; 0 and int.MaxValue reach the lowest and
        /// highest enabled positions.
        /// </summary>
        private void MoveMeco(IMecoControls mecoControlsOnClone, int inputLevel, IReadOnlyList<int> productChannelIndexesToMove, int positionGoal)
        {
            IAdjustmentCollection<int> mecoAdjustmentList;
            InputLevelCategory inputLevelCategory = FittingSpectrum.GetInputLevelCategory(inputLevel);
            switch (inputLevelCategory)
            {
                case InputLevelCategory.Soft:
                    mecoAdjustmentList = mecoControlsOnClone.GainSoft;
                    break;
                case InputLevelCategory.Moderate:
                    mecoAdjustmentList = mecoControlsOnClone.GainModerate;
                    break;
                case InputLevelCategory.Loud:
                    mecoAdjustmentList = mecoControlsOnClone.GainLoud;
                    break;
                case InputLevelCategory.Max:
                    mecoAdjustmentList = mecoControlsOnClone.MaxOutput;
                    break;
                default:
                    // Categories without a matching control set cannot be moved, so the call
                    // fails.
                    throw new InvalidOperationException("Code cannot handle an InputLevelCategory of: " + inputLevelCategory);
            }

            if (productChannelIndexesToMove == null)
            {
                // When no indexes are specified, move for all channels
                productChannelIndexesToMove = Enumerable.Range(0, _channelConfiguration.MecoProductChannels.Count).ToList();
            }
            foreach (int productChannelIndex in productChannelIndexesToMove)
            {
                mecoAdjustmentList[productChannelIndex].SetClosestEnabledPosition(positionGoal);
            }
        }

        /// <summary>
        /// The old clone belongs to the previous configuration, so it is dropped to be rebuilt on
        /// the next what-if query.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            _hearingAidConfiguration = newHearingAidConfiguration;
            _cachedClonedVha = null; // Invalidation

            // Recorded as Global so every source is reported changed when the current outer
            // transaction ends.
            _mecoModelSourcesThatHaveChanged.Add(MecoModelInputSource.Global);
        }
    }
}
