/*
 * Produces NL2 speech insertion gain targets for one ear, one spectrum per input level.
 * GenerateTarget converts both ears' air conduction thresholds onto the NL1 audiometric grid
 * through GetThresholdSpectrum. It then fills a bone conduction spectrum on that grid. Under a
 * lock, it re-initializes the NL2 service only when the patient data or threshold spectra differ
 * from the cached ones, then asks the service for each level's target. The cache fields and the
 * service's initialized state carry over between calls, so initialization and the per-level
 * queries share one locked block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl1Wrapper;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Nl3;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public class NalNonLinear2NativeTarget : INalNonLinear2NativeTarget
    {
        /// <summary>
        /// Marked for injection; supplies both ears' air conduction thresholds and this side's
        /// audiogram.
        /// </summary>
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        private readonly IAudiogramSpectrumConverter _audiogramSpectrumConverter;
        private readonly INativeNalNl1FittingFormula _nativeNalNl1FittingFormula;
        private readonly INalNl2Service _nativeNalNl2Service;

        /// <summary>
        /// _patientData, _airConductionThresholds and _boneConductionThresholds hold the inputs of
        /// the last Initialize call. They are only read and written inside the lock.
        /// </summary>
        private IPatientData _patientData;
        private Spectrum _airConductionThresholds;
        private Spectrum _boneConductionThresholds;
        /// <summary>
        /// When true, thresholds are interpolated onto the NL1 grid. When false, only exactly
        /// matching frequencies are copied, and the rest get InvalidNalDataValue.
        /// </summary>
        private readonly bool _adaptThresholdInputToNalNativeSpectrumDefinition;
        /// <summary>
        /// When true, the other ear is always treated as all zero, whatever the patient data holds.
        /// </summary>
        private readonly bool _defaultOtherSideThresholdsToAllZeroes;
        private readonly ICategorizedLogger _categorizedLogger;
        private Spectrum _allZeroesSpectrum;
        private readonly object _initializationLockObject = new object();

        /// <summary>
        /// Each service argument and the logger go through ThrowIfNull; the two flags stay fixed
        /// for the object's lifetime.
        /// </summary>
        public NalNonLinear2NativeTarget(
            IAudiogramSpectrumConverter audiogramSpectrumConverter,
            INativeNalNl1FittingFormula nativeNalNl1FittingFormula,
            INalNl2Service nativeNalNl2Service,
            bool adaptThresholdInputToNalNativeSpectrumDefinition,
            bool defaultOtherSideThresholdsToAllZeroes,
            Logger logger)
        {
            _audiogramSpectrumConverter = audiogramSpectrumConverter.ThrowIfNull(nameof(audiogramSpectrumConverter));
            _nativeNalNl2Service = nativeNalNl2Service.ThrowIfNull(nameof(nativeNalNl2Service));
            _nativeNalNl1FittingFormula = nativeNalNl1FittingFormula.ThrowIfNull(nameof(nativeNalNl1FittingFormula));
            _adaptThresholdInputToNalNativeSpectrumDefinition = adaptThresholdInputToNalNativeSpectrumDefinition;
            _defaultOtherSideThresholdsToAllZeroes = defaultOtherSideThresholdsToAllZeroes;
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
        }

        public IReadOnlyDictionary<int, Spectrum> GenerateTarget(
            Side side,
            IReadOnlyList<int> inputLevels,
            IPatientData patientData,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations,
            out Spectrum airConductionThresholdSpectrum)
        {
            inputLevels.ThrowIfNull(nameof(inputLevels));
            patientData.ThrowIfNull(nameof(patientData));

            // Get the optional compression ratio offset.
            var compRatioOffsetIsSet = false;

            var airConductionThresholds =
                _patientInformationFeature.GetConductionThresholdsPreferringAverage(
                    side,
                    FittingFormulaName.NalNl2);

            // May be null when the other ear has no thresholds; that case is resolved inside the
            // lock.
            var otherSideAirConductionThresholds =
                    _patientInformationFeature.GetConductionThresholdsPreferringAverage(
                        side.GetOtherSide(),
                        FittingFormulaName.NalNl2);

            var thisAudiogramNalThresholdsSpectrum = GetThresholdSpectrum(airConductionThresholds);

            // Null only when this side has no air conduction thresholds. The caller then gets an
            // empty dictionary and a null out spectrum instead of an exception.
            if (thisAudiogramNalThresholdsSpectrum == null)
            {
                airConductionThresholdSpectrum = null;
                return new Dictionary<int, Spectrum>();
            }

            _categorizedLogger.Debug(FormattableString.Invariant($"NL2 this side audiogram {thisAudiogramNalThresholdsSpectrum.ToString("f3")}"));

            // Never null: the helper always returns a spectrum on the NL1 grid.
            var boneConductionThresholdSpectrum = GetBoneConductionThresholds(
                _patientInformationFeature.GetAudiogramForSide(side),
                thisAudiogramNalThresholdsSpectrum);

            if (boneConductionThresholdSpectrum != null)
            {
                _categorizedLogger.Debug(FormattableString.Invariant($"NL2 this side Bone conduction audiogram {boneConductionThresholdSpectrum.ToString("f3")}"));
            }

            var inputLevelToTargetInsertionGain = new Dictionary<int, Spectrum>();

            lock (_initializationLockObject)
            {
                // Initialization runs on the first call and whenever the patient data, air
                // conduction spectrum or bone conduction spectrum differs from the cached one.
                // Repeated calls with equal inputs skip Initialize.
                if (_patientData == null ||
                 !_patientData.Equals(patientData) ||
                 !thisAudiogramNalThresholdsSpectrum.Equals(_airConductionThresholds) ||
                 (boneConductionThresholdSpectrum != null && !boneConductionThresholdSpectrum.Equals(_boneConductionThresholds)))
                {
                    // Runs before the cache is updated, so if it throws, the old cache stays and
                    // the next call tries again.
                    _nativeNalNl2Service.Initialize(patientData, thisAudiogramNalThresholdsSpectrum, boneConductionThresholdSpectrum);

                    // Cache the data.
                    _patientData = patientData;
                    _airConductionThresholds = thisAudiogramNalThresholdsSpectrum;
                    _boneConductionThresholds = boneConductionThresholdSpectrum;
                }

                // The all-zero flag wins. Otherwise a missing other ear falls back to this ear's
                // spectrum, and a present one is converted the same way as this ear's.
                var otherSideAudiogramNalThresholdsSpectrum = _defaultOtherSideThresholdsToAllZeroes
                    ? AllZeroNalSpectrum
                    : (otherSideAirConductionThresholds == null
                    ? thisAudiogramNalThresholdsSpectrum
                    : GetThresholdSpectrum(otherSideAirConductionThresholds));

                _categorizedLogger.Debug(FormattableString.Invariant($"NL2 other side audiogram {otherSideAudiogramNalThresholdsSpectrum.ToString("f3")}"));

                // A repeated level makes Dictionary.Add throw, and an empty list yields an empty
                // dictionary.
                foreach (var inputLevel in inputLevels)
                {
                    var insertionGainTarget = _nativeNalNl2Service.GetSpeechInsertionGainTarget(
                        thisAudiogramNalThresholdsSpectrum,          // Audiometric data (hearing levels (HL)) for the test ear (in dB re ANSI-2004). NOTE: This is the same as Audiometric1
                        boneConductionThresholdSpectrum,    // NOTE: This is the same as Audiometric2
                        otherSideAudiogramNalThresholdsSpectrum,     // Audiometric data (hearing levels (HL)) for the nontest ear (in dB re ANSI-2004). NOTE: This is the same as Audiometric3
                        inputLevel,                                  // Target Level input SPL (in force value dialog : Speech)
                        compRatioOffsetIsSet);                       // toggle, whether to decrease or increase Compression Ratios

                    inputLevelToTargetInsertionGain.Add(inputLevel, insertionGainTarget);
                }
            }

            airConductionThresholdSpectrum = thisAudiogramNalThresholdsSpectrum;

            return inputLevelToTargetInsertionGain;
        }

        /// <summary>
        /// Without a wireless configuration, the fitting counts as binaural when the other ear has
        /// an audiogram; with one, IsAidPaired alone decides.
        /// </summary>
        public static bool IsBinauralFitting(Side side, IFittingConfigurationFeature fittingConfigurationFeature, IPatientInformationFeature patientInformationFeature)
        {
            return (fittingConfigurationFeature.WirelessConfiguration == null)
                    ? ((patientInformationFeature.GetAudiogramForSide(side.GetOtherSide()) != null))
                    : (fittingConfigurationFeature.WirelessConfiguration.IsAidPaired());
        }

        public SpectrumDefinition NalNl2AudiometricSpectrumDefintion => _nativeNalNl2Service.NalNl2SpectrumDefintion;

        private Spectrum GetBoneConductionThresholds(
            IAudiogram thisSideAudiogram,
            Spectrum thisAirConductionThresholds)
        {
            // The loop adds exactly one value per grid frequency, so the result always matches the
            // NL1 definition.
            var valuesList = new List<double>(_nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition.Count);

            var ygIFrequencies2 = _nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition.Frequencies.AsReadOnlyList();

            // With no bone conduction thresholds, a one-point placeholder at 50 Hz stands in, so
            // every other grid frequency falls back to air conduction.
            var boneConductionThresholdSpectrum =
                    thisSideAudiogram.BoneConductionThresholds?.ToSpectrumExcludingNoResponsePoints()
                    ?? new Spectrum(new SpectrumDefinition(new int[1] { 50 }));

            for (var i = 0; i < ygIFrequencies2.Count; i++)
            {
                if (boneConductionThresholdSpectrum.ContainsKey(ygIFrequencies2[i]))
                {
                    valuesList.Add(boneConductionThresholdSpectrum[ygIFrequencies2[i]]);
                }
                else if (thisAirConductionThresholds.ContainsKey(ygIFrequencies2[i]))
                {
                    // This approach of using the air conduction thresholds in lieu of bone conduction ones was carried
                    // over from hearing instruments'.
                    valuesList.Add(thisAirConductionThresholds[ygIFrequencies2[i]]);
                }
                else
                {
                    valuesList.Add(NalNonLinear.InvalidNalDataValue);
                }
            }

            var threshholdSpectrum = new Spectrum(valuesList, _nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition);

            return threshholdSpectrum;
        }

        /// <summary>
        /// Built once through ThreadSafe.LazyInit and reused, with zero at every NL1 grid
        /// frequency.
        /// </summary>
        private Spectrum AllZeroNalSpectrum =>
            ThreadSafe.LazyInit(
            ref this._allZeroesSpectrum,
            () => new Spectrum(Enumerable.Repeat(0.0, _nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition.Count), _nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition));

        /// <summary>
        /// Returns null only for null input. Example with thresholds at 500 and 1000 and a grid
        /// point at 750: interpolation gives a value between the two, while exact copying gives
        /// InvalidNalDataValue.
        /// </summary>
        private Spectrum GetThresholdSpectrum(Spectrum thresholds)
        {
            if (thresholds == null)
            {
                return null;
            }

            var thresholdSpectrum = _audiogramSpectrumConverter.ToSpectrum(thresholds);

            if (_adaptThresholdInputToNalNativeSpectrumDefinition)
            {
                thresholdSpectrum =
                    thresholdSpectrum.AdaptWithInterpolation(
                        _nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition,
                        InterpolationAlgorithm.Linear,
                        ExtrapolationMethod.HorizontalExtension);
            }
            else
            {
                IReadOnlyList<double> nalInputValues =
                    _nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition.Frequencies.Select(
                            frequency =>
                                thresholdSpectrum.ContainsKey(frequency)
                                    ? thresholdSpectrum[frequency]
                                    : NalNonLinear.InvalidNalDataValue)
                        .AsReadOnlyList();

                thresholdSpectrum = new Spectrum(nalInputValues, _nativeNalNl1FittingFormula.NalNl1AudiometricSpectrumDefinition);
            }

            return thresholdSpectrum;
        }
    }
}
