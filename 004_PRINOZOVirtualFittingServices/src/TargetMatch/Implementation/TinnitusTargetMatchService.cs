/*
 * Sets the band levels of a preset's tinnitus stimulus according to its stimulus mode: an
 * audiogram-shaped target, the custom minimum masking measurements, or a canned noise shape. A
 * canned noise shape starts from a white-noise target, is lowered, and is then tilted by the
 * mode's spectral slope. Most paths that write levels turn a wanted level into a band position the
 * same way. A dB SPL level is rounded, converted to a digital level by the modeling service, and
 * applied as a delta from the preset's current digital parameter value, clamped to the band's
 * position range. Matching starts either from the public MatchTinnitusBandsUsingAudiogram call,
 * which can also repeat the match on linked presets, or from change events, and the event-driven
 * matching begins only after OnDependenciesResolved has subscribed the handlers. Without a usable
 * audiogram, both the audiogram-shaped and the canned-noise paths fall back to a fixed quarter of
 * each band's range.
 */
#nullable enable

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.Tinnitus;
using PRINOZO.VirtualFitting.Services.Tinnitus.Implementation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using static System.FormattableString;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// Implementation of ITinnitusTargetMatchService.
    /// </summary>
    public class TinnitusTargetMatchService : ITinnitusTargetMatchService, IDependencyResolutionListener
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of the TinnitusTargetMatchService.
        /// </summary>
        /// <param name="tinnitusAudiogramShapedTarget">A way to generate a tinnitus target from the patient's audiogram.</param>
        /// <param name="tinnitusCustomStimulusValidation">A way to validate the custom tinnitus inputs, recommend adjusting the measurements if inaccurate.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="ignorePresetLinking">This ensures Preset linking is not applied when performing target matches specifically to all linked presets.</param>
        public TinnitusTargetMatchService(ITinnitusAudiogramShapedTarget tinnitusAudiogramShapedTarget, ITinnitusCustomStimulusValidation tinnitusCustomStimulusValidation, Logger logger, bool ignorePresetLinking)
        {
            _tinnitusAudiogramShapedTarget = tinnitusAudiogramShapedTarget.ThrowIfNull(nameof(tinnitusAudiogramShapedTarget));
            _tinnitusStimulusValidation = tinnitusCustomStimulusValidation.ThrowIfNull(nameof(tinnitusCustomStimulusValidation));
            // The logger is bound to this instance's category once, and all debug output below
            // goes through _categorizedLogger.
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
            _ignorePresetLinking = ignorePresetLinking;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the spectral slopes for each tinnitus spectral mode.
        /// </summary>
        private IReadOnlyDictionary<TinnitusStimulusMode, Int32> TinnitusModeSpectralSlopes =>
#pragma warning disable CSE0003 // Use expression-bodied members
            ThreadSafe.LazyInit(ref _tinnitusModeSpectralSlopes, () => new Dictionary<TinnitusStimulusMode, Int32>()
            {
                { TinnitusStimulusMode.PinkNoise, -3 },
                { TinnitusStimulusMode.OceanNoise, -3 },
                { TinnitusStimulusMode.RedNoise, -6 },
                { TinnitusStimulusMode.BlueNoise, 3 },
                { TinnitusStimulusMode.PurpleNoise, 6 }
            });
#pragma warning restore CSE0003 // Use expression-bodied members

        #endregion Properties

        #region MatchTinnitusBands

        /// <inheritdoc cref="ITinnitusTargetMatchService.MatchTinnitusBandsUsingAudiogram(int)" />
        public void MatchTinnitusBandsUsingAudiogram(int presetIndex)
        {
            // Falls back to a single-preset match when linking is ignored or either optional
            // linking dependency was not supplied, so nothing is propagated to other presets in
            // that case.
            if (_ignorePresetLinking || _presetLinkingSuppression == null || _presetLinkingFeature == null)
            {
                MatchTinnitusBandsUsingAudiogramInternal(presetIndex);
                return;
            }
            // The transaction is disposed at the end of the using block, so it covers both the
            // requested preset's match and every linked-preset match below.
            using (_presetLinkingSuppression.BeginPresetLinkingSuppressionTransaction(false, true))
            {
                MatchTinnitusBandsUsingAudiogramInternal(presetIndex);

                // The linked list is read after the first match. The loop runs only when at least
                // two presets are linked and the requested preset is one of them, so an unlinked
                // preset gets a single match.
                IReadOnlyList<Int32> linkedPresetIndexes = _presetLinkingFeature.GetLinkedPresetIndexes();

                if (_presetLinkingFeature.HasAtLeastTwoLinkedPresets &&
                    linkedPresetIndexes != null &&
                    linkedPresetIndexes.Contains(presetIndex))
                {
                    // Each other linked preset goes through the internal match, which reads that
                    // preset's own mode. For example, linked presets {0, 2, 3} with presetIndex 2
                    // run the match for 2, then 0, then 3.
                    foreach (Int32 linkedPresetIndex in linkedPresetIndexes
                                                        .Where(i => i != presetIndex))
                    {
                        if (_tinnitusFeature.FeaturePresets[presetIndex].TinnitusStimulusMode.Position != TinnitusStimulusMode.Off)
                        {
                            MatchTinnitusBandsUsingAudiogramInternal(linkedPresetIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the preset's current mode. Off leaves the bands untouched. Any mode that
        /// is not AudiogramShaped, Custom or a canned noise shape throws NotSupportedException,
        /// which propagates out of both the public call and the mode-change handler.
        /// </summary>
        private void MatchTinnitusBandsUsingAudiogramInternal(Int32 presetIndex)
        {
            TinnitusStimulusMode tinnitusStimulusMode = _tinnitusFeature.FeaturePresets[presetIndex].TinnitusStimulusMode.Position;
            if (tinnitusStimulusMode == TinnitusStimulusMode.Off)
            {
                return;
            }

            if (tinnitusStimulusMode == TinnitusStimulusMode.AudiogramShaped)
            {
                SetTinnitusBandLevelsUsingAudiogramShape(presetIndex);
            }
            else if (tinnitusStimulusMode == TinnitusStimulusMode.Custom)
            {
                SetTinnitusBandLevelsUsingCustomization(presetIndex);
            }
            else if (tinnitusStimulusMode.IsTinnitusStimulusACannedNoiseShape)
            {
                SetTinnitusBandLevelsUsingCannedNoiseAlgorithm(tinnitusStimulusMode, presetIndex);
            }
            else
            {
                throw new NotSupportedException($"Tinnitus matching not supported for: {(String)tinnitusStimulusMode}");
            }
        }

        #endregion MatchTinnitusBands

        #region CanExecute

        /// <summary>
        /// Gets a value indicating whether or not the TinnitusTargetMatch service can be used.
        /// </summary>
        /// <param name="presetIndex">The preset index to see if TinnitusTargetMatch can be used.</param>
        /// <returns>True if the tinnitus target match service can be used.</returns>
        public Boolean CanExecuteTinnitusTargetMatch(Int32 presetIndex)
        {
            // A preset with no configuration entry can never be matched, and this guard keeps the
            // indexers below from throwing for it.
            if (!_presetConfiguration.ContainsKey(presetIndex))
            {
                return false;
            }

            // Input-referred speech playback presets are decided only by their three flags and
            // skip the environment check. For example, a mobile playback preset returns false even
            // with an enabled environment.
            if (_presetConfiguration[presetIndex].IsInputReferredSpeechPlayback)
            {
                return !_presetConfiguration[presetIndex].IsFitting &&
                       !_presetConfiguration[presetIndex].IsAutoStreaming &&
                       !_presetConfiguration[presetIndex].IsMobile;
            }
            // Every other preset can be matched unless its environment is Disabled.
            if (_environmentsFeature.FeaturePresets[presetIndex].Environment.Position == EnvironmentName.Disabled)
            {
                return false;
            }
            return true;
        }

        #endregion CanExecute

        #region Private Methods

        /// <summary>
        /// For internal use, used to enable all bands of a tinnitus stimulus.
        /// </summary>
        /// <param name="tinnitusFeaturePreset">The stimulus to enable bands within.</param>
        /// <param name="enabled">Enables or disables the stimulus's bands.</param>
        private static void EnableBands(ITinnitusFeaturePreset tinnitusFeaturePreset, Boolean enabled)
        {
            //Enable all bands.
            foreach (IAdjustment<Int32> bandAdjustment in tinnitusFeaturePreset.Bands)
            {
                // Every band gets the same flag and no per-band state is kept, so a single saved
                // value is enough to restore them.
                bandAdjustment.Enabled = enabled;
            }
        }

        /// <summary>
        /// Sets the tinnitus bands to the stimulus pre-determined algorithm.
        /// </summary>
        /// <param name="presetIndex">The preset index to set the tinnitus bands on.</param>
        /// <param name="tinnitusStimulusMode">The current canned noise algorithm.</param>
        private void SetTinnitusBandLevelsUsingCannedNoiseAlgorithm(TinnitusStimulusMode tinnitusStimulusMode, Int32 presetIndex)
        {
            // The audiogram is taken for the side the fitting configuration currently selects. A
            // missing audiogram leaves the spectrum null and leads to the quarter-range fallback
            // below.
            Side side = _fittingConfigurationFeature.Side.Position.AsEnum();
            AudiogramSpectrum? audiogramAirConductionSpectrum = _patientInformationFeature.GetAudiogramForSide(side)?.AirConductionThresholds;

            ITinnitusFeaturePreset tinnitusFeaturePreset = _tinnitusFeature.FeaturePresets[presetIndex];

            // Band 0's enabled flag is saved as the state for all bands and written back to every
            // band at the end. Bands[0] is indexed unconditionally, so at least one band must
            // exist.
            Boolean currentEnabledStateOfBands = tinnitusFeaturePreset.Bands[0].Enabled;

            // Bands stay enabled from here until the restore after the tilt loop.
            EnableBands(tinnitusFeaturePreset, true);

            // True only when the air-conduction spectrum has thresholds at all three of 500, 1000
            // and 2000 Hz. A null spectrum gives false because of the null-conditional comparison
            // with true.
            Boolean has500Threshold = audiogramAirConductionSpectrum?.HasThresholdsAtFrequencies(500, 1000, 2000) == true;

            if (audiogramAirConductionSpectrum != null && !has500Threshold)
            {
                // When thresholds are missing, the spectrum is replaced by one with missing points
                // estimated using the current fitting formula, and the three-frequency check runs
                // again. If it still fails, the fallback branch below is taken.
                audiogramAirConductionSpectrum = audiogramAirConductionSpectrum.WithMissingPointsEstimated(_fittingConfigurationFeature.FittingFormula.Position);
                has500Threshold = audiogramAirConductionSpectrum.HasThresholdsAtFrequencies(500, 1000, 2000);
            }

            // NaN marks "no average". The check below also rejects a NaN average from a spectrum
            // that did pass the threshold check.
            Double whiteNoisePureToneAverage = Double.NaN;
            if (has500Threshold)
            {
                whiteNoisePureToneAverage = audiogramAirConductionSpectrum!.GetThreePointPureToneAverage();
            }

            if (has500Threshold && !Double.IsNaN(whiteNoisePureToneAverage))
            {
                _categorizedLogger.Debug(Invariant($"White noise pure tone average {whiteNoisePureToneAverage} for preset {presetIndex}"));

                // This only checks that the preset has a model input stimulus. If it is absent,
                // the method throws before any band changes, and SetStimulusLevels repeats the
                // same lookup.
                if (_modelInputTinnitusPresets.FirstOrDefault(p => p.PresetIndex == presetIndex) == null)
                {
                    throw new InvalidOperationException($"Not able to cast Tinnitus feature preset to gain access tinnitus parameter values for preset {presetIndex}.");
                }

                // SetStimulusLevels reads this list by band index, so it needs at least one entry
                // per band.
                IReadOnlyList<Double> stimulusLevelsInDecibelsSPL = TinnitusWhiteNoiseTarget.GetStimulusLevelsInDecibelsSpl(whiteNoisePureToneAverage, tinnitusFeaturePreset, _acousticOptionsFeature);

                String levels = String.Join(",", stimulusLevelsInDecibelsSPL.SelectToArray(v => v.ToString("f3", CultureInfo.InvariantCulture)));
                _categorizedLogger.Debug(Invariant($"White noise levels {levels} for preset {presetIndex}"));

                // Canned modes without an entry in the slope table keep the unlowered white-noise
                // levels and get no tilt below.
                if (TinnitusModeSpectralSlopes.TryGetValue(tinnitusStimulusMode, out Int32 slope))
                {
                    // The offset depends only on the slope's size, not its sign. Pink noise (-3)
                    // and blue noise (3) both lower every band by 9 dB, and red (-6) and purple
                    // (6) lower them by 18 dB.
                    Double spectralOffset = Math.Abs(slope) * 3.0;
                    stimulusLevelsInDecibelsSPL = stimulusLevelsInDecibelsSPL.Select(v => v - spectralOffset).AsReadOnlyList();
                }

                // Levels are written as position deltas from the preset's current digital values;
                // see SetTinnitusBandAdjustmentUsingDigitalValue.
                SetStimulusLevels(stimulusLevelsInDecibelsSPL, tinnitusFeaturePreset);

                levels = String.Join(",", stimulusLevelsInDecibelsSPL.SelectToArray(v => v.ToString("f3", CultureInfo.InvariantCulture)));
                _categorizedLogger.Debug(Invariant($"Adjusted levels {levels} for preset {presetIndex}"));

                // Called after the lowered levels are written and before any tilt step. The
                // quarter-range fallback branch does not call it.
                _tinnitusSpectralTiltService.ReinitializeTiltBaseline(presetIndex);
            }
            else
            {
                _categorizedLogger.Debug(Invariant($"White noise setting levels to 25 percent of full range for preset {presetIndex}"));
                // Reached when there is no audiogram, when the three thresholds cannot be had even
                // after estimation, or when the average is NaN.
                SetStimulusLevelsToTwentyFivePercentOfTheFullRange(presetIndex);
            }

            //Enabling the bands adjustment moved to the end of this method so that tilting could still be performed on disabled bands.
            if (TinnitusModeSpectralSlopes.TryGetValue(tinnitusStimulusMode, out Int32 tiltSlope))
            {
                // A negative slope (falling toward the higher frequencies) tilts toward bass and a
                // positive one toward treble. The loop runs one tilt step (1 dB per octave) per unit
                // of slope, so red noise (-6) takes six steps and pink noise (-3) takes three.
                SpectralTiltDirection spectralTiltDirection = tiltSlope < 0 ? SpectralTiltDirection.TowardBass : SpectralTiltDirection.TowardTreble;
                // TiltToward skips a step when no band can tilt further, so six steps may move the
                // bands fewer than six times.
                for (Int32 i = 0; i < Math.Abs(tiltSlope); ++i)
                {
                    TiltToward(presetIndex, spectralTiltDirection);
                }
            }

            // Writes band 0's saved flag back onto all bands, so bands that were disabled before
            // the match end up disabled again, holding the new levels.
            EnableBands(tinnitusFeaturePreset, currentEnabledStateOfBands);

            // Ocean noise shares pink noise's slope of -3, so its levels and tilt match pink
            // noise. It differs only in the modulation rate set here, which is written even when
            // that adjustment is disabled.
            if (tinnitusStimulusMode == TinnitusStimulusMode.OceanNoise)
            {
                tinnitusFeaturePreset.RateOfStimulusModulation.SetPositionEvenIfDisabled(TinnitusModulation.Medium);
            }
        }

        /// <summary>
        /// The check comes first, so once no band can tilt further in that direction a step does
        /// nothing and logs nothing.
        /// </summary>
        private void TiltToward(Int32 presetIndex, SpectralTiltDirection spectralTiltDirection)
        {
            if (_tinnitusSpectralTiltService.SomeBandsCanTilt(presetIndex, spectralTiltDirection))
            {
                _tinnitusSpectralTiltService.TiltBands(presetIndex, spectralTiltDirection);

                _categorizedLogger.Debug(Invariant($"Tilting bands in {spectralTiltDirection} for preset {presetIndex}"));
            }
        }

        /// <summary>
        /// Sets the tinnitus bands CustomStimulusSubFeature measurements.
        /// </summary>
        /// <param name="presetIndex">The preset index to set the tinnitus bands on.</param>
        private void SetTinnitusBandLevelsUsingCustomization(Int32 presetIndex)
        {
            // Custom matching needs the wizard to have been run and the optional acoustic stimulus
            // service to be present. If either is missing, the method throws before any band
            // changes.
            if (!_tinnitusFeature.CustomStimulusSubFeature.TinnitusWizardHasBeenRun)
            {
                throw new InvalidOperationException("Cannot set tinnitus band using custom measurements with tinnitus wizard not run.");
            }
            if (_tinnitusAcousticStimulusService == null)
            {
                throw new InvalidOperationException("Custom tinnitus stimulus is not supported.");
            }

            // Each fine-tuning subgroup becomes one frequency group, given by its list of band
            // indices. A group's position in this list is the number the validation returns and
            // the loop below checks.
            IList<IReadOnlyList<Int32>> frequencyGroupBandIndices = _channelConfiguration.TinnitusFineTuningSubGroupChannels.SelectToList(a => a.TinnitusProductChannelIndexes);

            // Only groups whose custom measurements pass validation come back. When none pass, the
            // whole match throws and no band is changed.
            IEnumerable<Int32> frequencyGroupsWithAcceptableValues = _tinnitusStimulusValidation.GetFrequencyGroupsWithAcceptableCustomMeasurements(_tinnitusFeature.CustomStimulusSubFeature, frequencyGroupBandIndices);

            if (!frequencyGroupsWithAcceptableValues.Any())
            {
                throw new InvalidOperationException("The custom stimulus measurements are not valid for creating a custom target.");
            }

            ITinnitusFeaturePreset tinnitusFeaturePreset = _tinnitusFeature.FeaturePresets[presetIndex];

            IModelInputTinnitusPresetStimulus? modelInputTinnitusPresetStimulus =
                _modelInputTinnitusPresets.FirstOrDefault(p => p.PresetIndex == tinnitusFeaturePreset.PresetIndex);

            if (modelInputTinnitusPresetStimulus == null)
            {
                throw new InvalidOperationException("Not able to cast Tinnitus feature preset to gain access tinnitus parameter values for preset " + tinnitusFeaturePreset.PresetIndex + ".");
            }

            // The digital values are read once before the loop, and each band's delta is taken
            // against this list rather than against values changed earlier in the loop.
            Int32[] currentDigitalParameterValues = modelInputTinnitusPresetStimulus.TinnitusTherapySubBandShaping.AsArray();

            // Minimum masking levels are indexed by band index, not by group index, and are used
            // directly as digital band levels.
            IReadOnlyList<Int32> minimumMaskingLevels = _tinnitusFeature.CustomStimulusSubFeature.MinimumMaskingLevels;

            for (Int32 i = 0; i < frequencyGroupBandIndices.Count; ++i)
            {
                if (frequencyGroupsWithAcceptableValues.Contains(i))
                {
                    // Each band of an accepted group goes to its own minimum masking level. For
                    // example, a group holding bands 4 and 5 sets them from
                    // minimumMaskingLevels[4] and minimumMaskingLevels[5].
                    foreach (Int32 bandIndex in frequencyGroupBandIndices[i])
                    {
                        // Matches levels to minimum masking level.
                        SetTinnitusBandAdjustmentUsingDigitalValue(tinnitusFeaturePreset, bandIndex, minimumMaskingLevels[bandIndex], currentDigitalParameterValues);
                    }
                }
                else
                {
                    foreach (Int32 bandIndex in frequencyGroupBandIndices[i])
                    {
                        // Bands in groups with unacceptable measurements go to position 0, the
                        // bottom of the position range.
                        tinnitusFeaturePreset.Bands[bandIndex].Position = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the tinnitus bands to the specific audiogram shape.
        /// </summary>
        /// <param name="presetIndex">The preset index to modify.</param>
        private void SetTinnitusBandLevelsUsingAudiogramShape(Int32 presetIndex)
        {
            // Uses the audiogram for the currently selected fitting side. Without an
            // air-conduction spectrum, the bands go to a quarter of their range instead.
            Side side = _fittingConfigurationFeature.Side.Position.AsEnum();
            AudiogramSpectrum? audiogramAirConduction = _patientInformationFeature.GetAudiogramForSide(side)?.AirConductionThresholds;
            if (audiogramAirConduction == null)
            {
                _categorizedLogger.Debug(Invariant($"Audiogram shaped setting levels to 25 percent of full range for preset {presetIndex}"));
                SetStimulusLevelsToTwentyFivePercentOfTheFullRange(presetIndex);
                return;
            }

            ITinnitusFeaturePreset tinnitusFeaturePreset = _tinnitusFeature.FeaturePresets[presetIndex];

            // Unlike the canned-noise path, this does no threshold check or estimation. The
            // spectrum is passed as is, with a true flag, to the target generator.
            IReadOnlyList<Double> stimulusLevelsInDecibelsSPL = _tinnitusAudiogramShapedTarget.GetStimulusLevelsInDecibelsSpl(tinnitusFeaturePreset, audiogramAirConduction, true);

            _categorizedLogger.Debug(Invariant($"Audiogram shaped stimulus levels being set {String.Join(",", stimulusLevelsInDecibelsSPL.SelectToArray(t => t.ToString("f3", CultureInfo.InvariantCulture)))}"));

            // This path only writes levels: it leaves band enabled states, the tilt baseline and
            // any tilt untouched.
            SetStimulusLevels(stimulusLevelsInDecibelsSPL, tinnitusFeaturePreset);
        }

        /// <summary>
        /// Sets tinnitus stimulus levels to the acceptable range across all bands.
        /// </summary>
        /// <param name="stimulusLevelsInDecibelsSPL">The levels set to all bands of the stimulus.</param>
        /// <param name="tinnitusFeaturePreset">The TinnitsFeaturePreset to modify.</param>
        private void SetStimulusLevels(IReadOnlyList<Double> stimulusLevelsInDecibelsSPL, ITinnitusFeaturePreset tinnitusFeaturePreset)
        {
            // The current digital values are read once and passed for every band, so each delta is
            // measured from the state before this call.
            IReadOnlyList<Int32> currentDigitalParameterValues = GetTinnitusBandDigitalParameterValues(tinnitusFeaturePreset);

            for (Int32 currentBandIndex = 0; currentBandIndex < tinnitusFeaturePreset.Bands.Count; currentBandIndex++)
            {
                // Rounds half away from zero before conversion, so 42.5 dB SPL becomes 43 and -2.5
                // becomes -3.
                Int32 currentStimulusLevelRoundedToInteger = (Int32)Math.Round(stimulusLevelsInDecibelsSPL[currentBandIndex], MidpointRounding.AwayFromZero);

                // The modeling service converts the whole-dB level into the digital level for this
                // particular band index.
                Int32 currentStimulusLevelInDigitalParameterValues = _tinnitusModelingService.GetDigitalStimulusLevel(currentStimulusLevelRoundedToInteger, currentBandIndex);

                SetTinnitusBandAdjustmentUsingDigitalValue(tinnitusFeaturePreset, currentBandIndex, currentStimulusLevelInDigitalParameterValues, currentDigitalParameterValues);
            }
        }

        /// <summary>
        /// Gets the current tinnitus band parameter values.
        /// </summary>
        /// <param name="tinnitusFeaturePreset">The current preset to get the current tinnitus parameter values.</param>
        /// <returns>Returns a readOnlyList of the current parameter values of the tinnitus bands.</returns>
        private IReadOnlyList<Int32> GetTinnitusBandDigitalParameterValues(ITinnitusFeaturePreset tinnitusFeaturePreset)
        {
            IModelInputTinnitusPresetStimulus? modelInputTinnitusPresetStimulus =
                _modelInputTinnitusPresets.FirstOrDefault(p => p.PresetIndex == tinnitusFeaturePreset.PresetIndex);

            if (modelInputTinnitusPresetStimulus == null)
            {
                throw new InvalidOperationException("Not able to cast Tinnitus feature preset to gain access tinnitus parameter values for preset " + tinnitusFeaturePreset.PresetIndex + ".");
            }

            return modelInputTinnitusPresetStimulus.TinnitusTherapySubBandShaping.AsArray();
        }

        private IReadOnlyList<Int32> GetTinnitusBandAcousticParameterValues(ITinnitusFeaturePreset tinnitusFeaturePreset, IReadOnlyList<IProductChannel> tinnitusProductChannels)
        {
            IReadOnlyList<Int32> digitalParameterValues = GetTinnitusBandDigitalParameterValues(tinnitusFeaturePreset);

            return tinnitusProductChannels.Select((c, i) => Convert.ToInt32(
                _tinnitusModelingService.GetAcousticStimulusLevel(digitalParameterValues[c.Index], c.Index)
            )).AsReadOnlyList();
        }

        /// <summary>
        /// Sets the tinnitus band adjustment using a passed in digital value.
        /// </summary>
        /// <param name="tinnitusFeaturePreset">The stimulus to sets its band level.</param>
        /// <param name="bandIndex">The band index to set using the digital value.</param>
        /// <param name="digitalBandLevel">The digital value of the band.</param>
        /// <param name="currentDigitalParameterValues">The digital parameter values of the bands.</param>
        public static void SetTinnitusBandAdjustmentUsingDigitalValue(ITinnitusFeaturePreset tinnitusFeaturePreset, int bandIndex, int digitalBandLevel, IReadOnlyList<Int32> currentDigitalParameterValues)
        {
            // This needs to be an IAdjustment<Int32> to set the position below
            IAdjustment<Int32> desiredBand = tinnitusFeaturePreset.Bands[bandIndex];

            // Positions run from 0 to PositionMap.Count - 1, so a 64-entry map gives a top
            // position of 63.
            Int32 maximumPostion = desiredBand.PositionMap.Count - 1;

            // Position and digital value are treated as moving one for one. For example, with a
            // current digital value of 20, a wanted 26 and position 10, the result is 16; a wanted
            // 5 from position 10 gives -5, which is clamped to 0.
            Int32 deltaFromCurrentPosition = digitalBandLevel - currentDigitalParameterValues[bandIndex];
            Int32 desiredPostion = (desiredBand.Position + deltaFromCurrentPosition).LimitByBounds(0, maximumPostion);

            desiredBand.Position = desiredPostion;
        }

        /// <summary>
        /// This is a helper method to set all of the tinnitus band levels
        /// to a value that is 25% of the total range of the dynamic stimulus shapes.
        /// This is a last case scenario since sometimes we are not able to
        /// calculate a white noise level to match the patient's audiogram.
        /// </summary>
        /// <param name="presetIndex">The preset index to modify the tinnitus bands on.</param>
        private void SetStimulusLevelsToTwentyFivePercentOfTheFullRange(Int32 presetIndex)
        {
            ITinnitusFeaturePreset tinnitusFeaturePreset = _tinnitusFeature.FeaturePresets[presetIndex];

            for (Int32 i = 0; i < tinnitusFeaturePreset.Bands.Count; i++)
            {
                IAdjustment<Int32> tinnitusBand = tinnitusFeaturePreset.Bands[i];

                // Count times 0.25, rounded half away from zero: a 41-entry map gives position 10,
                // and a 10-entry map gives 3 (2.5 rounded up). Positions are set directly rather
                // than through digital deltas, and band enabled states are left alone.
                Int32 twentyFivePercentOfTheFullRange = (Int32)Math.Round(tinnitusBand.PositionMap.Count * 0.25, MidpointRounding.AwayFromZero);

                tinnitusBand.Position = twentyFivePercentOfTheFullRange;
            }
        }

        #endregion Private Methods

        #region TinnitusMatchChannels

        /// <see cref="ITinnitusTargetMatchService.OnDependenciesResolved" />
        public void OnDependenciesResolved()
        {
            // subscribe to tinnitus stimulus mode changes to update the tinnitus target
            foreach (ITinnitusFeaturePreset preset in _tinnitusFeature.FeaturePresets)
            {
                // Subscriptions happen here rather than in the constructor, because the
                // constructor sets none of the dependency fields read here. All presets share one
                // handler, which finds its preset again from the sender.
                preset.TinnitusStimulusMode.PositionChanged += TinnitusStimulusMode_PositionChanged;
            }

            // subscribe to acoustic options changes to update the target for the audiogram shape
            SubscribeToPositionChanged(_acousticOptionsFeature.Earbud);
            SubscribeToPositionChanged(_acousticOptionsFeature.ModelingVent);
            SubscribeToPositionChanged(_acousticOptionsFeature.Earpiece);
            SubscribeToPositionChanged(_acousticOptionsFeature.BteConnector);
        }

        /// <summary>
        /// A null option is skipped without error, so only the options that are present get
        /// subscribed.
        /// </summary>
        private void SubscribeToPositionChanged<T>(IAdjustment<T>? adjustment)
        {
            if (adjustment != null)
            {
                adjustment.PositionChanged += AcousticOptionChanged;
            }
        }

        private void AcousticOptionChanged(object sender, AdjustmentChangedEventArgs e)
        {
            // Position changes raised while deserializing are ignored, so loading stored settings
            // does not recompute band levels.
            if (e.IsDeserializing)
            {
                return;
            }
            TargetMatchIfAudiogramShaped();
        }

        private void TargetMatchIfAudiogramShaped()
        {
            foreach (ITinnitusFeaturePreset preset in _tinnitusFeature.FeaturePresets)
            {
                Int32 presetIndex = preset.PresetIndex;
                // Only presets currently in AudiogramShaped mode that pass
                // CanExecuteTinnitusTargetMatch are re-matched. The audiogram-shape setter is
                // called directly, with no linking suppression and no linked-preset propagation.
                if (preset.TinnitusStimulusMode.Position == TinnitusStimulusMode.AudiogramShaped && CanExecuteTinnitusTargetMatch(presetIndex))
                {
                    SetTinnitusBandLevelsUsingAudiogramShape(presetIndex);
                }
            }
        }

        #endregion TinnitusMatchChannels

        private void TinnitusStimulusMode_PositionChanged(object sender, PositionChangedEventArgs<TinnitusStimulusMode> e)
        {
            // Bands are enabled on every mode change, whether deserializing or not, before
            // anything else runs.
            _tinnitusFeatureServiceAccess.EnableTinnitusBands();
            if (e.IsDeserializing)
            {
                // While deserializing, only volume control is enabled and no matching happens. The
                // flag passed on this path is always true.
                _tinnitusFeatureServiceAccess.EnableTinnitusVolumeControl(e.IsDeserializing);
                return;
            }

            // Find which preset TinnitusStimulusMode changed.
            IAdjustment<TinnitusStimulusMode>? modeAdjustment = sender as IAdjustment<TinnitusStimulusMode>;
            // The preset is found by comparing its mode adjustment with the sender. If no preset
            // matches, preset is null and matching is skipped, but volume control is still enabled
            // at the end.
            ITinnitusFeaturePreset? preset = _tinnitusFeature.FeaturePresets.FirstOrDefault(x => Equals(x.TinnitusStimulusMode, modeAdjustment));

            if (preset != null && CanExecuteTinnitusTargetMatch(preset.PresetIndex))
            {
                // Unlike the public entry point, this checks only the suppression dependency and
                // matches only the changed preset; linked presets are not matched from this
                // handler.
                if (_ignorePresetLinking || _presetLinkingSuppression == null)
                {
                    MatchTinnitusBandsUsingAudiogramInternal(preset.PresetIndex);
                }
                else
                {
                    using (_presetLinkingSuppression.BeginPresetLinkingSuppressionTransaction(false, true))
                    {
                        MatchTinnitusBandsUsingAudiogramInternal(preset.PresetIndex);
                    }
                }
            }

            // Reached whether the match ran or was skipped. The flag is always false here, because
            // deserializing changes returned earlier.
            _tinnitusFeatureServiceAccess.EnableTinnitusVolumeControl(e.IsDeserializing);
        }

        #region Dependencies

        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;
        #pragma warning disable RCS1213 // Remove unused member declaration.
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency]
        private readonly ITinnitusFeature _tinnitusFeature;
        [NeedsDependency]
        private readonly ITinnitusFeatureServiceAccess _tinnitusFeatureServiceAccess;
        /// <summary>
        /// Optional. Custom mode throws when it is absent, and this code otherwise only null-checks
        /// it.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly ITinnitusCustomAcousticStimulusService _tinnitusAcousticStimulusService;
#pragma warning restore RCS1213 // Remove unused member declaration.

        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        [NeedsDependency]
        private readonly ITinnitusModelingService _tinnitusModelingService;

        /// <summary>
        /// Looked up by PresetIndex in several places. A preset with no entry makes every path that
        /// writes levels through digital deltas throw, while the quarter-range fallback still
        /// works.
        /// </summary>
        [NeedsDependency]
        private readonly IReadOnlyCollection<IModelInputTinnitusPresetStimulus> _modelInputTinnitusPresets;

#pragma warning disable RCS1213 // Remove unused member declaration.
        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency]
        private readonly IChannelConfiguration _channelConfiguration;
#pragma warning restore RCS1213 // Remove unused member declaration.

        /// <summary>
        /// Optional. When absent, MatchTinnitusBandsUsingAudiogram matches only the requested
        /// preset.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IPresetLinkingFeature _presetLinkingFeature;
        /// <summary>
        /// Optional. When absent, both entry points match without a suppression transaction.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IPresetLinkingSuppression _presetLinkingSuppression;
        /// <summary>
        /// Used by the canned-noise path for baseline resets, tilt checks and tilt steps.
        /// </summary>
        [NeedsDependency]
        private readonly ITinnitusSpectralTiltService _tinnitusSpectralTiltService;

        [SubMembersNeedDependencies]
        private readonly ITinnitusAudiogramShapedTarget _tinnitusAudiogramShapedTarget;
        private readonly ITinnitusCustomStimulusValidation _tinnitusStimulusValidation;
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// When true, both entry points skip suppression and linked-preset matching entirely.
        /// </summary>
        private readonly Boolean _ignorePresetLinking;
        /// <summary>
        /// Backing field, filled on the first read of TinnitusModeSpectralSlopes and not read
        /// directly anywhere else.
        /// </summary>
        private Dictionary<TinnitusStimulusMode, Int32>? _tinnitusModeSpectralSlopes;
        #endregion Dependencies
    }
}
