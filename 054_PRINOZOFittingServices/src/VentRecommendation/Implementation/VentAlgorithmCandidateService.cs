using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using Complex = System.Numerics.Complex;
using System.Threading.Tasks;

namespace PRINOZO.Fitting.Services.VentRecommendation.Implementation
{
    /// <summary>
    /// Warning!!! Do not break cleancode; The datasets asserated were obtained through tuning. 
    /// - Alert team when changing formatting/code in this class.
    /// </summary>
    public class VentAlgorithmCandidateService : IVentAlgorithmCandidateService
    {
        private readonly IVentRecommendationDataProvider _ventRecommendationDataProvider;
        private readonly IVentRecommendationMachineLearningDataProvider _ventRecommendationMachineLearningDataProvider;
        private const int WindowLength = 512;
        private const int FourierTransformLength = 2048;

        /// <summary>
        /// Positions into the spectra after they are resampled to the WOLA channel centers with
        /// endpoints; only these 21 channels, 5 through 25, feed the prediction model, so its
        /// weight matrix needs one row per entry here.
        /// </summary>
        private static readonly int[] _msgFrequencyIndices = {5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25};
        private static int[] _magnitudeSquaredCoherenceFrequencies;

        /// <summary>
        /// Constructor
        /// </summary>
        public VentAlgorithmCandidateService(
            IVentRecommendationDataProvider ventRecommendationDataProvider,
            IVentRecommendationMachineLearningDataProvider ventRecommendationMachineLearningDataProvider)

        {
            _ventRecommendationDataProvider = ventRecommendationDataProvider.ThrowIfNull(nameof(ventRecommendationDataProvider));
            _ventRecommendationMachineLearningDataProvider = ventRecommendationMachineLearningDataProvider.ThrowIfNull(nameof(ventRecommendationMachineLearningDataProvider));
        }

        /// <summary>
        /// Runs the hardcoded coin run algorithm to recommend the ideal vent sizes using measured data as input.
        /// </summary>
        /// <returns>A list of valid vent candidate gains for the given style</returns>
        public async Task<IReadOnlyList<double>> GetVentAlgorithmCandidateAsync(CoherenceCalculationFunction performCoherenceCalculation = null)
        {
            return await RunRecommendationAlgorithmAsync(
                _ventRecommendationDataProvider,
                _ventRecommendationMachineLearningDataProvider,
                performCoherenceCalculation).ConfigureAwait(false);
        }

        /// <summary>
        /// Run Recommendation Algorithm.
        /// </summary>
        /// <param name="ventRecommendationDataProvider"></param>
        /// <param name="ventRecommendationMachineLearningDataProvider"></param>
        /// <param name="coherenceCalculationFunction">Optional, uses a default calculation if not provided. Used in unit testing.</param>
        /// <returns></returns>
        private async Task<IReadOnlyList<double>> RunRecommendationAlgorithmAsync(
            IVentRecommendationDataProvider ventRecommendationDataProvider,
            IVentRecommendationMachineLearningDataProvider ventRecommendationMachineLearningDataProvider,
            CoherenceCalculationFunction coherenceCalculationFunction)
        {
            // Uses native MKL when it is available; otherwise MathNet keeps its managed provider,
            // and the results follow the same math.
            Control.TryUseNativeMKL();
            var ventOutPredictionModel = Matrix<double>.Build.DenseOfRows(ventRecommendationMachineLearningDataProvider.PredictionModelValues);

            var ventOutPredictionModelBias = Vector<double>.Build.DenseOfEnumerable(ventRecommendationMachineLearningDataProvider.PredictionModelBiasValues);
            var measuredMicrophoneResponse = await ventRecommendationDataProvider.GetMicrophoneResponseToFeedbackCancellerStimulusAsync().ConfigureAwait(false);
            var measuredStimulus = await ventRecommendationDataProvider.GetFeedbackCancellerStimulusAsync().ConfigureAwait(false);

            // measured data is collected by using an white noise stimulus that is used in the measurement.
            if (coherenceCalculationFunction == null)
            {
                // Tests can inject a coherence function; null falls back to the built-in
                // calculation.
                coherenceCalculationFunction = CoherenceCalculation;
            }

            // The coherence result must hold one value per entry of
            // MagnitudeSquaredCoherenceFrequencies, that is 2048, for the spectrum definition to
            // line up.
            var coherenceValues = new Spectrum(coherenceCalculationFunction(measuredStimulus, measuredMicrophoneResponse), new SpectrumDefinition(MagnitudeSquaredCoherenceFrequencies))
                .AdaptWithInterpolation(SpectrumDefinition.WolaChannelCentersWithEndpoints, InterpolationAlgorithm.PiecewiseCubicHermiteInterpolation, ExtrapolationMethod.HorizontalExtension);

            var feedbackSimulationSpectrum = ventRecommendationDataProvider.GetMaxStableGain()
                .AdaptWithInterpolation(SpectrumDefinition.WolaChannelCentersWithEndpoints, InterpolationAlgorithm.PiecewiseCubicHermiteInterpolation, ExtrapolationMethod.HorizontalExtension);

            var measuredWeights = coherenceValues.ValuesList;
            var measuredMaxStableGain = feedbackSimulationSpectrum.ValuesList;

            // Both arrays follow _msgFrequencyIndices in order, so entry i of the weights and of
            // the gains refer to the same channel.
            var messWeights = new double[_msgFrequencyIndices.Length];
            var messMaxStableGains = new double[_msgFrequencyIndices.Length];

            for (var i = 0; i < _msgFrequencyIndices.Length; i++)
            {
                var messFrequencyIndex = _msgFrequencyIndices[i];
                messWeights[i] = measuredWeights[messFrequencyIndex];
                messMaxStableGains[i] = measuredMaxStableGain[messFrequencyIndex];
            }

            var weights = Vector<double>.Build.DenseOfArray(messWeights);
            var maxStableGains = Vector<double>.Build.DenseOfArray(messMaxStableGains);
            // The returned list holds one predicted vent effect per column of the prediction
            // model, one for each candidate vent size.
            var ventGain = PredictVentEffect(maxStableGains, ventOutPredictionModel, ventOutPredictionModelBias, weights);
            return ventGain.ToList();
        }

        /// <summary>
        /// Frequencies of computed magnitude squared coherence calculations.
        /// </summary>
        private static int[] MagnitudeSquaredCoherenceFrequencies
        {
            get
            {
                // Built lazily once and shared across calls; two threads racing here each build an
                // identical array, so the last write wins with the same contents.
                if (_magnitudeSquaredCoherenceFrequencies == null)
                {
                    _magnitudeSquaredCoherenceFrequencies = new int[FourierTransformLength];
                    for (var indx = 0; indx < _magnitudeSquaredCoherenceFrequencies.Length; indx++)
                    {
                        // Maps FFT bin index to an integer frequency over a 20000 Hz span,
                        // truncated toward zero; with 2048 bins each step is about 9.77 Hz, so bin
                        // 1 gives 9 and bin 2047 gives 19990.
                        _magnitudeSquaredCoherenceFrequencies[indx] = (int)((double)indx / FourierTransformLength * 20000d);
                    }
                }
                return _magnitudeSquaredCoherenceFrequencies;
            }
        }

        /// <summary>
        /// This function computes the magnitude squared coherence between 2 signals.
        /// We use this function in the virtual fitting vent recommendation algorithm to determine
        /// if a speaker connected to the omni-microphone can even drive the virtual hearing aid to oscillation.
        /// from https://www.dsprelated.com/showarticle/1110.php
        /// Spectrum Estimation
        /// Smoothed cross-periodogram:
        /// S_xy(k) = W_Havg * X*_ravg(k)*Y_ravg(k)  (/) (/) are convolution operators
        /// S_xx(k) = W_Havg * |X*_ravg(k)|^2
        /// W_Havg is the averaging window (Hann window)
        /// Magnitude-squared Coherence
        ///  Cohxy(k) = |S_xy(k)|^2 / (S_xx(k) * S_yy(k))
        /// Optimum Filter (Minimum Variance Distortionless Response)
        /// Psi(k) = (S_xx ^ -1)e / (S_ee* ((S_xx ^ -1)e))
        /// e is the vector to form a linear combination
        /// Where e is defined as:
        /// e = [ 1 , 0 , ....0] ^T
        /// J_w, also known as the Max Signal - To - Noise Ratio Filter
        /// J_w(k) = S_xx^-1 V1
        /// V1 is the principle eigenvalue of the spectral density matrix of input M
        /// M=[[S_xx S_yx],[S_xy S_yy]]
        /// Wherever .* is element wise multiplication
        /// psi .* J_w.H
        /// The matrix becomes a diagonal matrix multiply.
        /// So take only the diagonal of the matrix.
        /// _h denominotes the hermtiian of a matrix.
        /// Usefull identities.
        /// S_xy = S_yx^H
        /// psi = r1/((r1^H)(../../) S_xx^-1r1)
        /// r1 = [1 0 .....0]^T
        /// where ../../ is convolution with circular adds
        /// </summary>
        /// <param name="playbackStimulus">The playback stimulus. </param>
        /// <param name="microphoneResponse">The microphone response.</param>
        /// <returns></returns>
        public static IReadOnlyList<double> CoherenceCalculation(IReadOnlyList<double> playbackStimulus, IEnumerable<double> microphoneResponse)
        {
            // Create W
            var W = Matrix<Complex>.Build.Dense(WindowLength, FourierTransformLength);
            var z = new List<Complex>();
            for (var windowIndex = 0; windowIndex < WindowLength; windowIndex++) // Column
            {
                // z holds the 512 roots exp(2πi·k/2048), so W[k, n] = z_k^n / sqrt(512) forms a
                // 512 by 2048 DFT-style basis.
                z.Add(Complex.Exp((2 * Math.PI * windowIndex)*new Complex(0,1)/FourierTransformLength));
            }
            for (var windowIndex = 0; windowIndex < WindowLength; windowIndex++) // Row
            {
                for (var fftIndex = 0; fftIndex < FourierTransformLength; fftIndex++) // Column
                {
                    W[windowIndex, fftIndex] = Complex.Pow(z[windowIndex], fftIndex)/Math.Sqrt(WindowLength);
                }
            }

            // Compute the cross periodogram.
            var r1 = Vector<double>.Build.Dense(WindowLength);
            var r1Arr = new double[WindowLength]; // WindowLength
            var r2 = Vector<double>.Build.Dense(WindowLength);
            var r2Arr = new double[WindowLength];
            var rxx = Vector<double>.Build.Dense(WindowLength);
            var ryy = Vector<double>.Build.Dense(WindowLength);
            var rxy = Vector<double>.Build.Dense(WindowLength);
            var ryx = Vector<double>.Build.Dense(WindowLength);

            var NSignal = playbackStimulus.Count;
            // Each pass takes the first index+1 samples in reverse order and pads them with zeros
            // to WindowLength; a signal longer than WindowLength makes the pad length negative, so
            // both signals must hold at most 512 samples.
            for (var index = 0; index < NSignal; index++)
            {
                r1Arr = playbackStimulus
                    .Take(index + 1)
                    .Reverse()
                    .ToArray()
                    .Concat(new double[WindowLength - index - 1])
                    .ToArray();
                r1.SetValues(r1Arr);
                // The microphone response must hold at least as many samples as the stimulus, or
                // r2Arr comes out shorter than the window.
                r2Arr = microphoneResponse
                    .Take(index + 1)
                    .Reverse()
                    .ToArray()
                    .Concat(new double[WindowLength - index - 1])
                    .ToArray();
                r2.SetValues(r2Arr);

                // Only element 0 of each conjugated vector is used, so every pass adds the current
                // sample times the lagged samples; after dividing by NSignal this gives the lag 0
                // to 511 correlation estimates.
                rxx += r1 * r1.Conjugate()[0];
                ryy += r2 * r2.Conjugate()[0];
                rxy += r1 * r2.Conjugate()[0];
                ryx += r2 * r1.Conjugate()[0];
            }

            // Average with window
            rxx /= NSignal;
            ryy /= NSignal;
            rxy /= NSignal;
            ryx /= NSignal;

            // Create Vectors Doesn't appear to require toeplitz matrix.
            var Sxx = CreateToeplitzMatrix(rxx);
            var Syy = CreateToeplitzMatrix(ryy);
            var Sxy = CreateNonsymetricToeplitzMatrix(rxy, ryx.Conjugate());
            // Diagonal loading at 0.0001 times the zero-lag power keeps the Toeplitz matrices
            // invertible and positive definite before inversion and Cholesky; removing it can make
            // either step fail on flat or short signals.
            var I = Matrix<double>.Build.Diagonal(WindowLength, WindowLength, 0.0001 * rxx[0]);
            var Iyy = Matrix<double>.Build.Diagonal(WindowLength, WindowLength, 0.0001 * ryy[0]);

            var invSxx = (Sxx + I).Inverse();
            var invSyy = (Syy + Iyy).Inverse();
            // Cholesky decomposition returns a lower triaginal matrix.
            var cholInvSxx = invSxx.Cholesky().Factor.Transpose();
            var cholInvSyy = invSyy.Cholesky().Factor.Transpose();
                     
            // Whitened cross-spectral matrix, lifted to complex so it can be projected onto the
            // DFT basis W.
            var Snum = (cholInvSxx * Sxy * cholInvSyy).Map<Matrix<double>, Matrix<Complex>>(x => x.ToComplex());
            var WH = W.ConjugateTranspose();
            W.ConjugateTranspose(WH);
            var psiNum = WH * Snum;
            var psiVector = DiagonalElementMatrixProduct.Common.MultiplyDiagonal(psiNum, W).Diagonal();
            var psiVectorConj = psiVector.Conjugate();

            var coherence_value = new List<double>();
            for (var fftIndex = 0; fftIndex < FourierTransformLength; fftIndex++) // Column
            {
                // The product of psi with its conjugate is |psi|², so only the real part carries
                // the value, giving one coherence value per FFT bin.
                coherence_value.Add((psiVector[fftIndex] * psiVectorConj[fftIndex]).Real);
            }
           
            return coherence_value;
        }

        /// <summary>
        /// Create Autocorrelation like Toeplitz matrix given feedbackCanceller Stimulus Column Vector
        /// </summary>
        /// <param name="sourceVector">input signal column vector. </param>
        /// <returns>Toeplitz Matrix</returns>
        private static Matrix<double> CreateToeplitzMatrix(Vector<double> sourceVector)
        {
            // Create toeplitz matrix similar to toeplitz function in matlab
            var N = sourceVector.Count;

            var matrix = Matrix<double>.Build.Dense(N, N);
            for (var row = 0; row<N; row++)
            {
                for (var col = 0; col < N; col++)
                {
                    // Symmetric Toeplitz: entry (r, c) is the value at lag |c - r|, so the vector
                    // length sets the matrix size.
                    matrix[row,col] = sourceVector[(Math.Abs(col - row))];
                }
            }
            return matrix;
        }

        /// <summary>
        /// Create Crosscorrelation like Toeplitz matrix given feedbackCanceller Stimulus Column Vector
        /// </summary>
        /// <param name="columnVector">first column of the matrix. </param>
        /// <param name="rowVector">first row of the matrix. </param>
        /// <returns>Toeplitz Matrix</returns>
        private static Matrix<double> CreateNonsymetricToeplitzMatrix(Vector<double> columnVector, Vector<double> rowVector)
        {
            // Create toeplitz matrix similar to toeplitz function in matlab
            var columnLength = columnVector.Count;
            var rowLength = rowVector.Count;

            var matrix = Matrix<double>.Build.Dense(rowLength, columnLength);
            for (var row = 0; row < rowLength; row++)
            {
                for (var col = 0; col < columnLength; col++)
                {
                    // On and below the diagonal the entries come from columnVector by lag; above
                    // it they come from rowVector, so both vectors should share element 0.
                    if (row-col >= 0)
                    {
                        matrix[row, col] = columnVector[(row - col)];
                    }
                    else
                    {
                        matrix[row, col] = rowVector[(col - row)];
                    }
                }
            }
            return matrix;
        }

        /// <summary>
        /// Function for the lines of code for the prediction model and the element-wise product.
        /// </summary>
        /// <param name="maxStableGain">Vector of the steps 1 through 3.</param>
        /// <param name="predictionWeights">matrix of prediction weights from steps 4 through 7.</param>
        /// <param name="predictionWeightBias">vector of prediction weight bias from step 5 and 7. </param>
        /// <param name="weights">weights are the frequency weights from steps 8 through 10.</param>
        /// <returns>vector of predicted vent effect of the given vent sizes for increasing gain (+dB).</returns>
        private static Vector<double> PredictVentEffect(Vector<double> maxStableGain, Matrix<double> predictionWeights, Vector<double> predictionWeightBias, Vector<double> weights)
        {
            // Note: matlab and MathNet.Numerics transpose operators are different.
            for (var i = 0; i < maxStableGain.Count; i++)
            {
                // Scales each channel gain by the square root of its coherence weight; a negative
                // weight gives NaN, and a weight of zero removes that channel's input.
                maxStableGain[i] = maxStableGain[i] * Math.Sqrt(weights[i]);
            }
                
            // Here a row vector times a matrix: maxStableGain must match the row count of
            // predictionWeights, and the result has its column count.
            var ventOut = maxStableGain * predictionWeights; // 2 element-wise multiply (6)
            var predictedVentGain = predictionWeightBias + ventOut; // 7 Prediction

            return predictedVentGain;
        }
    }
}
