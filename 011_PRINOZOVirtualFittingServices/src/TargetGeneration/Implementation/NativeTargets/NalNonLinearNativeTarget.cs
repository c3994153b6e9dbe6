/*
 * Produces NAL-NL1 targets for one ear at each requested input level, either insertion gain or
 * speech-o-gram depending on a constructor flag. Patient data is cached in a Lazy, so the native
 * formula is initialized again only when the patient data differs from the last call; that
 * initialization runs on the first Value read in the same call. Thresholds for both ears come from
 * the patient information feature and are converted to spectra. Where configured, they are
 * interpolated onto the formula's audiometric frequencies before the formula is evaluated once per
 * level.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public class NalNonLinearNativeTarget: INalNonLinearNativeTarget
    {
        /// <summary>
        /// The constructor does not assign this field or the acoustic view conversion service. Both
        /// carry NeedsDependency and must be set before GenerateTarget or Initialize uses them.
        /// </summary>
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;
        
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        private readonly IAudiogramSpectrumConverter _audiogramSpectrumConverter;

        private readonly INativeNalNl1FittingFormula _nativeNalNl1FittingFormula;

        /// <summary>
        /// Holds the patient data the formula was last initialized for; it is null until the first
        /// call with a non-empty level list.
        /// </summary>
        private System.Lazy<IPatientData> _patientData;

        private readonly bool _generateInsertionGainTargets;

        private readonly bool _adaptThresholdInputToNl1NativeFittingFormula;

        private readonly ICategorizedLogger _categorizedLogger;

        public NalNonLinearNativeTarget(IAudiogramSpectrumConverter audiogramSpectrumConverter, INativeNalNl1FittingFormula nativeNalNl1FittingFormula, bool generateInsertionGainTargets, bool adaptThresholdInputToNl1NativeFittingFormula, Logger logger)
        {
            _audiogramSpectrumConverter = audiogramSpectrumConverter;
            _nativeNalNl1FittingFormula = nativeNalNl1FittingFormula;
            _generateInsertionGainTargets = generateInsertionGainTargets;
            _adaptThresholdInputToNl1NativeFittingFormula = adaptThresholdInputToNl1NativeFittingFormula;
            _categorizedLogger = logger.ThrowIfNull("logger").BindCategory();
        }
       
        public IReadOnlyDictionary<int, Spectrum> GenerateTarget(Side side, IReadOnlyList<int> inputLevels, IPatientData patientData)
        {
            Dictionary<int, Spectrum> outputDictionary = new Dictionary<int, Spectrum>();
            // An empty level list returns an empty result before any initialization or threshold
            // lookup happens.
            if (!inputLevels.Any())
            {
                return outputDictionary;
            }

            // Handle patient data initialization
            if (_patientData == null || !_patientData.Value.Equals(patientData))
            {
                // Replacing the Lazy makes the next Value read call Initialize again, with the new
                // patient data and the acoustic view conversion service.
                _patientData = new System.Lazy<IPatientData>(
                    () =>
                    {
                        _nativeNalNl1FittingFormula.Initialize(patientData, _acousticViewConversionService);
                        return patientData;
                    });
            }

            // Use Lazy initialized
            IPatientData usedPatientData = _patientData.Value;

            Spectrum thisSideAudiogram = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side, null);
            Spectrum otherSideAudiogram = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side.GetOtherSide(), null);

            Spectrum airConductionThresholdsThisSide = _audiogramSpectrumConverter.ToSpectrum(thisSideAudiogram);

            // When this flag is off, this side's thresholds keep the frequency grid produced by
            // the audiogram converter.
            if (_adaptThresholdInputToNl1NativeFittingFormula)
            {
                airConductionThresholdsThisSide = airConductionThresholdsThisSide.AdaptWithInterpolation(_nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
            }

            ExtendCategorizedLogger.Debug(_categorizedLogger, System.FormattableString.Invariant($"NL1 this side audiogram {airConductionThresholdsThisSide.ToString("f3")}"));

            // Without an other-side audiogram, this side's thresholds are used for both ears.
            // Otherwise the other side is always interpolated onto the NL1 audiometric definition,
            // whatever the adapt flag says.
            Spectrum airConductionThresholdsOtherSide = otherSideAudiogram == null
                ? airConductionThresholdsThisSide
                : _audiogramSpectrumConverter.ToSpectrum(otherSideAudiogram).AdaptWithInterpolation(_nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);

            ExtendCategorizedLogger.Debug(_categorizedLogger, System.FormattableString.Invariant($"NL1 other side audiogram {airConductionThresholdsOtherSide.ToString("f3")}"));

            foreach (int inputLevel in inputLevels)
            {
                // Insertion gain uses both ears, while the speech-o-gram uses this side only.
                // Dictionary.Add throws on a repeated input level; for example, levels {50, 65,
                // 50} fail at the second 50.
                Spectrum nativeTarget = _generateInsertionGainTargets
                    ? _nativeNalNl1FittingFormula.GetSpeechInsertionGainTarget(airConductionThresholdsThisSide, airConductionThresholdsOtherSide, inputLevel)
                    : _nativeNalNl1FittingFormula.GetSpeechOGramTarget(airConductionThresholdsThisSide, inputLevel);
                outputDictionary.Add(inputLevel, nativeTarget);
            }

            return outputDictionary;
        }
    }
}
