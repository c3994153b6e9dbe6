/*
 * Produces the patient's maximum output target for the fitting side and returns it as a
 * FittingSpectrum in acoustic view. GenerateMaximumTarget reads the side from the fitting
 * configuration and takes that side's audiogram, air-conduction thresholds and bone-conduction
 * thresholds from the patient information feature. It then initializes the NL2 service with them.
 * If the audiogram has at least two uncomfortable levels, MaximumTargetHelper builds the target
 * from those levels. Otherwise the NL2 service's maximum possible output is resampled onto the
 * output definition. Either result then gets the uncomfortable-level offset, is wrapped as a 2cc
 * dB SPL speech spectrum and is converted to the requested coupler.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    /// <summary>
    ///     Calculates the maximum target using nl2
    /// </summary>
    public class MaximumTargetProviderUsingNl2 : IMaximumTargetProvider
    {
        /// <summary>
        /// The constructor does not assign this field or the other two [NeedsDependency] fields.
        /// GenerateMaximumTarget dereferences all three, so they have to be populated before it is
        /// called.
        /// </summary>
        [NeedsDependency] private readonly IPatientInformationFeature _patientInformationFeature;
        [NeedsDependency] private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        private readonly INalNl2Service _nalNl2Service;
        private readonly SpectrumDefinition _outputSpectrumDefinition;

        [SubMembersNeedDependencies]
        private readonly IUncomfortableLevelOffsetApplier
            _uncomfortableLevelOffsetApplier;

        /// <param name="nalNl2Service">Service take cares of the NL2 calculation</param>
        /// <param name="uncomfortableLevelOffsetApplier">Service responsible for applying the offset to the target</param>
        /// <param name="outputSpectrumDefinition">The desired definition of the returned target</param>
        public MaximumTargetProviderUsingNl2(
            INalNl2Service nalNl2Service,
            IUncomfortableLevelOffsetApplier uncomfortableLevelOffsetApplier,
            SpectrumDefinition outputSpectrumDefinition)
        {
            // Each argument is null-checked and stored from ThrowIfNull's return value, so a null
            // argument fails at construction rather than during a later calculation.
            _nalNl2Service = nalNl2Service.ThrowIfNull(nameof(nalNl2Service));
            _outputSpectrumDefinition = outputSpectrumDefinition.ThrowIfNull(nameof(outputSpectrumDefinition));
            _uncomfortableLevelOffsetApplier =
                uncomfortableLevelOffsetApplier.ThrowIfNull(nameof(uncomfortableLevelOffsetApplier));
        }

        /// <summary>
        ///     Generate the maximum target
        /// </summary>
        /// <param name="couplerMode">The currently selected coupler</param>
        /// <param name="patientData">The currently selected patient</param>
        /// <param name="fittingFormula">The currently selected fitting formula</param>
        /// <param name="isNonAcousticEnvironment">Is in non-acoustic enviornament?</param>
        /// <returns>The calculated spectrum in acoustic view</returns>
        public FittingSpectrum GenerateMaximumTarget(
            CouplerMode couplerMode,
            IPatientData patientData,
            FittingFormulaName fittingFormula,
            bool isNonAcousticEnvironment,
            ISpectrumCalculation spectrumCalculation)
        {
            // patientData is only checked here and passed to Initialize. The audiogram and
            // thresholds come from the patient information feature for the configured side, not
            // from this argument.
            patientData.ThrowIfNull(nameof(patientData));

            var side = _fittingConfigurationFeature.Side.Position.AsEnum();
            var audiogram = _patientInformationFeature.GetAudiogramForSide(side);
            var airConductionThresholds =
                _patientInformationFeature.GetConductionThresholdsPreferringAverage(side, fittingFormula);
            // This is null when the audiogram has no bone-conduction data, and that null is passed
            // unchanged to both NL2 calls.
            var boneConductionThresholds = audiogram.BoneConductionThresholds?.ToSpectrum();
            var isForBothSides = NalNonLinear2NativeTarget.IsBinauralFitting(
                side,
                _fittingConfigurationFeature,
                _patientInformationFeature);

            // This runs before the branch, so the NL2 service is initialized even when
            // user-entered levels leave its maximum-output calculation unused.
            _nalNl2Service.Initialize(patientData, airConductionThresholds, boneConductionThresholds);
            var uncomfortableLevels = audiogram.UncomfortableLevel?.ToSpectrum();
            // The Count >= 2 test below means a single entered uncomfortable level is ignored. For
            // example, levels at 500 and 2000 Hz take the helper path, while a lone 1000 Hz value
            // or no levels at all fall to NL2.
            Spectrum maximumTarget;
            //if there are more than one uncomfortable values provided by the user
            if (uncomfortableLevels != null &&
                uncomfortableLevels.Count >= 2)
            {
                maximumTarget = MaximumTargetHelper.GetUncomfortableThresholdsFromUserEnteredValues(
                    uncomfortableLevels,
                    couplerMode,
                    fittingFormula,
                    _acousticViewConversionService,
                    _outputSpectrumDefinition,
                    spectrumCalculation);
            }
            //use NL2 calculation
            else
            {
                var uncomfortableThresholds = _nalNl2Service.GetMaximumPossibleOutputTarget(
                    airConductionThresholds,
                    boneConductionThresholds);
                // Only this branch resamples, linearly onto _outputSpectrumDefinition, because the
                // helper branch already receives that definition.
                maximumTarget =
                    uncomfortableThresholds.AdaptWithInterpolation(_outputSpectrumDefinition,
                        InterpolationAlgorithm.Linear);
            }

            // The offset is applied to whichever branch produced maximumTarget, and the fitting
            // formula is passed along with the spectrum.
            var maximumPossibleTarget = _uncomfortableLevelOffsetApplier
                .CreateUncomfortableLevelOffsetAppliedMaximumTarget(
                    maximumTarget,
                    fittingFormula);
            // The target is always wrapped as a 2cc, speech-stimulus, dB SPL spectrum with
            // standard bandwidth. It is paired with a second spectrum built only from the same
            // definition, and 200 is passed through as given.
            var result = new FittingSpectrum(
                maximumPossibleTarget,
                Bandwidth.Standard,
                new Spectrum(maximumPossibleTarget.Definition),
                200,
                CouplerMode.TwoCc,
                InputStimulusType.Speech,
                LevelUnit.dBSPL);
            // This converts from the fixed 2cc form to the caller's couplerMode, so
            // result.LevelUnit is always dBSPL here. The false flag and spectrumCalculation are
            // forwarded unchanged.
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
