/*
 * Gathers both ears' air and bone conduction data for one side and hands it, with the input levels
 * and patient data, to the NL3 service, which returns the targets. A missing other-ear audiogram
 * or missing other-ear air thresholds fall back to this ear's values. Every available spectrum is
 * logged at debug level before the call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl3;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public class NalNonLinear3NativeTarget : INalNonLinear3NativeTarget
    {
        private readonly INalNl3Service _nalNl3Service;
        private readonly ICategorizedLogger _categorizedLogger;

        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        public NalNonLinear3NativeTarget(INalNl3Service nalNl3Service, Logger logger)
        {
            _nalNl3Service = nalNl3Service.ThrowIfNull(nameof(nalNl3Service));
            // The logger category is bound to this instance.
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        public IReadOnlyDictionary<int, Spectrum> GenerateTarget(
            Side side,
            IReadOnlyList<int> inputLevels,
            IPatientData patientData)
        {
            inputLevels.ThrowIfNull(nameof(inputLevels));
            patientData.ThrowIfNull(nameof(patientData));

            var thisSideAirConductionThresholds =
                _patientInformationFeature.GetConductionThresholdsPreferringAverage(
                    side,
                    FittingFormulaName.NalNl3);

            // When the other ear has no air conduction thresholds, this ear's are used for both.
            var otherSideAirConductionThresholds =
                _patientInformationFeature.GetConductionThresholdsPreferringAverage(
                    side.GetOtherSide(),
                    FittingFormulaName.NalNl3) ?? thisSideAirConductionThresholds;

            var thisSideAudiogram = _patientInformationFeature.GetAudiogramForSide(side);
            var otherSideAudiogram = _patientInformationFeature.GetAudiogramForSide(side.GetOtherSide());

            var thisSideBoneConductionSpectrum =
                thisSideAudiogram.BoneConductionThresholds?.ToSpectrumExcludingNoResponsePoints();

            // Falls back to this ear's bone spectrum only when the other audiogram is missing. An
            // audiogram without bone conduction data gives null instead.
            var otherSideBoneConductionSpectrum =
                otherSideAudiogram != null
                    ? otherSideAudiogram.BoneConductionThresholds?.ToSpectrumExcludingNoResponsePoints()
                    : thisSideBoneConductionSpectrum;

            _categorizedLogger.Debug(FormattableString.Invariant($"This side ({side}) air conduction thresholds: {thisSideAirConductionThresholds.ToString("f3")}"));
            _categorizedLogger.Debug(FormattableString.Invariant($"Other side ({side.GetOtherSide()}) air conduction thresholds: {otherSideAirConductionThresholds.ToString("f3")}"));

            // Bone conduction spectra can be null, so each is logged only when present.
            if (thisSideBoneConductionSpectrum != null)
            {
                _categorizedLogger.Debug(FormattableString.Invariant($"This side ({side}) bone conduction thresholds: {thisSideBoneConductionSpectrum.ToString("f3")}"));
            }

            if (otherSideBoneConductionSpectrum != null)
            {
                _categorizedLogger.Debug(FormattableString.Invariant($"Other side ({side.GetOtherSide()}) bone conduction thresholds: {otherSideBoneConductionSpectrum.ToString("f3")}"));
            }

            // Nothing is cached here; every call passes all six values straight to the service.
            return _nalNl3Service.GenerateSpeechInsertionGainTargets(
                inputLevels,
                patientData,
                thisSideAirConductionThresholds,
                otherSideAirConductionThresholds,
                thisSideBoneConductionSpectrum,
                otherSideBoneConductionSpectrum);
        }
    }
}
