/*
 * Models how a fitting responds to a high-frequency speech input at one fixed level, and reports a
 * frequency-translation audiogram candidacy that combines both sides when a binaural partner and
 * its thresholds exist. The attributed dependencies are filled in from outside, and then
 * OnDependenciesResolved wires their change events into HighFrequencySpeechOutputChanged, so that
 * call must come first. GetModeledResponse picks either the plain reference spectrum or a
 * pre-modeled translated spectrum. It shapes that spectrum through the input stimulus provider and
 * hands it to the modeling response service as a one-entry payload.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using System;
using System.Collections.Generic;
using static PRINOZO.Common.ComponentFramework.Data.SideExtensions;
using static PRINOZO.Common.EAModel.MecoModelInputTypeExtensions;

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling.Implementation
{
    public class FrequencyTranslationModelingService : IFrequencyTranslationModelingService, IVirtualFittingService, IDependencyResolutionListener
    {
        /// <summary>
        /// One level serves three uses: it sets the level of the custom stimulus, it is the
        /// payload's only key, and it is the key read back from the response, so all three must
        /// stay equal.
        /// </summary>
        private const int ModeledHighFrequencyInputLevel = 65;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;
        [NeedsDependency]
        private readonly IModelingResponseService _modelingResponseService;
        [NeedsDependency]
        private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;
        [NeedsDependency]
        private readonly IInputStimulusProviderService _inputStimulusProviderService;

        /// <summary>
        /// Set in the constructor rather than through an attribute, so it is already usable before
        /// dependency resolution.
        /// </summary>
        private readonly IHighFrequencySpeechInputSpectrumProvider _highFrequencySpeechInputSpectrumProvider;

        /// <summary>
        /// Can be null, as the null-conditional calls below assume; candidacy then rests on this
        /// side alone.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IFittingConfigurationFeature _otherSideFittingConfigurationFeature;

        /// <summary>
        /// Raised on any change from the modeling response service and on any move of a preset's
        /// translation switch, bandwidth or gain.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> HighFrequencySpeechOutputChanged;

        public FrequencyTranslationModelingService(IHighFrequencySpeechInputSpectrumProvider highFrequencySpeechInputSpectrumProvider)
        {
            _highFrequencySpeechInputSpectrumProvider = highFrequencySpeechInputSpectrumProvider.ThrowIfNull(nameof(highFrequencySpeechInputSpectrumProvider));           
        }

        /// <summary>
        /// It dereferences the attributed dependencies, so it must run only after they are set.
        /// Only presets present at this moment get handlers.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _modelingResponseService.ModelChanged += (sender, args) => HighFrequencySpeechOutputChanged?.Invoke(sender, args);

            foreach ( var ftPreset in _frequencyTranslationFeature.FeaturePresets)
            {
                // Each lambda captures its own iteration's preset, so the event args carry that
                // preset's index as a model input source.
                ftPreset.IsFrequencyTranslationEnabled.PositionChanged += (sender, args) => HighFrequencySpeechOutputChanged?.Invoke(sender, new ModelChangedEventArgs(ftPreset.PresetIndex.ToMecoModelInputSource()));
                ftPreset.FrequencyTranslationBandwidth.PositionChanged += (sender, args) => HighFrequencySpeechOutputChanged?.Invoke(sender, new ModelChangedEventArgs(ftPreset.PresetIndex.ToMecoModelInputSource()));
                ftPreset.FrequencyTranslationGain.PositionChanged += (sender, args) => HighFrequencySpeechOutputChanged?.Invoke(sender, new ModelChangedEventArgs(ftPreset.PresetIndex.ToMecoModelInputSource()));
            }
        }

        public double IgnoreThisDspFrequencyAndAbove => _highFrequencySpeechInputSpectrumProvider.UpperCutoffFrequency;

        public Spectrum GetHighFrequencySpeechInputSpectrum() => _highFrequencySpeechInputSpectrumProvider.HighFrequencySpeechInputReferenceSpectrum;

        /// <summary>
        /// A bone-conduction-only formula on either side yields None before any thresholds are
        /// read.
        /// </summary>
        public FrequencyTranslationAudiogramCandidacy GetThePairedFrequencyTranslationCandidacy(int presetIndex)
        {
            presetIndex.ThrowIfNegative(nameof(presetIndex));

            var fittingFormulaName = _fittingConfigurationFeature.GetFittingFormulaForPreset(presetIndex);
            var otherSideFittingFormulaName = _otherSideFittingConfigurationFeature?.GetFittingFormulaForPreset(presetIndex);

            if (fittingFormulaName.UsesBoneConductionOnly || otherSideFittingFormulaName?.UsesBoneConductionOnly == true)
            {
                return FrequencyTranslationAudiogramCandidacy.None;
            }

            var eitherSide = _fittingConfigurationFeature.Side.Position.AsEnum();
            var otherSide = eitherSide.GetOtherSide();

            // The opposite side's thresholds may be absent, hence the null-conditional conversion
            // on the next line; this side's are converted without a check.
            var currentSideConductionThresholds = _patientInformationFeature.GetConductionThresholdsPreferringAverage(eitherSide, null).ToAudiogramSpectrum();
            var oppositeSideConductionThresholds = _patientInformationFeature.GetConductionThresholdsPreferringAverage(otherSide, null)?.ToAudiogramSpectrum();

            var candidacyForSelectedPair = currentSideConductionThresholds.GetFrequencyTranslationAudiogramCandidacy(_patientInformationFeature.PatientAgeGroup);

            bool thresholdsWithin10dBAtFewerThanThreeFrequencies = false;
            FrequencyTranslationAudiogramCandidacy reportedCandidacy;

            // With no partner side or no partner thresholds, the candidacy from this side is
            // reported unchanged.
            if (_otherSideFittingConfigurationFeature == null ||
                oppositeSideConductionThresholds == default)
            {
                reportedCandidacy = candidacyForSelectedPair;
            }
            else
            {
                var candidacyForCompleteBinauralFit = oppositeSideConductionThresholds.GetFrequencyTranslationAudiogramCandidacy(_patientInformationFeature.PatientAgeGroup);

                // The comparison is passed a tolerance of 10 with a range from 500 to 4000.
                thresholdsWithin10dBAtFewerThanThreeFrequencies = currentSideConductionThresholds.IsWithinToleranceOfAudiogramSpectrum(oppositeSideConductionThresholds, 10,
                    500, 4000);

                // Sorts the two candidacies by their enum order, so first is never greater than
                // second.
                var (first, second) = GetFrequencyTranslationCandidaciesOrdered(candidacyForSelectedPair, candidacyForCompleteBinauralFit);

                // If the candidacies compare as A ≤ B, a true flag reports B and a false flag
                // reports A; for example, when both sides give the same value, that value is
                // reported either way.
                reportedCandidacy = thresholdsWithin10dBAtFewerThanThreeFrequencies
                    ? second
                    : first;
            }

            return reportedCandidacy;
        }

        /// <summary>
        /// presetIndex must be non-negative and must select an existing frequency-translation
        /// preset.
        /// </summary>
        public Spectrum GetModeledResponse(int presetIndex, CouplerMode couplerMode, LevelUnit levelUnit)
        {
            presetIndex.ThrowIfNegative(nameof(presetIndex));

            Spectrum modeledHighFrequencyInput = null;
            var ftPreset = _frequencyTranslationFeature.FeaturePresets[presetIndex];
            // With translation off, the unmodified reference spectrum is the input.
            if (!ftPreset.IsFrequencyTranslationEnabled.Position)
            {
                modeledHighFrequencyInput = _highFrequencySpeechInputSpectrumProvider.HighFrequencySpeechInputReferenceSpectrum;
            }
            else
            {
                // The lookup key uses the preset's current bandwidth parameter set and gain
                // position, and equality compares their values. The provider's dictionary must
                // hold an entry for every reachable bandwidth/gain combination.
                var modeledHighFrequencySpeechInputSpectrumKey = new ModeledHighFrequencySpeechInputSpectrumKey(ftPreset.CurrentBandwidthParameterSet, ftPreset.FrequencyTranslationGain.Position);
                modeledHighFrequencyInput = _highFrequencySpeechInputSpectrumProvider.ModeledHighFrequencySpeechInputSpectrumDictionary[modeledHighFrequencySpeechInputSpectrumKey];
            }

            // The chosen spectrum is replaced by a stimulus built for the fixed level, this preset
            // and its fitting formula.
            modeledHighFrequencyInput = _inputStimulusProviderService.GetCustomInputStimulus(ModeledHighFrequencyInputLevel, modeledHighFrequencyInput, presetIndex, _fittingConfigurationFeature.GetFittingFormulaForPreset(presetIndex));
            var payload = new Dictionary<int, Spectrum>
            {
                {ModeledHighFrequencyInputLevel, modeledHighFrequencyInput }
            };

            var responseDictionary = _modelingResponseService.GetModeledResponse(
                inputLevelAndThirdOctaveBandwidthSpectra: payload, 
                presetIndex: presetIndex, 
                couplerMode: couplerMode, 
                levelUnit: levelUnit);

            // The payload has one key, and the result is read back from the response under that
            // same key.
            return responseDictionary[ModeledHighFrequencyInputLevel];
        }

        private static (FrequencyTranslationAudiogramCandidacy first, FrequencyTranslationAudiogramCandidacy second) GetFrequencyTranslationCandidaciesOrdered(FrequencyTranslationAudiogramCandidacy firstCandidacy, FrequencyTranslationAudiogramCandidacy secondCandidacy)
        {
            // Returns the pair in ascending order; for equal values the order does not matter.
            return firstCandidacy <= secondCandidacy ? (firstCandidacy, secondCandidacy) : (secondCandidacy, firstCandidacy);
        }
    }
}
