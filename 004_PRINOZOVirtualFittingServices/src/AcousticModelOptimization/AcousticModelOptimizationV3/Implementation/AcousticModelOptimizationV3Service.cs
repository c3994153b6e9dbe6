/*
 * Turns an inward-facing microphone measurement and the current earbud settings into an
 * AutoFitResult. SetInwardFacingMicMeasurements must run first: it keeps the raw response and
 * stimulus, and it deconvolves them into InwardFacingMicImpulseResponse. GenerateAutoFitResult
 * then checks the earpiece and earbud. It passes that impulse response and a receiver sensitivity
 * offset by 20 dB to the model prediction algorithm, runs wear, leak and unreliable-measurement
 * detection against nominal vent-out corrections, and hands all four results to ProcessResults.
 * The nominal corrections are loaded once per instance and cached, and a constructor argument can
 * replace the default implementation of each algorithm.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation
{
    /// <inheritdoc cref = "IAcousticModelOptimizationV3Service" />
    public class AcousticModelOptimizationV3Service : IAcousticModelOptimizationV3Service
    {
        /// <summary>
        /// None of these fields is assigned by the constructor. ProcessResults,
        /// GenerateAutoFitResult and the nominal-correction cache all read them, so they have to be
        /// populated before either public method is called.
        /// </summary>
        [NeedsDependency] private readonly IAcousticViewConversionDataProvider _acousticViewDataProvider;
        [NeedsDependency] private readonly IAcousticViewConversionService _acousticViewConversionService;
        [NeedsDependency] private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        [NeedsDependency] private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency] private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        /// <summary>
        /// These are fixed at construction: a non-null override wins, otherwise the default
        /// implementation is created, so none of them is null after the constructor.
        /// </summary>
        private readonly IModelPredictionAlgorithm _modelPredictionAlgorithm;
        private readonly IWearDetectionAlgorithm _wearDetectionAlgorithm;
        private readonly ILeakDetectionAlgorithm _leakDetectionAlgorithm;
        private readonly IUnreliableMeasurementAlgorithm _unreliableMeasurementAlgorithm;
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// Raw inputs kept by SetInwardFacingMicMeasurements for the unreliable-measurement check.
        /// They stay null until that method passes its length check, and GenerateAutoFitResult
        /// hands them on with the null-forgiving operator.
        /// </summary>
        private IReadOnlyList<double>? _inwardMicMeasuredResponse;
        private IReadOnlyList<double>? _talnomexScaledStimulus;

        /// <summary>
        /// Backing field for CachedNominalVentOutCorrections; it is filled on first access and then
        /// reused for the life of the instance.
        /// </summary>
        private IReadOnlyDictionary<VentVectorRic, Spectrum>? _cachedNominalVentOutCorrections;

        /// <inheritdoc />
        public Spectrum InwardFacingMicImpulseResponse { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hearingAidConfiguration">The hearing aid configuration to use for AMO.</param>
        /// <param name="modelPredictionAlgorithmOverride">Optional override of the model prediction algorithm.</param>
        /// <param name="wearDetectionAlgorithmOverride">Optional override of the wear detection algorithm.</param>
        /// <param name="leakDetectionAlgorithmOverride">Optional override of the leak detection algorithm.</param>
        /// <param name="unreliableMeasurementAlgorithmOverride">Optional override of the unreliable measurement algorithm.</param>
        public AcousticModelOptimizationV3Service(
            IHearingAidConfiguration hearingAidConfiguration,
            IModelPredictionAlgorithm? modelPredictionAlgorithmOverride = null,
            IWearDetectionAlgorithm? wearDetectionAlgorithmOverride = null,
            ILeakDetectionAlgorithm? leakDetectionAlgorithmOverride = null,
            IUnreliableMeasurementAlgorithm? unreliableMeasurementAlgorithmOverride = null)
        {
            _hearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));

            _modelPredictionAlgorithm = modelPredictionAlgorithmOverride ?? new ModelPredictionAlgorithm();
            _wearDetectionAlgorithm = wearDetectionAlgorithmOverride ?? new WearDetectionAlgorithm();
            _leakDetectionAlgorithm = leakDetectionAlgorithmOverride ?? new LeakDetectionAlgorithm();
            _unreliableMeasurementAlgorithm = unreliableMeasurementAlgorithmOverride ?? new UnreliableMeasurementAlgorithm();
        }

        /// <inheritdoc />
        public void SetInwardFacingMicMeasurements(
            IReadOnlyList<double> denormalizedResponse, 
            IReadOnlyList<double> scaledStimulus)
        {
            denormalizedResponse.ThrowIfNull(nameof(denormalizedResponse));
            scaledStimulus.ThrowIfNull(nameof(scaledStimulus));

            // The check runs before any field is written, so a mismatched pair leaves the
            // previously stored measurements and impulse response untouched.
            if (denormalizedResponse.Count != scaledStimulus.Count)
            {
                throw new ArgumentException($"The inward-facing mic response and stimulus must have the same number of samples. " +
                    $"Response count: {denormalizedResponse.Count}, " +
                    $"Stimulus count: {scaledStimulus.Count}.");
            }

            // The raw arrays are stored before deconvolution. If the frequency check below throws,
            // these fields already hold the new data while InwardFacingMicImpulseResponse still
            // holds the previous spectrum.
            _inwardMicMeasuredResponse = denormalizedResponse;
            _talnomexScaledStimulus = scaledStimulus;

            var impulseResponse = ResponseDeconvolutionHelper.DeconvolveImpulseResponse(scaledStimulus, denormalizedResponse);
            // Frequencies for a 20000 Hz sample rate are rounded to whole hertz and deduplicated.
            // If rounding collapses two neighbouring frequencies onto one integer, Distinct
            // shortens the array and the length check below fails.
            var frequencies = ResponseDeconvolutionHelper.GetDeconvolutionFrequencySet(impulseResponse.Count, 20000)
                .Select(f => Convert.ToInt32(f, CultureInfo.InvariantCulture))
                .Distinct()
                .ToArray();

            if (impulseResponse.Count != frequencies.Length)
            {
                throw new InvalidOperationException(
                    "Impulse response and associated frequencies were not the same length. This indicates that the frequencies contained duplicate values when converted to integers and may " +
                    $"mean that the sample rate of the TalnoMex stimulus/measured response is no longer {20000}Hz.");
            }

            // The integer frequencies become the spectrum definition, so each impulse-response
            // value is paired by index with one frequency.
            InwardFacingMicImpulseResponse = new Spectrum(
                impulseResponse,
                new SpectrumDefinition(frequencies));
        }

        /// <inheritdoc />
        public AutoFitResult ProcessResults(
            ModelPredictionResult modelPredictionResult,
            WearDetectionResult wearDetectionResult,
            LeakDetectionResult leakDetectionResult,
            UnreliableMeasurementResult unreliableMeasurementResult)
        {
            // Everything is evaluated on the model prediction's own spectrum definition, and
            // FittingFormula must be set. The residual is what remains of the predicted real-ear
            // coupler difference after removing the vent-out correction and the insert RECD for
            // the fitting formula's position; for example, 12 dB − 3 dB − 4 dB leaves 5 dB at that
            // frequency.
            var spectrumDefinition = modelPredictionResult.RealEarCouplerDifferenceHearingAid.Definition;
            var bonePhones = _acousticViewConversionService.GetInsertRealEarCouplerDifference(spectrumDefinition, _fittingConfigurationFeature.FittingFormula!.Position);
            var residual = modelPredictionResult.RealEarCouplerDifferenceHearingAid - modelPredictionResult.VentOutCorrection - bonePhones;

            // Each flag is true for exactly one enum value (NotInTheEar, UnreliableMeasurement or
            // MoreOpen); any other outcome of those checks leaves the flag false.
            return new AutoFitResult(
                modelPredictionResult.VentInCorrection,
                modelPredictionResult.VentOutCorrection,
                residual,
                bonePhones,
                WearDetectionFlagged: wearDetectionResult == WearDetectionResult.NotInTheEar,
                UnreliableMeasurementFlagged: unreliableMeasurementResult == UnreliableMeasurementResult.UnreliableMeasurement,
                LeakDetectionFlagged: leakDetectionResult == LeakDetectionResult.MoreOpen);
        }

        /// <inheritdoc />
        public AutoFitResult GenerateAutoFitResult(Spectrum deviceSpecificReceiverSensitivity)
        {
            // The V3 sub-feature supplies the inward mic amplifier and decimation filter gains
            // used by the unreliable-measurement check, so any other sub-feature type is rejected
            // up front.
            if (_measuredRealEarDataFeature.AcousticModelOptimizationSubFeature is not IAcousticModelOptimizationV3SubFeature amoSubFeature)
            {
                throw new InvalidCastException($"The AMO sub-feature is not of type {nameof(IAcousticModelOptimizationV3SubFeature)}.");
            }

            // A missing earpiece gives a null position, which also fails the Earbud comparison and
            // throws.
            var earpiecePosition = _acousticOptionsFeature.Earpiece?.Position;

            if (earpiecePosition != VirtualFitting.ComponentFramework.Data.Earpiece.Earbud)
            {
                throw new InvalidOperationException($"Cannot run AutoFit on a non-earbud earpiece." +
                    $" Current earpiece is: {_acousticOptionsFeature.Earpiece?.Position}");
            }

            // This throws unless the earbud adjustment is enabled and its position is one of the
            // three mapped values.
            var currentVentVectorRic = GetCurrentVentVectorRic();

            // The lookup uses the fitted earbud's vent vector. The cache only guarantees the Open
            // entry, so a Slimline or FullyOccluded entry can still be missing here.
            if (!CachedNominalVentOutCorrections.TryGetValue(currentVentVectorRic, out var nominalVentOutCorrection))
            {
                throw new InvalidOperationException($"Could not find a valid nominal vent out entry for current earbud: {currentVentVectorRic}.");
            }

            // Adds a flat 20 dB at each frequency before the sensitivity reaches the model
            // prediction and unreliable-measurement algorithms.
            var deviceSpecificReceiverSensitivityInCompatibleUnits = ConvertReceiverSensitivityToCompatibleUnits(deviceSpecificReceiverSensitivity);

            // The default ModelPredictionAlgorithm requires exactly 1024 impulse-response values,
            // so the measurement given to SetInwardFacingMicMeasurements must deconvolve to that
            // length.
            var unifiedModelPrediction = _modelPredictionAlgorithm.CalculateModelingPrediction(
                InwardFacingMicImpulseResponse.ValuesList,
                deviceSpecificReceiverSensitivityInCompatibleUnits);

            // Wear detection always compares against the Open nominal correction, whichever earbud
            // is fitted; the cache guarantees that this entry exists.
            var wearDetectionResult = _wearDetectionAlgorithm.EvaluateWearDetection(
                unifiedModelPrediction.VentOutCorrection,
                CachedNominalVentOutCorrections[VentVectorRic.Open]);

            // Leak detection compares against the fitted earbud's own nominal correction and is
            // told whether that earbud is the open or the fully occluded extreme.
            var leakDetectionResult = _leakDetectionAlgorithm.EvaluateLeakDetection(
                unifiedModelPrediction.VentOutCorrection,
                nominalVentOutCorrection,
                GetLeakDetectionEarbudCondition(currentVentVectorRic));

            // Unlike the other checks, this one also receives the raw stimulus and measured
            // response, which are null if SetInwardFacingMicMeasurements has not run.
            var unreliableMeasurementResult = _unreliableMeasurementAlgorithm.EvaluateUnreliableMeasurement(
                InwardFacingMicImpulseResponse.ValuesList,
                _talnomexScaledStimulus!,
                _inwardMicMeasuredResponse!,
                deviceSpecificReceiverSensitivityInCompatibleUnits,
                inwardMicAmpGain: amoSubFeature.InwardMicAmpGain,
                inwardMicDecimationFilterGain: amoSubFeature.InwardMicDecimationFilterGain);

            return ProcessResults(
                unifiedModelPrediction,
                wearDetectionResult,
                leakDetectionResult,
                unreliableMeasurementResult);
        }

        /// <summary>
        /// Returns a new spectrum on the same definition with 20 dB added to every value; for
        /// example, 95 dB at one frequency becomes 115 dB.
        /// </summary>
        private static Spectrum ConvertReceiverSensitivityToCompatibleUnits(Spectrum receiverSensitivity)
        {
            const double talnomexConstant = 20d; // Original post-TalnoMex constant [dB] before conversion to SPL

            var spectrumDefinition = receiverSensitivity.Definition;

            var talnomexConstantSpectrum = new Spectrum(frequencyLevels: Enumerable.Repeat(talnomexConstant, spectrumDefinition.Count), spectrumDefinition);

            return receiverSensitivity + talnomexConstantSpectrum;
        }

        /// <summary>
        /// Throws if the earbud adjustment is null or disabled, or if its position has no entry in
        /// the mapping below.
        /// </summary>
        private VentVectorRic GetCurrentVentVectorRic()
        {
            if (_acousticOptionsFeature.Earbud is null || !_acousticOptionsFeature.Earbud.Enabled)
            {
                throw new InvalidOperationException("Earbud adjustment must be non-null and enabled.");
            }

            if (!_ventVectorEarbudMapping.TryGetValue(_acousticOptionsFeature.Earbud.Position, out var volume))
            {
                throw new InvalidOperationException(
                    $"Unsupported earbud position: {_acousticOptionsFeature.Earbud.Position}");
            }

            return volume;
        }

        /// <summary>
        /// Only the two extreme vent vectors get special conditions; Slimline and any other value
        /// fall through to Normal.
        /// </summary>
        private static LeakDetectionEarbudCondition GetLeakDetectionEarbudCondition(VentVectorRic currentEarbud)
        {
            return currentEarbud switch
            {
                VentVectorRic.Open => LeakDetectionEarbudCondition.OpenBudSelected,
                VentVectorRic.FullyOccluded => LeakDetectionEarbudCondition.FullyOccludedBudSelected,
                _ => LeakDetectionEarbudCondition.Normal
            };
        }

        /// <summary>
        /// Only these three earbud positions are supported, and each maps to one vent vector.
        /// </summary>
        private readonly static IReadOnlyDictionary<Earbud, VentVectorRic> _ventVectorEarbudMapping
            = new Dictionary<Earbud, VentVectorRic>()
            {
                { Earbud.ActiveOpen,         VentVectorRic.Open },
                { Earbud.ActiveOccluded,     VentVectorRic.Slimline },
                { Earbud.ActiveOccludedPlus, VentVectorRic.FullyOccluded }
            };
        
        /// <summary>
        /// Loads the vent-out corrections for the hearing aid configuration on first access. The
        /// Open key is checked here because wear detection indexes it directly rather than through
        /// TryGetValue.
        /// </summary>
        private IReadOnlyDictionary<VentVectorRic, Spectrum> CachedNominalVentOutCorrections
            => ThreadSafe.LazyInit(ref _cachedNominalVentOutCorrections, () =>
            {
                var ventOutCorrections = _acousticViewDataProvider.GetVentOutCorrections(_hearingAidConfiguration);

                if (!ventOutCorrections.ContainsKey(VentVectorRic.Open))
                {
                    throw new KeyNotFoundException(
                        $"The nominal vent out correction for the {nameof(VentVectorRic.Open)} earbud is missing, which is required for wear detection.");
                }

                return ventOutCorrections;
            });
    }
}
