/*
 * Builds DSL v5 speech targets for one side by gathering the fitting inputs and passing them to
 * the native fitting formula. GenerateTarget fetches the audiogram and air conduction thresholds
 * and computes an insert RECD for the DSL rule. It converts the thresholds to a spectrum on the
 * DSL full-spectrum frequencies and adds bone conduction and UCL data. It then returns the
 * formula's per-level dictionary as it comes back. An empty input set returns an empty dictionary
 * before any of this work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.WindowsImplementation.NativeTargets
{
    public class Dslv5NativeTarget : IDslv5NativeTarget
    {
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        [NeedsDependency]
        private readonly IAcousticViewConversionDataProvider _acousticViewConversionDataProvider;

        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        [NeedsDependency]
        private readonly IFittingFormulaOptions _fittingFormulaOptions;

        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        [NeedsDependency(Required = false)]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        private readonly IAudiogramSpectrumConverter _audiogramSpectrumConverter;
        private readonly ICategorizedLogger _categorizedLogger;

        [SubMembersNeedDependencies]
        private readonly INativeDslv5FittingFormula _nativeDslv5FittingFormula;

        public Dslv5NativeTarget(IAudiogramSpectrumConverter audiogramSpectrumConverter, INativeDslv5FittingFormula nativeDslv5FittingFormula, Logger logger)
        {
            _audiogramSpectrumConverter = audiogramSpectrumConverter.ThrowIfNull(nameof(audiogramSpectrumConverter));
            _nativeDslv5FittingFormula = nativeDslv5FittingFormula.ThrowIfNull(nameof(nativeDslv5FittingFormula));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        public IReadOnlyDictionary<int, Spectrum> GenerateTarget(Side side, IReadOnlyDictionary<int, Spectrum> inputLevelAndStimuli, IPatientData patientData)
        {
            var results = new Dictionary<int, Spectrum>();
            // Returning early skips the audiogram lookup, the null check and the RECD work, so
            // empty input never throws for missing thresholds.
            if (!inputLevelAndStimuli.Any())
            {
                return results;
            }

            _categorizedLogger.Debug("Starting generation of DSL gain targets for " + side);

            var audiogram = _patientInformationFeature.GetAudiogramForSide(side);
            
            // Thresholds are requested for the DSL rule specifically. A null result stops
            // generation with an exception naming the side.
            var ac = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side, FittingFormulaName.Dslio5Rule);
            if (ac == null)
            {
                throw new InvalidOperationException("No air conduction thresholds for " + side);
            }

            // The V2 sub-feature is optional; when absent the RECD is computed with TALNOMEX-based
            // modeling off.
            var measureRealEarFeature = _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature as IAcousticModelOptimizationV2SubFeature;

            // The RECD uses the DSL rule rather than the configured formula and is passed on
            // without resampling. The formula receives it as the real-ear-to-coupler insert
            // spectrum.
            var insertRecd = _acousticViewConversionDataProvider.GetInsertRealEarCouplerDifference(
                FittingFormulaName.Dslio5Rule,
                patientData.Birthdate,
                patientData.Gender,
                _hearingAidConfiguration,
                _acousticOptionsFeature.GetBteConnector(),
                _fittingFormulaOptions,
                measureRealEarFeature?.IsTalnomexBasedAcousticModelingEnabled ?? false,
                measureRealEarFeature?.TalnomexBasedAcousticModelingVersionNumber ?? 0,
                measureRealEarFeature?.TalnomexBasedAcousticModelingIndex ?? 0);

            // Conversion and resampling put the air conduction thresholds on the same frequencies
            // the formula uses for its compression threshold LTASS.
            var acSpectrum = _audiogramSpectrumConverter.ToSpectrum(ac)
                .AdaptWithInterpolation(TargetExtensions.DslFullSpectrumDefinition);

            // Bone conduction is converted excluding no-response points, and it is null when the
            // audiogram has no bone conduction data.
            var boneConductionThresholds = audiogram.BoneConductionThresholds?.ToSpectrumExcludingNoResponsePoints();
            var uncomfortableLevelThresholds = audiogram.GetUncomfortableLevelsForDslv5();

            _categorizedLogger.Debug("Getting DSL gain targets for " + side);

            // The formula uses only the style from the hearing-aid configuration. The returned
            // dictionary is keyed by input level as given.
            var nativeDsl = _nativeDslv5FittingFormula.GetSpeechSplTarget(
                inputLevelAndStimuli,
                patientData,
                _hearingAidConfiguration,
                insertRecd,
                acSpectrum,
                boneConductionThresholds,
                uncomfortableLevelThresholds);

            _categorizedLogger.Debug("Completed gain target generation from DSL for " + side);

            // Entries for levels above 80 cover only the compression threshold frequencies, while
            // lower levels cover the wrapper's full result frequencies.
            return nativeDsl;
        }
    }
}
