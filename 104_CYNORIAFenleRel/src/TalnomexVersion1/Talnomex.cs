/*
 * Estimates acoustic feedback paths from a played stimulus and the recorded microphone signals,
 * derives subband canceller coefficients from them, and predicts maximum stable gain (MSG) with
 * the canceller off and on. Impulse responses come from deconvolution, are checked by refiltering
 * the stimulus, and yield a bulk delay. The delay and the responses feed
 * CalculateSubbandCoefficients, whose nTaps-by-17 matrices have the shape the MSG methods take as
 * filter coefficients. The MSG methods share one pattern: 256-point spectra of the paths and of
 * the window pair, a signed sum over subbands, a conversion to dB, and a reduction of 129 bins to
 * 17- and 80-bucket curves. The class holds no mutable state, and each call that needs the windows
 * or the inverse matrix reloads them from embedded resources.
 */
using System;
using System.Linq;
using System.Numerics;

using CYNORIA.FenleRel.IO;

using static System.Math;

namespace CYNORIA.FenleRel.TalnomexVersion1
{
    /// <summary>
    ///     <para>Talnomex provides methods allocated in Talnomex (feedback canceling) algorithm</para>
    /// </summary>
    public static class Talnomex
    {
        #region Fields

        /// <summary>
        ///     <para>Calculate Nyquist Band or not</para>
        /// </summary>
        public const bool NyQuistBandEnabled = false;

        #endregion

        #region Methods

        #region Trainning Phase

        /// <summary>
        ///     <para>Calculate Impulse response for omni microphones</para>
        /// </summary>
        /// <param name="stimulus">Stimulus for front omni and rear mic</param>
        /// <param name="frontOmniResponse">Front omni response</param>
        /// <param name="rearOmniResponse">Rear omni response</param>
        /// <param name="frontOmniImpulseResponse">Front Omni impulse response output</param>
        /// <param name="rearOmniImpulseResponse">Rear Omni impulse response output</param>
        public static void GetImpulseResponse(
                                                DoubleVector stimulus,              // 更新后的刺激信号（直接是outputVoltage）
                                                DoubleVector frontOmniResponse,     // 更新后的用于校准的录音信号（直接是recordVoltage）
                                                DoubleVector rearOmniResponse,
                                                out DoubleVector frontOmniImpulseResponse,
                                                out DoubleVector rearOmniImpulseResponse)
        {
            frontOmniImpulseResponse = Convolution.Deconvolve(stimulus, frontOmniResponse, false);              // 直接卷刺激和录音信号进行校准
            rearOmniImpulseResponse = Convolution.Deconvolve(stimulus, rearOmniResponse, false);
        }

        /// <summary>
        ///     <para>Calculate Impulse response for omni microphone</para>
        /// </summary>
        /// <param name="stimulus">Stimulus to be played</param>
        /// <param name="frontOmniResponse">Front omni response</param>
        /// <param name="frontOmniImpulseResponse">Front Omni impulse response output</param>
        public static void GetImpulseResponse(
                                                DoubleVector stimulus,
                                                DoubleVector frontOmniResponse,
                                                out DoubleVector frontOmniImpulseResponse)
        {
            // Single-microphone form of the two-response overload; it passes the same false flag
            // to Convolution.Deconvolve.
            frontOmniImpulseResponse = Convolution.Deconvolve(stimulus, frontOmniResponse, false);
        }

        /// <summary>
        ///     <para>Evaluate impulse response</para>
        /// </summary>
        /// <param name="stimulus">Output stimulus</param>
        /// <param name="response">Version1.5:Rear recorded signal; Version2.3:Weighted beamformer</param>
        /// <param name="impulseResponse">Rear responsive impulse response; Version2.3:Weighed beamformer impulse response</param>
        /// <param name="erledB">Output ERLE estimate, in log</param>
        /// <param name="validh">Output validity of impulse response</param>
        public static void EvaluateImpulseResponse(
                                                    DoubleVector stimulus,
                                                    DoubleVector response,
                                                    DoubleVector impulseResponse,
                                                    out double erledB,
                                                    out double validh)
        {
            // Predicts the recording by passing the estimated impulse response and the stimulus to
            // Filter.Run, with 1 as the middle argument; diff is the part of the recording that
            // this prediction misses.
            DoubleVector filteredResponse = Filter.Run(impulseResponse, 1, stimulus);
            DoubleVector diff = response - filteredResponse;

            double responsepower = 0;
            double diffpower = 0;

            // Only the second half of the stimulus span is measured, for example samples 500 to
            // 999 of a 1000-sample stimulus, which leaves out the opening samples where the
            // filtered output is still building up; response and diff must hold at least
            // stimulus.Length samples.
            for (int i = stimulus.Length / 2; i < stimulus.Length; i++)
            {
                responsepower += response[i] * response[i];
                diffpower += diff[i] * diff[i];
            }

            // The power ratio of the recording to the residual; the 1e-12 keeps a perfect
            // prediction (zero diff power) from dividing by zero. For example, response power 100
            // and diff power 1 give a ratio of about 100.
            erledB = responsepower / (diffpower + 1e-12);

            // Ratios below 1e-12 leave erledB at 1e-12 with no dB conversion, and larger ratios go
            // through 10*log10, so a ratio of 100 becomes 20 dB.
            if (erledB < 1e-12)
            {
                erledB = 1e-12;
            }
            else
            {
                erledB = 10 * Log10(erledB);
            }

            // validh is 1 when the estimate is above 5 dB, that is a ratio above about 3.16, where
            // the prediction removes more than about two thirds of the response power; 20 dB gives
            // 1 and 3 dB gives 0. Ratios under 1e-12 also set it to 1.
            validh = 0;
            if (responsepower / (diffpower + 1e-12) < 1e-12 || erledB > 5)
            {
                validh = 1;
            }
        }

        /// <summary>
        ///     <para>Calculate bulk delay for impulse Reponse using both centroid and max methods</para>
        /// </summary>
        /// <param name="impulseResponse">One set of impulse response input</param>
        /// <returns>Bulkdelay calculation result</returns>
        public static uint EstimateBulkDelayCentroid(DoubleVector impulseResponse)
        {
            // Maf is the moving-average length in samples, and Spe is a fixed margin subtracted at
            // the end together with a further 4, so the returned delay lands before the detected
            // energy peak.
            const int Maf = 20;
            const double Spe = 8;

            int nResp = impulseResponse.Length;
            // Holds the mean absolute value of the 20-sample window starting at each index i. The
            // impulse response needs more than 20 samples, or this vector has no entries and Max
            // below has nothing to work on.
            DoubleVector avgImpulseRespMat = new DoubleVector(nResp - Maf);

            for (int i = 0; i < nResp - Maf; i++)
            {
                double sum = 0;
                for (int m = i; m < i + Maf; m++)
                {
                    sum += Abs(impulseResponse[m]);
                }

                avgImpulseRespMat[i] = sum / Maf;
            }

            double maxAvgImpulseResp = avgImpulseRespMat.Max();
            // Array.IndexOf returns the first index that holds the maximum, so on a tie the
            // earliest window wins. Windows that start at idxMax reach at most index nResp - 2, so
            // the centroid loop stays in range.
            int idxMax = Array.IndexOf((double[])avgImpulseRespMat, maxAvgImpulseResp);

            double sumImportanceSequence = 0;
            double sumImpulseResp = 0;
            // This is the centroid of |h| inside the peak window, weighted 1..Maf. For example, if
            // all the energy sits on the third sample of the window, the result is 3. An all-zero
            // window makes sumImpulseResp zero, and the centroid is then taken as 0.
            for (int m = 0; m < Maf; m++)
            {
                double absImpulseResp = Abs(impulseResponse[m + idxMax]);
                sumImportanceSequence += absImpulseResp * (m + 1);
                sumImpulseResp += absImpulseResp;
            }

            double centroidBulkDelay = sumImpulseResp > 0 ? Floor(sumImportanceSequence / sumImpulseResp) : 0;
            // The delay is the window start plus the centroid minus 4 minus Spe, floored at 0. For
            // example, idxMax 30 and centroid 5 give 30 + 5 - 12 = 23, while idxMax 3 and centroid
            // 2 give a negative value and return 0; the centroid is already whole, so the
            // conversion is exact.
            return Convert.ToUInt32(Max((idxMax + centroidBulkDelay) - 4 - Spe, 0));
        }

        /// <summary>
        ///     <para>Calculate Max Stbale Gain for omni mic</para>
        /// </summary>
        /// <param name="impulseResponse">Impulse Response with offsets</param>
        /// <param name="bulkDelay">Bulk delay value</param>
        /// <param name="fdafOmni">WOLA domain filter coefficients for omni mic</param>
        /// <param name="msgOmniFbcoffSmoothed80">Max stable gain with fbc off, smoothed to 80 buckets</param>
        /// <param name="msgOmniFbconSmoothed80">Max stable gain with fbc on, smoothed to 80 buckets</param>
        /// <param name="msgOmniFbcoffSmoothed17">Max stable gain with fbc off, smoothed to 17 buckets</param>
        /// <param name="msgOmniFbconSmoothed17">Max stable gain with fbc on, smoothed to 17 buckets</param>
        /// <param name="wolaScaleDb">Scale for WOLA output</param>
        /// <param name="nTaps">taps</param>
        public static void CalculateMaxStableGainOmni(
                                                        DoubleVector impulseResponse,
                                                        uint bulkDelay,
                                                        ComplexMatrix fdafOmni,
                                                        out DoubleVector msgOmniFbcoffSmoothed80,
                                                        out DoubleVector msgOmniFbconSmoothed80,
                                                        out DoubleVector msgOmniFbcoffSmoothed17,
                                                        out DoubleVector msgOmniFbconSmoothed17,
                                                        double wolaScaleDb,
                                                        int nTaps)
        {
            // The columns hold the non-negative half of each subband spectrum, so 17 columns mean
            // fftSize 32 subbands. stepComp below is then 256 / 32 = 8 bins per subband, computed
            // by integer division, so fftSize should divide 256.
            int fftSize = (fdafOmni.ColumnCount - 1) * 2;

            FourierTransform fastFourierTransform = new FourierTransform();
            // One 256-point transform serves every spectrum in this method, so the impulse
            // response and both windows are cast to ComplexVector and resized to 256 before Run.
            fastFourierTransform.Initialize(256);

            // The analysis and synthesis windows are read from embedded resources on every call,
            // and the product of their spectra gives the combined window response of one subband.
            DoubleVector tmpAnalysis = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion1.Data.AnalysisWindow.txt");
            DoubleVector tmpSynthesis = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion1.Data.SynthesisWindow.txt");
            ComplexVector fftImpulseResponse = (ComplexVector)impulseResponse;
            fftImpulseResponse.Resize(256);
            fastFourierTransform.Run(fftImpulseResponse, false);

            ComplexVector analysisWindow = (ComplexVector)tmpAnalysis;
            analysisWindow.Resize(256);
            fastFourierTransform.Run(analysisWindow, false);
            ComplexVector synthesisWindow = (ComplexVector)tmpSynthesis;
            synthesisWindow.Resize(256);
            fastFourierTransform.Run(synthesisWindow, false);

            int stepComp = 256 / fftSize;

            ComplexVector sumFdafOmniNoCancelFeedbackComb = new ComplexVector(256);
            ComplexVector sumFdafOmniWithCancelFeedbackComb = new ComplexVector(256);

            // Rebuilds each tap's full-length coefficient row from the stored half spectrum.
            // Columns 0 to fftSize/2 are copied and the rest are mirrored as conjugates, so with
            // fftSize 32 column 31 is the conjugate of column 1 and column 17 is the conjugate of
            // column 15; fdafOmni needs at least nTaps rows.
            ComplexMatrix filterCoef = new ComplexMatrix(nTaps, fftSize);

            for (int row = 0; row < nTaps; row++)
            {
                for (int col = 0; col < fftSize / 2 + 1; col++)
                {
                    filterCoef[row, col] = fdafOmni[row, col];
                }

                for (int col = 1; col < fftSize / 2; col++)
                {
                    filterCoef[row, fftSize - col] = Complex.Conjugate(fdafOmni[row, col]);
                }
            }

            // Starts as the window product for subband 0 and is rotated by stepComp after each
            // subband, so on pass sub it sits sub*stepComp bins up the 256-point spectrum.
            ComplexVector synthesisWindowWithoutShift = analysisWindow * synthesisWindow;
            for (int sub = 0; sub < (fftSize / 2); sub++)
            {
                // Subbands alternate in sign. The no-cancel sum collects only the shifted window
                // responses, and the feedback path spectrum multiplies it once after both loops.
                sumFdafOmniNoCancelFeedbackComb += Pow(-1, sub) * synthesisWindowWithoutShift;

                ComplexVector tmp = new ComplexVector(256);
                for (int k = 0; k < nTaps; k++)
                {
                    // Taps are placed every 8 samples of a 256-sample buffer, so nTaps can be at
                    // most 32. Transforming and then shifting by sub*stepComp moves the subband
                    // filter's response to that subband's position in the spectrum.
                    tmp[k * 8] = filterCoef[k, sub];
                }

                fastFourierTransform.Run(tmp, false);
                tmp.CircularShift(sub * stepComp);

                // The canceller sum weights the window response by the shifted subband filter
                // response, so it depends on the taps while the no-cancel sum does not.
                sumFdafOmniWithCancelFeedbackComb += Pow(-1, sub) * synthesisWindowWithoutShift * tmp;
                synthesisWindowWithoutShift.CircularShift(stepComp);
            }

            // The extra rotation passes over subband fftSize/2, the Nyquist subband, so neither
            // sum includes it and the second loop resumes one subband higher.
            synthesisWindowWithoutShift.CircularShift(stepComp); // Nyquist
            for (int sub = (fftSize / 2) + 1; sub < fftSize; sub++)
            {
                sumFdafOmniNoCancelFeedbackComb += Pow(-1, sub) * synthesisWindowWithoutShift;

                ComplexVector tmp = new ComplexVector(256);
                for (int k = 0; k < nTaps; k++)
                {
                    tmp[k * 8] = filterCoef[k, sub];
                }

                fastFourierTransform.Run(tmp, false);
                tmp.CircularShift(sub * stepComp);

                sumFdafOmniWithCancelFeedbackComb += Pow(-1, sub) * synthesisWindowWithoutShift * tmp;
                synthesisWindowWithoutShift.CircularShift(stepComp);
            }

            // Loop response without cancellation: the window sum times the feedback path spectrum,
            // divided by 8 and then by 32, which is 256 in all.
            sumFdafOmniNoCancelFeedbackComb = (sumFdafOmniNoCancelFeedbackComb * fftImpulseResponse) / 8 / 32;

            ComplexVector msgOmniFbcoff = new ComplexVector(sumFdafOmniNoCancelFeedbackComb.Length);

            for (int freq = 0; freq < sumFdafOmniNoCancelFeedbackComb.Length; freq++)
            {
                // MSG per bin is the inverse loop magnitude in dB. A loop magnitude of 0.1 gives
                // 20 dB, and a magnitude of 1 gives 0 dB.
                msgOmniFbcoff[freq] = -20 * Complex.Log10(Complex.Abs(sumFdafOmniNoCancelFeedbackComb[freq]));
            }

            ComplexVector cancelOrig = new ComplexVector(256);
            // A unit impulse at bulkDelay, whose spectrum is the pure delay applied to the
            // canceller path; bulkDelay must be below 256 to index the buffer.
            cancelOrig[(int)bulkDelay] = new Complex(1, 0);

            fastFourierTransform.Run(cancelOrig, false);

            sumFdafOmniWithCancelFeedbackComb = (sumFdafOmniWithCancelFeedbackComb * cancelOrig) / 8 / 32;

            // The loop that remains once the canceller's estimate is subtracted; the smaller this
            // residual, the larger the MSG with cancellation.
            ComplexVector sumFeedbackCombWithCancelOrig = sumFdafOmniNoCancelFeedbackComb - sumFdafOmniWithCancelFeedbackComb;

            ComplexVector msgOmniFbconSmoothed = new ComplexVector(sumFeedbackCombWithCancelOrig.Length);
            for (int freq = 0; freq < sumFeedbackCombWithCancelOrig.Length; freq++)
            {
                msgOmniFbconSmoothed[freq] = -20 * Complex.Log10(Complex.Abs(sumFeedbackCombWithCancelOrig[freq]));
            }

            // The WOLA scale shifts both curves by a constant in dB. They are then cut to bins 0
            // to 128, the non-negative half of the 256-point spectrum, which is the length the
            // post-processing expects.
            msgOmniFbcoff += wolaScaleDb;
            msgOmniFbconSmoothed += wolaScaleDb;
            msgOmniFbcoff.Resize(129);
            msgOmniFbconSmoothed.Resize(129);
            msgOmniFbcoff.Resize(129);
            CalculateMaxStableGainPostProcess((DoubleVector)msgOmniFbcoff, out msgOmniFbcoffSmoothed17, out msgOmniFbcoffSmoothed80);
            msgOmniFbconSmoothed.Resize(129);
            CalculateMaxStableGainPostProcess((DoubleVector)msgOmniFbconSmoothed, out msgOmniFbconSmoothed17, out msgOmniFbconSmoothed80);
        }

        /// <summary>
        ///     <para>Calculate overall Maximum stable gain improvement between Talnomex on and off</para>
        /// </summary>
        /// <param name="msgTalnomexOff">Max stable gain with Talnomex off</param>
        /// <param name="msgTalnomexOn">Max stable gain with Talnomex on</param>
        /// <returns>Result calculation</returns>
        public static double CalculateOverallMsgImprovement(DoubleVector msgTalnomexOff, DoubleVector msgTalnomexOn)
        {
            double overallOff = 0;
            double overallOn = 0;

            // Buckets 2 through 15, fourteen in all, are combined, so both inputs need at least 16
            // entries; the 17-bucket curves provide them.
            for (int i = 2; i < 16; i++)
            {
                // Each MSG in dB becomes a linear loop power 10^(-msg/10) before summing, so the
                // buckets with the lowest MSG dominate the total.
                overallOff += Pow(10, -msgTalnomexOff[i] / 10);
                overallOn += Pow(10, -msgTalnomexOn[i] / 10);
            }

            overallOff = 10 * Log10(overallOff);
            overallOn = 10 * Log10(overallOn);
            // The result is positive when the canceller lowers the summed loop power. For example,
            // if every on bucket is 3 dB above its off bucket, each term halves and the result is
            // about 3 dB.
            return overallOff - overallOn;
        }

        /// <summary>
        ///     <para>Calculate Max stbale gain for directional mic</para>
        /// </summary>
        /// <param name="omniImpulseResponse">Omni Impulse Response with offsets</param>
        /// <param name="directionalImpulseResponse">Directional Impulse Response with offsets</param>
        /// <param name="bulkDelay">BulkDelay Value</param>
        /// <param name="beta">Directonality factor</param>
        /// <param name="fdafDirectional">WOLA domain filter coefficients for directional mic</param>
        /// <param name="steeringVector">An array of steering vector for direction of 45</param>
        /// <param name="mdvrFront">bfFront(from steering)x45 or bfSteering coefficients of Omni front mic</param>
        /// <param name="mdvrRear">bfRear(from steering)x45 or bfSteering coefficients of Omni rear mic</param>
        /// <param name="gainComp">Gain comp for version 2.3</param>
        /// <param name="wolaScaleDb">The WOLA scaling factor in db</param>
        /// <param name="nTaps">taps</param>
        /// <param name="msgDirFbcoffSmoothed80">Max stable gain with fbc off, smoothed to 80 buckets</param>
        /// <param name="msgDirFbconSmoothed80">Max stable gain with fbc on, smoothed to 80 buckets</param>
        /// <param name="msgDirFbcoffSmoothed17">Max stable gain with fbc off, smoothed to 17 buckets</param>
        /// <param name="msgDirFbconSmoothed17">Max stable gain with fbc on, smoothed to 17 buckets</param>
        public static void CalculateMaxStableGainDirectional(
                                                                DoubleVector omniImpulseResponse,
                                                                DoubleVector directionalImpulseResponse,
                                                                uint bulkDelay,
                                                                double beta,
                                                                ComplexMatrix fdafDirectional,
                                                                ComplexVector steeringVector,
                                                                ComplexVector mdvrFront,
                                                                ComplexVector mdvrRear,
                                                                DoubleVector gainComp,
                                                                double wolaScaleDb,
                                                                int nTaps,
                                                                out DoubleVector msgDirFbcoffSmoothed80,
                                                                out DoubleVector msgDirFbconSmoothed80,
                                                                out DoubleVector msgDirFbcoffSmoothed17,
                                                                out DoubleVector msgDirFbconSmoothed17)
        {
            // Same subband layout as the omni method: 17 columns give fftSize 32 and a stepComp of
            // 8.
            int fftSize = (fdafDirectional.ColumnCount - 1) * 2;

            // Resizes a clone of the front weights to (L - 1) * 2 entries, for example 17 to 32.
            // DC is forced to be real, and entries 1 to L-2 are mirrored as conjugates into the
            // top half, so there is one weight for each subband index used below.
            ComplexVector mvdrFront = (ComplexVector)mdvrFront.Clone();
            mvdrFront.Resize((mdvrFront.Length - 1) * 2);
            mvdrFront[0] = new Complex(mvdrFront[0].Real, 0);

            for (int i = 1; i < mvdrFront.Length / 2; i++)
            {
                mvdrFront[mvdrFront.Length - i] = Complex.Conjugate(mvdrFront[i]);
            }

            // Same conjugate-symmetric completion for the rear weights.
            ComplexVector mvdrRear = (ComplexVector)mdvrRear.Clone();
            mvdrRear.Resize((mdvrRear.Length - 1) * 2);
            mvdrRear[0] = new Complex(mvdrRear[0].Real, 0);
            for (int i = 1; i < mvdrRear.Length / 2; i++)
            {
                mvdrRear[mvdrRear.Length - i] = Complex.Conjugate(mvdrRear[i]);
            }

            // Converts the per-subband dB gain compensation to linear amplitude, so 6 dB becomes
            // about 2.0, and mirrors it: 16 entries give 32, entry 16 is 0 and entry 31 equals
            // entry 1. gainMvdr needs at least fftSize entries.
            DoubleVector gainMvdr = new DoubleVector(gainComp.Length * 2);
            for (int i = 0; i < gainComp.Length; i++)
            {
                gainMvdr[i] = Pow(10, gainComp[i] / 20);
            }

            gainMvdr[gainComp.Length] = 0;
            for (int i = 1; i < gainComp.Length; i++)
            {
                gainMvdr[gainMvdr.Length - i] = gainMvdr[i];
            }

            DoubleVector tmpAnalysis = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion1.Data.AnalysisWindow.txt");
            DoubleVector tmpSynthesis = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion1.Data.SynthesisWindow.txt");

            FourierTransform fourierTransform = new FourierTransform();
            fourierTransform.Initialize(256);

            ComplexVector pOmni = (ComplexVector)omniImpulseResponse;
            pOmni.Resize(256);
            ComplexVector pDir = (ComplexVector)directionalImpulseResponse;
            pDir.Resize(256);

            ComplexVector analysisWindow = (ComplexVector)tmpAnalysis;
            analysisWindow.Resize(256);
            ComplexVector synthesisWindow = (ComplexVector)tmpSynthesis;
            synthesisWindow.Resize(256);

            fourierTransform.Run(pOmni, false);
            fourierTransform.Run(pDir, false);
            fourierTransform.Run(analysisWindow, false);
            fourierTransform.Run(synthesisWindow, false);

            ComplexVector synthesisWindowWithoutShift = analysisWindow * synthesisWindow;

            int stepComp = 256 / fftSize;

            ComplexVector sumFdafToOmni = new ComplexVector(256);
            ComplexVector sumFdafToDir = new ComplexVector(256);
            ComplexVector sumFdafWithCancelFeedbackComb = new ComplexVector(256);

            ComplexMatrix filterCoef = new ComplexMatrix(nTaps, fftSize);
            for (int row = 0; row < nTaps; row++)
            {
                for (int col = 0; col < fftSize / 2 + 1; col++)
                {
                    filterCoef[row, col] = fdafDirectional[row, col];
                }

                for (int col = 1; col < fftSize / 2; col++)
                {
                    filterCoef[row, fftSize - col] = Complex.Conjugate(fdafDirectional[row, col]);
                }
            }

            // Passes the rebuilt coefficient matrix to TalnomexDebug.Write under this label; the
            // method does not read it back.
            TalnomexDebug.Write(filterCoef, "CalculateMaxStableGainDirectional_filterCoef");

            for (int sub = 0; sub < (fftSize / 2); sub++)
            {
                // The front and rear beamformer weights are kept in separate sums because each one
                // meets a different impulse response afterwards. Each term, and the canceller sum,
                // is scaled by the subband's linear gain compensation.
                sumFdafToOmni += Pow(-1, sub) * synthesisWindowWithoutShift * mvdrFront[sub] * gainMvdr[sub];
                sumFdafToDir += Pow(-1, sub) * synthesisWindowWithoutShift * mvdrRear[sub] * gainMvdr[sub];

                ComplexVector tmp = new ComplexVector(256);
                for (int k = 0; k <nTaps; k++)
                {
                    tmp[k * 8] = filterCoef[k, sub];
                }

                fourierTransform.Run(tmp, false);
                tmp.CircularShift(sub * stepComp);

                sumFdafWithCancelFeedbackComb += Pow(-1, sub) * synthesisWindowWithoutShift * tmp 
                                                                                            * gainMvdr[sub];
                synthesisWindowWithoutShift.CircularShift(stepComp);
            }

            // Passes over the Nyquist subband, as the omni method does.
            synthesisWindowWithoutShift.CircularShift(stepComp); // Nyquist

            for (int sub = (fftSize / 2) + 1; sub < fftSize; sub++)
            {
                sumFdafToOmni += Pow(-1, sub) * synthesisWindowWithoutShift * mvdrFront[sub] * gainMvdr[sub];
                sumFdafToDir += Pow(-1, sub) * synthesisWindowWithoutShift * mvdrRear[sub] * gainMvdr[sub];

                ComplexVector tmp = new ComplexVector(256);

                for (int k = 0; k < nTaps; k++)
                {
                    tmp[k * 8] = filterCoef[k, sub];
                }

                fourierTransform.Run(tmp, false);
                tmp.CircularShift(sub * stepComp);

                sumFdafWithCancelFeedbackComb += Pow(-1, sub) * synthesisWindowWithoutShift * tmp 
                                                                                            * gainMvdr[sub];
                synthesisWindowWithoutShift.CircularShift(stepComp);
            }

             // Uncancelled loop: the front-weighted sum through the omni path plus the
             // rear-weighted sum through the directional path, divided by 256.
             ComplexVector sumFdafToOmniNoCancelFeedbackComb = (sumFdafToOmni * pOmni + sumFdafToDir * pDir) / 8 / 32;

            ComplexVector cancelOrig = new ComplexVector(256);
            cancelOrig[(int)bulkDelay] = new Complex(1, 0);
            fourierTransform.Run(cancelOrig, false);

            // The canceller path carries only the pure bulk delay, and subtracting it from the
            // uncancelled loop gives the residual for the curve with the canceller on.
            sumFdafWithCancelFeedbackComb = sumFdafWithCancelFeedbackComb * cancelOrig / 8 / 32;

            ComplexVector sumFeedbackCombWithCancelOrig = sumFdafToOmniNoCancelFeedbackComb - sumFdafWithCancelFeedbackComb;

            ComplexVector msgDirFbcoff = new ComplexVector(sumFdafWithCancelFeedbackComb.Length);
            ComplexVector msgDirFbconSmoothed = new ComplexVector(sumFdafWithCancelFeedbackComb.Length);

            // Both curves are converted in one pass over all 256 bins, and only the first 129
            // survive the resizes that follow.
            for (int freq = 0; freq < sumFdafWithCancelFeedbackComb.Length; freq++)
            {
                msgDirFbconSmoothed[freq] = -20 * Complex.Log10(Complex.Abs(sumFeedbackCombWithCancelOrig[freq]));
                msgDirFbcoff[freq] = -20 * Complex.Log10(Complex.Abs(sumFdafToOmniNoCancelFeedbackComb[freq]));
            }

            msgDirFbcoff += wolaScaleDb;
            msgDirFbconSmoothed += wolaScaleDb;
            msgDirFbcoff.Resize(129);
            CalculateMaxStableGainPostProcess((DoubleVector)msgDirFbcoff, out msgDirFbcoffSmoothed17, out msgDirFbcoffSmoothed80);

            msgDirFbconSmoothed.Resize(129);
            CalculateMaxStableGainPostProcess((DoubleVector)msgDirFbconSmoothed, out msgDirFbconSmoothed17, out msgDirFbconSmoothed80);
        }

        #endregion

        #region Normal Phase

        /// <summary>
        ///     <para>Convert 80 bucket MSG into 17 bucket</para>
        /// </summary>
        /// <param name="msgDb">Max stable gain converted from Gain min calculation</param>
        /// <param name="msgSmoothed17">17 bucket outcome</param>
        /// <param name="msgSmoothed80">80 bucket outcome</param>
        private static void CalculateMaxStableGainPostProcess(DoubleVector msgDb, out DoubleVector msgSmoothed17, out DoubleVector msgSmoothed80)
        {
            // Sixteen 8-bin steps give 17 buckets, centred on bins 0, 8, ..., 128 of a 129-bin
            // input.
            const int ZondJumpBucketNums = 16;

            DoubleVector vec17 = new DoubleVector(ZondJumpBucketNums + 1);

            // Bucket 0 takes bins 0 to 3, and bucket k from 1 to 15 takes the 8 bins around 8k, so
            // k = 1 covers 4 to 11 and k = 15 covers 116 to 123. The last bucket takes the final
            // five bins, 124 to 128 for 129 inputs, so every bin falls into exactly one bucket and
            // each bucket keeps its lowest MSG.
            vec17[0] = GetMin(msgDb, 0, 3);
            for (int k = 1; k < ZondJumpBucketNums; k++)
            {
                vec17[k] = GetMin(msgDb, (k * 8) - 4, (k * 8) + 3);
            }

            vec17[ZondJumpBucketNums] = GetMin(msgDb, msgDb.Length - 5, msgDb.Length - 1);

            msgSmoothed17 = vec17;
            // The 80-point curve is interpolated from the 17-bucket result, not from the raw bins.
            msgSmoothed80 = Convert16PointCurveTo80PointCurve(msgSmoothed17);
        }

        /// <summary>
        ///     <para>Convert input 16 bucket curve into 80 bucket curve</para>
        /// </summary>
        /// <param name="curve16">16 bucket curve</param>
        /// <returns>80 bucket curve</returns>
        private static DoubleVector Convert16PointCurveTo80PointCurve(DoubleVector curve16)
        {
            const int ZondJumpBucketNums = 16;
            const int BucketSize = 80;
            
            // Split 17 bucket curve to 80-bucket curve
            Vector<double> curve17 = curve16.Clone();
            
            // A 16-point input is extended by repeating its last value as the 17th point; a longer
            // input is used as given, and only its first 17 entries are read.
            if (curve17.Length < (ZondJumpBucketNums + 1))
            {
                curve17.Resize(ZondJumpBucketNums + 1);
                curve17[ZondJumpBucketNums] = curve17[ZondJumpBucketNums - 1];
            }

            // frequency17 holds 0, 500, ..., 8000 (17 points) and frequency80 holds 100, 200, ...,
            // 8000 (80 points). frequency80 is then overwritten in place with the output, each
            // entry being read just before it is replaced.
            DoubleVector frequency17 = CreateVectorByStep(0, 500, 8000);
            DoubleVector frequency80 = CreateVectorByStep(100, 100, 8000);

            for (int i = 0; i < ZondJumpBucketNums; i++)
            {
                double lower = frequency17[i];
                double upper = frequency17[i + 1];

                double lowerCurve = curve17[i];
                double upperCurve = curve17[i + 1];

                for (int j = 0; j < (BucketSize / ZondJumpBucketNums); j++)
                {
                    // Each 500-wide interval gets 5 output points, and x = (f - midpoint) / width
                    // runs from -0.3 to 0.5. A logistic with slope 12 blends the two bucket
                    // values: in the first interval, f = 100 gives about 0.027 weight on the upper
                    // value, and f = 500 gives about 0.998.
                    double freq = ((frequency80[(i * 5) + j]) - 0.5 * (upper + lower)) / (upper - lower);

                    double func = 1 / (1 + Math.Exp(-12 * freq));
                    double value = (func * upperCurve) + ((1 - func) * lowerCurve);

                    frequency80[(i * 5) + j] = value;
                }
            }

            return frequency80;
        }

        /// <summary>
        ///     <para>Get the min value from input data</para>
        /// </summary>
        /// <param name="vector">Input data</param>
        /// <param name="start">Start index</param>
        /// <param name="end">End index</param>
        /// <returns>min value</returns>
        private static double GetMin(DoubleVector vector, int start, int end)
        {
            // The nullable lets the first element seed the minimum without a sentinel value. Both
            // ends are inclusive, and an empty range (start greater than end) returns 0.
            double? min = null;
            for (int i = start; i <= end; i++)
            {
                min = min.HasValue ? Math.Min(min.Value, vector[i]) : vector[i];
            }

            if (min.HasValue == false)
            {
                return 0;
            }

            return min.Value;
        }

        /// <summary>
        ///     <para>Generate frequency by start, step and freq</para>
        /// </summary>
        /// <param name="start">Start value</param>
        /// <param name="step">Step value</param>
        /// <param name="end">End value</param>
        /// <returns>Generated vector</returns>
        private static DoubleVector CreateVectorByStep(double start, double step, double end)
        {
            // The count is (end - start) / step + 1, truncated, so (0, 500, 8000) gives 17, (100,
            // 100, 8000) gives 80 and (0, 500, 7500) gives 16. The loop builds the values by
            // repeated addition, which stays exact for these whole-number steps.
            DoubleVector frequency = new DoubleVector((int)((end - start) / step + 1));

            int j = 0;
            for (double i = start; i <= end; i += step)
            {
                frequency[j++] = i;
            }

            return frequency;
        }

        /// <summary>
        ///     <para>Calculate filter coefficients for both omni and directional mics</para>
        /// </summary>
        /// <param name="frontOmniImpulseResponse">Front omni mic impulse response</param>
        /// <param name="rearOmniImpulseResponse">Rear omni mic impulse response</param>
        /// <param name="bulkDelay">bulkdelay value</param>
        /// <param name="nTaps">taps</param>
        /// <param name="mvdrFront">version2.3 mvdr front</param>
        /// <param name="mvdrRear">version2.3 mcdr rear</param>
        /// <param name="omniFilterCoef">output for omni filter coefficients</param>
        /// <param name="dirFilterCoef">output for directional filter coefficients</param>
        public static void CalculateSubbandCoefficients(
                                                        DoubleVector frontOmniImpulseResponse,
                                                        DoubleVector rearOmniImpulseResponse,
                                                        uint bulkDelay,
                                                        int nTaps,
                                                        ComplexVector mvdrFront,
                                                        ComplexVector mvdrRear,
                                                        out ComplexMatrix omniFilterCoef,
                                                        out ComplexMatrix dirFilterCoef)
        {
            // sqrtM1 is the imaginary unit j.
            Complex sqrtM1 = new Complex(0, 1);

            DoubleVector u = new DoubleVector(256);
            ComplexVector expUb = new ComplexVector(256);

            for (int i = 0; i < 256; i++)
            {
                // u[i] is the angular frequency of bin i, and expUb[i] = e^(j * bulkDelay * u[i])
                // is a linear phase of bulkDelay samples that is applied to the path spectrum
                // before fitting; for example, bin 64 with bulkDelay 10 gets phase 10 * pi/2.
                u[i] = (i * 2 * PI) / 256;
                expUb[i] = Complex.Exp(sqrtM1 * bulkDelay * u[i]);
            }

            DoubleVector tmpAnalysis = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion1.Data.AnalysisWindow.txt");

            FourierTransform fourierTransform = new FourierTransform();
            fourierTransform.Initialize(256);

            ComplexVector analysisWindow = (ComplexVector)tmpAnalysis;
            analysisWindow.Resize(256);
            fourierTransform.Run(analysisWindow, false);

            ComplexVector spectrumFrontOmni = (ComplexVector)frontOmniImpulseResponse;
            spectrumFrontOmni.Resize(256);
            fourierTransform.Run(spectrumFrontOmni, false);

            ComplexVector spectrumRearOmni = (ComplexVector)rearOmniImpulseResponse;
            spectrumRearOmni.Resize(256);
            fourierTransform.Run(spectrumRearOmni, false);

            // aInverse is read from resources and cast to ComplexMatrix for each product. Its size
            // must match nTaps so that result has an entry for every row of the coefficient
            // matrices.
            DoubleMatrix aInverse = MatrixInputOutput.LoadDoubleMatrixFromResource("CYNORIA.FenleRel.TalnomexVersion1.Data.aInverse.txt");

            // Column 16, the Nyquist subband, is never assigned below.
            omniFilterCoef = new ComplexMatrix(nTaps, 17);
            dirFilterCoef = new ComplexMatrix(nTaps, 17);

            for (int sub = 0; sub < 16; sub++)
            {
                // Combines both microphone spectra with this subband's beamformer weights; earlier
                // passes have already rotated both spectra by sub*8 bins.
                ComplexVector impMul = spectrumFrontOmni * mvdrFront[sub] + spectrumRearOmni * mvdrRear[sub];

                ComplexVector temp = new ComplexVector(nTaps);

                // Pre-multiply the conjugated Analysis Window
                for (int m = 0; m < nTaps; m++)
                {
                    for (int k = 0; k < 256; k++)
                    {
                        // Sums |W|^2 * H * expUb * e^(j*8*m*u) over all 256 bins, which correlates
                        // the windowed, delay-compensated path with a tap spaced 8*m samples. The
                        // window is never rotated while the spectra are, so each pass weights the
                        // bins around subband sub.
                        temp[m] = temp[m] + (analysisWindow[k] * Complex.Conjugate(analysisWindow[k])
                                                                        * spectrumFrontOmni[k] * expUb[k]
                                                                        * Complex.Exp(sqrtM1 * 8 * m * u[k]));
                    }
                }

                // Perform the matrix inversion multiplication
                ComplexVector result = ComplexMatrix.DotProduct((ComplexMatrix)aInverse, temp);

                for (int i = 0; i < omniFilterCoef.RowCount; i++)
                {
                    omniFilterCoef[i, sub] = result[i];
                }

                // Reset
                temp.Set(new Complex(0, 0));

                // temp must be zeroed first because this loop adds into it; otherwise the
                // directional sums would carry the omni ones.
                for (int m = 0; m < nTaps; m++)
                {
                    for (int k = 0; k < 256; k++)
                    {
                        temp[m] = temp[m] + (analysisWindow[k] * Complex.Conjugate(analysisWindow[k])
                                                                        * impMul[k] * expUb[k]
                                                                        * Complex.Exp(sqrtM1 * 8 * m * u[k]));
                    }
                }

                // Perform the matrix inversion multiplication
                result = ComplexMatrix.DotProduct((ComplexMatrix)aInverse, temp);

                for (int i = 0; i < dirFilterCoef.RowCount; i++)
                {
                    dirFilterCoef[i, sub] = result[i];
                }

                // Circular shift left by one frame
                spectrumFrontOmni.CircularShift(-8);
                spectrumRearOmni.CircularShift(-8);
                // expUb rotates together with the spectra, so each bin keeps its own delay phase,
                // while u stays put and the tap term uses the frequency relative to the subband.
                expUb.CircularShift(-8);
            }

            // After solving, subbands 0 and 1 are zeroed for every tap, so the canceller has no
            // effect in the two lowest subbands.
            for (int k = 0; k < nTaps; k++)
            {
                omniFilterCoef[k, 0] = new Complex(0, 0);
                omniFilterCoef[k, 1] = new Complex(0, 0);
                dirFilterCoef[k, 0] = new Complex(0, 0);
                dirFilterCoef[k, 1] = new Complex(0, 0);
            }
        }

        /// <summary>
        ///     <para>Calculate Filter coefficients for omni mic</para>
        /// </summary>
        /// <param name="frontOmniImpulseResponse">Front Omni Impulse response</param>
        /// <param name="bulkDelay">Bulkdelay Value</param>
        /// <param name="nTaps">taps</param>
        /// <param name="mvdrFront">Version2.3:mvdrFront(from steering)x45 or bfSteering</param>
        /// <param name="omniFilterCoef">filter coefficients for omni mic</param>
        public static void CalculateSubbandCoefficients(
                                                        DoubleVector frontOmniImpulseResponse,
                                                        uint bulkDelay,
                                                        int nTaps,
                                                        ComplexVector mvdrFront, // Version 2.3
                                                        out ComplexMatrix omniFilterCoef)
        {
            Complex sqrtM1 = new Complex(0, 1);

            DoubleVector u = new DoubleVector(256);
            ComplexVector expUb = new ComplexVector(256);

            for (int i = 0; i < 256; i++)
            {
                // Same bin frequencies and delay phase as the two-microphone overload, with pi
                // written as a literal.
                u[i] = (i * 2 * 3.141592653589793) / 256;
                expUb[i] = Complex.Exp(sqrtM1 * bulkDelay * u[i]);
            }

            DoubleVector tmpAnalysis = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion1.Data.AnalysisWindow.txt");

            FourierTransform fourierTransform = new FourierTransform();
            fourierTransform.Initialize(256);

            ComplexVector analysisWindow = (ComplexVector)tmpAnalysis;
            analysisWindow.Resize(256);
            fourierTransform.Run(analysisWindow, false);

            ComplexVector spectrumFrontOmni = (ComplexVector)frontOmniImpulseResponse;
            spectrumFrontOmni.Resize(256);
            fourierTransform.Run(spectrumFrontOmni, false);

            DoubleMatrix aInverse = MatrixInputOutput.LoadDoubleMatrixFromResource("CYNORIA.FenleRel.TalnomexVersion1.Data.aInverse.txt");

            // Same nTaps-by-17 shape as the two-microphone overload, but only the front spectrum
            // is fitted.
            omniFilterCoef = new ComplexMatrix(nTaps, 17);

            for (int sub = 0; sub < 16; sub++)
            {
                ComplexVector temp = new ComplexVector(nTaps);

                // Pre-multiply the conjugated Analysis Window
                for (int m = 0; m < nTaps; m++)
                {
                    // Same windowed, delay-compensated correlation as the two-microphone overload,
                    // taken from the front spectrum alone.
                    for (int k = 0; k < 256; k++)
                    {
                        temp[m] = temp[m] + analysisWindow[k] * System.Numerics.Complex.Conjugate(analysisWindow[k])
                                                                        * spectrumFrontOmni[k] * expUb[k]
                                                                        * System.Numerics.Complex.Exp(sqrtM1 * 8 * m * u[k]);
                    }
                }

                // Perform the matrix inversion multiplication
                ComplexVector result = ComplexMatrix.DotProduct((ComplexMatrix)aInverse, temp);

                for (int k = 0; k < omniFilterCoef.RowCount; k++)
                {
                    omniFilterCoef[k, sub] = result[k];
                }

                // Reset
                temp.Set(new Complex(0, 0));

                // Circular shift left by one frame
                spectrumFrontOmni.CircularShift(-8);
                // The front spectrum and the delay phase advance by one subband (8 bins) for the
                // next pass.
                expUb.CircularShift(-8);
            }

            // The two lowest subbands are zeroed for every tap, as in the other overload.
            for (int k = 0; k < nTaps; k++)
            {
                omniFilterCoef[k, 0] = new Complex(0, 0);
                omniFilterCoef[k, 1] = new Complex(0, 0);
            }
        }

        #endregion

        #region Other Methods

        /// <summary>
        ///     <para>Calculate digital gain</para>
        /// </summary>
        /// <param name="volumeControl">Volume Control Input</param>
        /// <param name="expGain">Exp Gain Input</param>
        /// <param name="manualRespShaping">Manual Response Shaping input</param>
        /// <param name="responseShaping">Response shaping input</param>
        /// <param name="acousticDamper">Acoustic Damper input</param>
        /// <param name="sliderGain">Slider gain input</param>
        /// <param name="digitalGain16">Output of calculated digital gain</param>
        /// <param name="frequencies16">Output for 16 bucket frequency</param>
        public static void CalculateDigitalGain(
                                                    int volumeControl,
                                                    DoubleVector expGain,
                                                    DoubleVector manualRespShaping,
                                                    DoubleVector responseShaping,
                                                    DoubleVector acousticDamper,
                                                    DoubleVector sliderGain,
                                                    out DoubleVector digitalGain16,
                                                    out DoubleVector frequencies16)
        {
            // Band frequencies 0, 500, ..., 7500 with the first replaced by 125, giving 16 values.
            frequencies16 = CreateVectorByStep(0, 500, 7500);
            frequencies16[0] = 125;

            // Sized from expGain; every entry holds -0.2975 except the last, which holds -0.5374.
            DoubleVector nrDigitalGain16 = new DoubleVector(expGain.Length);
            for (int i = 0; i < nrDigitalGain16.Length - 1; i++)
            {
                nrDigitalGain16[i] = -0.2975;
            }

            nrDigitalGain16[nrDigitalGain16.Length - 1] = -0.5374;

            // Adds the integer volume control to the vector sum of the gain, shaping, damper and
            // slider inputs and the fixed offsets.
            digitalGain16 = volumeControl + expGain + acousticDamper + manualRespShaping + responseShaping + acousticDamper + nrDigitalGain16 + sliderGain;
        }

        /// <summary>
        ///     <para>Round complex number with 'MidpointRounding'</para>
        /// </summary>
        /// <param name="a">Input complex number</param>
        /// <param name="decimals">Number of digits after decimal point to return</param>
        /// <param name="mode">'MidpointRounding' mode</param>
        /// <returns>Rounds complex number</returns>
        public static Complex ComplexRound(Complex a, int decimals, MidpointRounding mode = MidpointRounding.AwayFromZero)
        {
            // Rounds the real and imaginary parts separately, so (0.5, -1.5) rounded to 0 decimals
            // gives (1, -2) by default and (0, -2) with ToEven.
            return new Complex(Round(a.Real, decimals, mode), Round(a.Imaginary, decimals, mode));
        }

        #endregion

        #endregion
    }
}
