/*
 * Produces a maximum output target for the fitting side, either from the Seewald generator or from
 * user-entered uncomfortable levels, and returns it as a FittingSpectrum in acoustic view.
 * GenerateMaximumTarget converts the side's conduction thresholds with the audiogram spectrum
 * converter and logs them. It takes the user-entered path when the audiogram has at least two
 * uncomfortable levels and uses the Seewald generator otherwise. The chosen spectrum gets the
 * uncomfortable-level offset, is resampled onto the output definition, is wrapped as a 2cc dB SPL
 * speech spectrum and is converted to the requested coupler.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    /// <summary>
    ///     Generates maximum targets using seewald calculaiton
    /// </summary>
    public class MaximumTargetProviderUsingSeewald : IMaximumTargetProvider
    {
        /// <summary>
        /// This is the only field the constructor does not set. GenerateMaximumTarget uses it for
        /// both the helper call and the final conversion, so it has to be populated before that
        /// method runs.
        /// </summary>
        [NeedsDependency] private readonly IAcousticViewConversionService _acousticViewConversionService;

        private readonly IPatientInformationFeature _patientInformationFeature;
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IAudiogramSpectrumConverter _audiogramSpectrumConverter;
        private readonly SpectrumDefinition _outputSpectrumDefinition;
        private readonly ISeewaldMaximumTargetGenerator _seewaldMaximumTargetGenerator;

        [SubMembersNeedDependencies]
        private readonly IUncomfortableLevelOffsetApplier
            _uncomfortableLevelOffsetApplier;

        private readonly ICategorizedLogger _categorizedLogger;

        /// <param name="seewaldMaximumTargetGenerator">Service responsible the generating the maximum target using Seewald equation</param>
        /// <param name="audiogramSpectrumConverter">Service responsible for converting the patient data to acceptable format for Seewald services</param>
        /// <param name="uncomfortableLevelOffsetApplier">Service responsible for applying the offset to the target</param>
        /// <param name="outputSpectrumDefinition">The desired definition of the returned target</param>
        public MaximumTargetProviderUsingSeewald(
            ISeewaldMaximumTargetGenerator seewaldMaximumTargetGenerator,
            IAudiogramSpectrumConverter audiogramSpectrumConverter,
            IPatientInformationFeature patientInformationFeature,
            IFittingConfigurationFeature fittingConfigurationFeature,
            IUncomfortableLevelOffsetApplier uncomfortableLevelOffsetApplier,
            SpectrumDefinition outputSpectrumDefinition,
            Logger logger)
        {
            _seewaldMaximumTargetGenerator =
                seewaldMaximumTargetGenerator.ThrowIfNull(nameof(seewaldMaximumTargetGenerator));
            _patientInformationFeature = patientInformationFeature.ThrowIfNull(nameof(patientInformationFeature));
            _audiogramSpectrumConverter = audiogramSpectrumConverter.ThrowIfNull(nameof(audiogramSpectrumConverter));
            _outputSpectrumDefinition = outputSpectrumDefinition.ThrowIfNull(nameof(outputSpectrumDefinition));
            _fittingConfigurationFeature = fittingConfigurationFeature.ThrowIfNull(nameof(fittingConfigurationFeature));
            _uncomfortableLevelOffsetApplier =
                uncomfortableLevelOffsetApplier.ThrowIfNull(nameof(uncomfortableLevelOffsetApplier));
            // The logger is null-checked before BindCategory is called on it. Here BindCategory
            // takes no argument, unlike in EstatNativeTarget, which passes this.
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
        }

        /// <summary>
        ///     Generate the maximum target
        /// </summary>
        /// <param name="couplerMode">The currently selected coupler</param>
        /// <param name="patientData">The currently selected patient</param>
        /// <param name="fittingFormula">The currently selected fitting formula</param>
        /// <param name="isNonAcousticEnvironment">Is in non-acoustic enviornment?</param>
        /// <returns>The calculated spectrum in acoustic view</returns>
        public FittingSpectrum GenerateMaximumTarget(
            CouplerMode couplerMode,
            IPatientData patientData,
            FittingFormulaName fittingFormula,
            bool isNonAcousticEnvironment,
            ISpectrumCalculation spectrumCalculation)
        {
            // patientData is checked but nothing else here reads it. Every input comes from the
            // patient information and fitting configuration features for the configured side.
            patientData.ThrowIfNull(nameof(patientData));

            var side = _fittingConfigurationFeature.Side.Position.AsEnum();
            var thresholds = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side, fittingFormula);
            // The conversion runs on every call. Its result feeds the log line and the Seewald
            // branch, and the user-entered branch does not read it.
            var thresholdsWithExtendedFrequency = _audiogramSpectrumConverter.ToSpectrum(thresholds);
            // FormattableString.Invariant keeps the message independent of the current culture,
            // and the f3 format writes each value with three decimals.
            _categorizedLogger.Debug(FormattableString.Invariant($"Seewald max target audiogram {thresholdsWithExtendedFrequency.ToString("f3")}"));
            var audiogram = _patientInformationFeature.GetAudiogramForSide(side);
            // This is null when the audiogram has no uncomfortable levels, which sends control to
            // the Seewald branch.
            var uncomfortableLevels = audiogram.UncomfortableLevel?.ToSpectrum();
            Spectrum uncomfortableThresholds;
            //if there are more than one uncomfortable values provided by the user
            if (uncomfortableLevels != null &&
                uncomfortableLevels.Count >= 2)
            {
                // This path needs two or more levels. For example, two entered levels use the
                // helper, while one entered level falls back to Seewald. The helper receives the
                // coupler mode, the fitting formula and the output definition.
                uncomfortableThresholds = MaximumTargetHelper.GetUncomfortableThresholdsFromUserEnteredValues(
                    uncomfortableLevels,
                    couplerMode,
                    fittingFormula,
                    _acousticViewConversionService,
                    _outputSpectrumDefinition, spectrumCalculation);
            }
            //use seewald calculation
            else
            {
                // The Seewald generator gets only the converted thresholds, so uncomfortable
                // levels, coupler mode and formula play no part in this branch.
                uncomfortableThresholds = _seewaldMaximumTargetGenerator.GenerateMaximumTarget(
                    thresholdsWithExtendedFrequency);
            }

            // Unlike the NL2 provider, resampling comes after the offset and covers both branches,
            // so the helper's result is also interpolated linearly onto _outputSpectrumDefinition.
            var maximumPossibleTarget = _uncomfortableLevelOffsetApplier
                .CreateUncomfortableLevelOffsetAppliedMaximumTarget(
                    uncomfortableThresholds,
                    fittingFormula).AdaptWithInterpolation(_outputSpectrumDefinition,
                    InterpolationAlgorithm.Linear);
            // This uses the same fixed 2cc, speech, dB SPL wrapper as the NL2 provider, but with
            // third-octave bandwidth. The second spectrum is built from the definition alone, and
            // 200 is passed as given.
            var result = new FittingSpectrum(
                maximumPossibleTarget,
                Bandwidth.ThirdOctave,
                new Spectrum(maximumPossibleTarget.Definition),
                200,
                CouplerMode.TwoCc,
                InputStimulusType.Speech,
                LevelUnit.dBSPL);
            // This converts from the fixed 2cc form to the caller's couplerMode. The false flag
            // and spectrumCalculation are forwarded unchanged.
            return _acousticViewConversionService.ConvertToAcousticView(
                result,
                couplerMode,
                result.LevelUnit,
                fittingFormula,
                false,
                spectrumCalculation);
        }
    }
}
