/*
 * Predicts a real-ear coupler difference, a vent-in correction and a vent-out correction from a
 * 1024-sample inward-facing mic impulse response and a device-specific receiver sensitivity. The
 * sensitivity is corrected by the coupler transform and the average receiver model, then
 * spline-interpolated onto the 1025 FFT bin frequencies. The impulse response is zero-padded to
 * 2048 samples, transformed, smoothed at 1/12 and then 1/9 octave, and turned into calibrated dB
 * values between 100 and 7500 Hz. That vector is multiplied by three model matrices from the data
 * provider, and the results are linearly interpolated onto the Broadband100 definition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

using MathNet.Filtering.FIR;
using MathNet.Numerics;
using MathNet.Numerics.Data.Text;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation
{
    public class ModelPredictionAlgorithm : IModelPredictionAlgorithm
    {
        /// <summary>
        /// Source of the receiver and coupler spectra, the three model matrices and all calibration
        /// offsets used by the prediction.
        /// </summary>
        private readonly IModelPredictionDataProvider _predictionModelDataProvider;

        /// <summary>
        /// With 2048 points at 20000 Hz, bins are 20000/2048 ≈ 9.77 Hz apart, and bin 1024 lands on
        /// the 10000 Hz Nyquist frequency.
        /// </summary>
        private const int FastFourierTransformWindowSize = 2048;
        private const int MeasurementSamplingRate        = 20000;
        private const int FastFourierFrequencyCount      = 1025; // N/2 + 1, where N is the number of data points (aka the length of the Fourier Transform)

        /// <summary>
        /// Frequency scaling for each of the 1025 data points that come from the FFT.
        /// </summary>
        private static readonly double[] _fastFourierFrequencies =
            Enumerable.Range(0, FastFourierFrequencyCount)
                .Select(x => ((double)x / FastFourierTransformWindowSize) * MeasurementSamplingRate)
                .ToArray();

        /// <summary>
        /// All three returned spectra use this definition; its frequencies are the points at which
        /// the interpolated model outputs are sampled.
        /// </summary>
        private static readonly SpectrumDefinition _predictionSpectrumDefinition = SpectrumDefinition.Broadband100;

        /// <summary>
        /// Constructor
        /// The optional argument is used to override the infrastructure used for loading data.
        /// This is currently necessary because we do not have a way to specify the device for which we want to load data,
        /// though this will change in the future which will allow us to remove this argument.
        /// </summary>
        public ModelPredictionAlgorithm(IModelPredictionDataProvider? predictionAlgorithmDataProviderOverride = null)
        {
            // Without an override, the default data provider is created here.
            _predictionModelDataProvider = predictionAlgorithmDataProviderOverride ?? new ModelPredictionDataProvider();
        }

        /// <inheritdoc />
        public ModelPredictionResult CalculateModelingPrediction(IReadOnlyList<double> inwardMicImpulseResponse, Spectrum deviceSpecificReceiverSensitivity)
        {
            // Exactly half the FFT window is required, because the other 1024 samples are zero
            // padding added below.
            if (inwardMicImpulseResponse.Count != FastFourierTransformWindowSize / 2)
            {
                throw new ArgumentException($"Expected the inward-facing mic impulse response to be {FastFourierTransformWindowSize / 2} values, but was {inwardMicImpulseResponse.Count}.");
            }

            var averageReceiverModel = _predictionModelDataProvider.AverageReceiverModel;
            var couplerTransform     = _predictionModelDataProvider.CouplerTransform2ccTo711;

            // The spectra are combined value by value, so they must share a definition; only the
            // average receiver model's definition is checked here.
            if (deviceSpecificReceiverSensitivity.Definition != averageReceiverModel.Definition)
            {
                throw new ArgumentException(
                    "Frequency definition of receiver sensitivity does not match the expected definition.");
            }

            // Sensitivity plus coupler transform minus average receiver model is resampled with a
            // not-a-knot spline onto the 1025 FFT frequencies, so index i in the loop below lines
            // up with FFT bin i.
            var receiverSensitivityTransform =
                CubicSplineHelper.Interpolate(deviceSpecificReceiverSensitivity + couplerTransform - averageReceiverModel, _fastFourierFrequencies);

            // Discrete Fast Fourier Transform and smoothing.

            var fastFourier = new Complex[FastFourierTransformWindowSize];

            // Samples 0–1023 come from the impulse response, and samples 1024–2047 are zero.
            for (var i = 0; i < FastFourierTransformWindowSize; i++)
            {
                var mic = i < inwardMicImpulseResponse.Count ? inwardMicImpulseResponse[i] : 0;
                fastFourier[i] = mic;
            }
            
            Fourier.Forward(fastFourier, FourierOptions.AsymmetricScaling);

            // Keeps bins 0 to 1024, the non-negative frequencies up to 10000 Hz.
            var fourierTransform = fastFourier.Take(FastFourierFrequencyCount);

            // Smoothing runs in two passes: 1/12 octave on the raw spectrum, then 1/9 octave on
            // that result. The phase of the raw bins carries through both passes.
            var smoothedFft = SmoothResponse(fourierTransform.ToArray(), MeasurementSamplingRate, 12);

            var residualMagnitudeBodeSensitivity = SmoothResponse(smoothedFft, MeasurementSamplingRate, 9);

            // Crossover Network.
            var frequencyResponseBandlimited = new List<double>() { 1 };

            // The list starts with a constant 1, so the first row of each model matrix is added
            // unweighted. Bins 11 (≈107.4 Hz) to 768 (exactly 7500 Hz) pass the filter, giving 1 +
            // 758 = 759 elements, which must equal each model matrix's row count.
            for (var i = 1; i < FastFourierFrequencyCount; i++)
            {
                if(_fastFourierFrequencies[i] < 100 || _fastFourierFrequencies[i] > 7500)
                {
                    continue;
                }

                // The magnitude is converted to dB, shifted by the secondary-path calibration, and
                // reduced by the receiver sensitivity transform at the same bin.
                var larray1 = residualMagnitudeBodeSensitivity[i].Magnitude;
                larray1 = 20 * Math.Log10(larray1);
                larray1 += _predictionModelDataProvider.SecondaryPathCalibrationScaling;
                larray1 -= receiverSensitivityTransform[i];
                
               
                frequencyResponseBandlimited.Add(larray1);
            }

            var frequencyResponseBl = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(frequencyResponseBandlimited.ToArray());

            var recdModel    = _predictionModelDataProvider.GetRecdPredictionData();
            var ventInModel  = _predictionModelDataProvider.GetVentInPredictionData();
            var ventOutModel = _predictionModelDataProvider.GetVentOutPredictionData();

            // A row vector times a matrix gives one value per matrix column in each result.
            var xpredrecdhatlf = frequencyResponseBl * recdModel;
            var xpredventinhatlf = frequencyResponseBl * ventInModel;
            var xpredventouthatlf = frequencyResponseBl * ventOutModel;

            var realEarCouplerDifference = new double[_predictionSpectrumDefinition.Count];
            var ventInCorrection         = new double[_predictionSpectrumDefinition.Count];
            var ventOutCorrection        = new double[_predictionSpectrumDefinition.Count];
            // This selects bins 21 (≈205.1 Hz) to 1024 (10000 Hz), which is 1004 frequencies; each
            // product above must have this many values for the linear interpolations.
            var lowFrequencies           = _fastFourierFrequencies.Where(f => f >= 200 && f <= 10000).ToArray();

            var recdPredictionInterpolation   = Interpolate.Linear(lowFrequencies, xpredrecdhatlf);
            var ventInPredictionInterpolation = Interpolate.Linear(lowFrequencies, xpredventinhatlf);
            var ventOutCorrectionInterpolation = Interpolate.Linear(lowFrequencies, xpredventouthatlf);

            var i2 = 0;

            foreach (var frequency in _predictionSpectrumDefinition.Frequencies)
            {
                // The interpolated RECD plus the calibration scaling, minus the average receiver
                // model less the coupler transform at that frequency; for example, 8 + 2 − (100 −
                // 95) = 5 dB.
                realEarCouplerDifference[i2] = recdPredictionInterpolation.Interpolate(frequency)
                                               + _predictionModelDataProvider.RealEarCouplerDifferenceCalibrationScaling
                                               - (averageReceiverModel[frequency] - couplerTransform[frequency]);

                ventInCorrection[i2]  = ventInPredictionInterpolation.Interpolate(frequency);
                ventOutCorrection[i2] = ventOutCorrectionInterpolation.Interpolate(frequency);
                i2++;
            }

            // Only the RECD gets the extra correction spectrum; the vent corrections are returned
            // as interpolated.
            return new ModelPredictionResult(
                new Spectrum(realEarCouplerDifference, _predictionSpectrumDefinition) + _predictionModelDataProvider.RealEarCouplerDifferenceCorrection,
                new Spectrum(ventInCorrection, _predictionSpectrumDefinition),
                new Spectrum(ventOutCorrection, _predictionSpectrumDefinition));
        }

        /// <summary>
        /// Fractional-octave smoothing, where octave 12 means 1/12 octave. Power is resampled from
        /// a linear to a log-spaced grid, padded, convolved with a normalised Gaussian, resampled
        /// back, and recombined with each input bin's original phase.
        /// </summary>
        private static Complex[] SmoothResponse(Complex[] input, int samplingRate, int octave)
        {
            var fractionalOctave = 1.0 / octave;

            var frequencies = Generate.LinearSpaced(input.Length, 0, samplingRate / 2);

            var psd = new double[input.Length];

            for (var i = 0; i < input.Length; i++)
            {
                psd[i] = input[i].MagnitudeSquared();
            }

            const int lowerFrequncyBounds   = 1;
            // For 1025 input bins, frequencies[1] is 10000/1024, so the ratio is 1024 and
            // upperFrequencyBounds is 1025. Bin i is placed at x = i + 1, which keeps DC off zero
            // for the log grid.
            var       upperFrequencyBounds  = Convert.ToInt32(frequencies[frequencies.Length - 1] / frequencies[1], CultureInfo.InvariantCulture) + 1;
            // For 1025 bins this is 1024^(1/1025) ≈ 1.00679, close to the step between
            // neighbouring log-grid points, so ln 2 / ln(factor) approximates points per octave.
            // The width is rounded to an even count: octave 12 gives 8.54 / 2 ≈ 4.27, which
            // becomes 8, and octave 9 gives 11.39 / 2 ≈ 5.69, which becomes 12.
            var       smoothingFactor       = Math.Pow(10, Math.Log10(upperFrequencyBounds - lowerFrequncyBounds) / upperFrequencyBounds);
            var       smoothingWidth        = Convert.ToInt32(Math.Round(fractionalOctave * Math.Log(2d) / Math.Log(smoothingFactor) / 2d) * 2);
            // Produces 1025 points from 1 to 1025, equally spaced in log.
            var       logarithmicFrequency  = Generate.LogSpaced(upperFrequencyBounds, Math.Log10(lowerFrequncyBounds), Math.Log10(upperFrequencyBounds));

            var interpolatedPsd = CubicSplineHelper.Interpolate(Enumerable.Range(1, upperFrequencyBounds).Select(x => Convert.ToDouble(x, CultureInfo.InvariantCulture)).ToArray(), psd, logarithmicFrequency);
            var window          = Window.Gauss(smoothingWidth * 2, 0.4);

            // The falling half of the Gaussian weights the first width samples to get the left pad
            // value, and the rising half weights the last width samples for the right pad, so the
            // edge padding follows the local level instead of zero.
            var lowFrequencySmoothingWindow = window.Skip(smoothingWidth).Take(smoothingWidth).ToArray();
            var firstValue                  = interpolatedPsd.Take(smoothingWidth).Select((x, i) => x * lowFrequencySmoothingWindow[i]).Sum() / lowFrequencySmoothingWindow.Sum();

            var highFrequencySmoothingWindow = window.Take(smoothingWidth).ToArray();
            var lastValue                    = interpolatedPsd.Skip(interpolatedPsd.Length - smoothingWidth).Take(smoothingWidth).Select((x, i) => x * highFrequencySmoothingWindow[i]).Sum() / highFrequencySmoothingWindow.Sum();

            var paddedSpectrum = Enumerable.Repeat(firstValue,  smoothingWidth)
                                           .Concat(interpolatedPsd)
                                           .Concat(Enumerable.Repeat(lastValue, smoothingWidth)).ToArray();

            var smoothed      = new double[paddedSpectrum.Length];
            var convolvedData = new OnlineFirFilter(window).ProcessSamples(paddedSpectrum);
            var sum           = window.Sum();
            
            // Dividing by the window sum gives unit gain, so a flat spectrum passes through
            // unchanged.
            for (var i = 0; i < convolvedData.Length; i++)
            {
                smoothed[i] = convolvedData[i] / sum;
            }

            // The padded array has 1025 + 2·width samples, and skipping window.Length (2·width)
            // leaves exactly the 1025 log-grid points; for example, 1041 − 16 = 1025 for width 8.
            var logDataSmooth         = smoothed.Skip(window.Length).Take(logarithmicFrequency.Length).ToArray();
            var forInterpolationData  = Enumerable.Range(1, upperFrequencyBounds).Select(x => Convert.ToDouble(x, CultureInfo.InvariantCulture)).ToArray();

            // First take the logarithmic scaled data, smooth it out, then interpolate it back to the original frequency values with a cubic spline
            var smoothedInterpolation = CubicSplineHelper.Interpolate(logarithmicFrequency, logDataSmooth, forInterpolationData);

            // The square root turns smoothed power back into magnitude, and the phase is taken
            // from the matching input bin. The output length equals upperFrequencyBounds, which is
            // 1025 for a 1025-bin input.
            var smoothedFft = new Complex[smoothedInterpolation.Length];

            for (var i = 0; i < smoothedInterpolation.Length; i++)
            {
                smoothedFft[i] = Complex.Sqrt(smoothedInterpolation[i]) * Complex.Exp(Complex.ImaginaryOne * input[i].Phase);
            }

            return smoothedFft;
        }
    }
}
