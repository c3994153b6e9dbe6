/*
 * Estimates acoustic feedback paths and the maximum stable gain of a subband filter bank, and
 * builds the frequency grids and gain vectors used alongside it. Measured responses are
 * deconvolved against the stimulus to get impulse responses, and a bulk delay is picked from where
 * an impulse response's windowed energy peaks. The impulse responses, the delay and the beam
 * weights then feed the subband coefficient design and the three max-stable-gain routines. Those
 * routines turn windows loaded from embedded resources and the impulse responses into 256-point
 * spectra, sum one contribution per subband, convert to negated dB and hand the result to a shared
 * step that compresses it onto 25-point and 120-point grids. Methods keep no shared state, and
 * every FFT-using method builds its own 256-point FourierTransform.
 */
using CYNORIA.FenleRel.IO;
using System;
using System.Linq;
using System.Numerics;

namespace CYNORIA.FenleRel.TalnomexVersion2
{
    public static class Talnomex
    {
        public const bool NyQuistBandEnabled = false;

        /// <summary>
        /// Produces both impulse responses by deconvolving the same stimulus out of the front and
        /// rear measurements, one after the other. The last argument is false here, unlike the
        /// bulk-delay estimate, which passes true. The two results are independent, so either may
        /// be recomputed alone.
        /// </summary>
        public static void GetImpulseResponse(DoubleVector stimulus,
            DoubleVector frontOmniResponse,
            DoubleVector rearOmniResponse,
            out DoubleVector frontOmniImpulseResponse,
            out DoubleVector rearOmniImpulseResponse)
        {
            frontOmniImpulseResponse = Convolution.Deconvolve(stimulus, frontOmniResponse, false);
            rearOmniImpulseResponse = Convolution.Deconvolve(stimulus, rearOmniResponse, false);
        }

        /// <summary>
        /// Checks how well impulseResponse explains response. The stimulus is filtered through it,
        /// the prediction is subtracted, and the energy of the measured response is compared with
        /// the energy of the error over the second half of the samples only. erledB is 10*log10 of
        /// that ratio, and validh is 1.0 when the result is above 5 dB. Example: xx = 100 and ee =
        /// 1 give a ratio of about 100, so erledB is 20 and validh is 1.0; xx = 3 and ee = 1 give
        /// 4.77 dB and validh 0.0.
        /// </summary>
        public static void EvaluateImpulseResponse(DoubleVector stimulus,
                                                   DoubleVector response,
                                                   DoubleVector impulseResponse,
                                                   out Double erledB,
                                                   out Double validh)
        {
            DoubleVector estimatedResponse, error;
            Double xx, ee;
            Int32 n;

            // Filters the stimulus with impulseResponse as numerator and 1.0 as denominator, so
            // the estimate is a plain FIR prediction of what the microphone should have recorded.
            estimatedResponse = Filter.Run(impulseResponse, 1.0, stimulus);
            error = response - estimatedResponse;

            xx = 0.0;
            ee = 0.0;

            // The sums start at stimulus.Length / 2, so the first half of the samples is left out
            // of both energies. response and error must be at least as long as the stimulus, or
            // the indexing fails.
            for (n = stimulus.Length / 2; n < stimulus.Length; ++n)
            {
                xx = xx + response[n] * response[n];
                ee = ee + error[n] * error[n];
            }

            // The 1e-12 keeps the division finite when the prediction matches the measured
            // response exactly and ee is zero.
            erledB = xx / (ee + 1e-12);

            // A ratio below 1e-12, including xx = 0, is stored as the raw value 1e-12 without the
            // log conversion. The test below matches that exact value to set validh.
            if (erledB < 1e-12)
            {
                erledB = 1e-12;
            }
            else
            {
                erledB = 10.0 * Math.Log10(erledB);
            }

            validh = 0.0;

            // Example at the threshold: a ratio of 4 gives 6.02 dB and sets validh, while a ratio
            // of 3 gives 4.77 dB and leaves it at 0.0.
            if (erledB == 1e-12 || erledB > 5.0)
            {
                validh = 1.0;
            }
        }

        /// <summary>
        /// Runs the deconvolution with its last argument true and passes the resulting impulse
        /// response to the overload below, so both entry points share one delay rule.
        /// </summary>
        public static UInt32 EstimateBulkDelayCentroid(DoubleVector stimulus, DoubleVector measuredFrontOmniResponse)
        {
            DoubleVector impulse = Convolution.Deconvolve(stimulus, measuredFrontOmniResponse, true);
            return Talnomex.EstimateBulkDelayCentroid(impulse);
        }

        /// <summary>
        /// Picks a bulk delay in samples from where the impulse response's energy is concentrated.
        /// A 20-sample moving average of |h| finds the window with the largest mean, taking the
        /// first one on ties. The centroid of |h| inside that window, weighted 1..20, refines the
        /// position, and a fixed 12 samples are then taken off, clamped at zero. Example: the peak
        /// window starts at 30 and all its energy sits at offset 3 (weight 4), so shift is 4 and
        /// the delay is 30 + 4 - 12 = 22. The input needs more than 20 samples.
        /// </summary>
        public static UInt32 EstimateBulkDelayCentroid(DoubleVector impulseResponse)
        {
            const Int32 WINDOWLENGTH = 20;

            Int32 M = impulseResponse.Length;

            // There are M - 20 windows, so the last one starts at M - 21 and reads up to M - 2.
            // The centroid loop below stays inside the vector for the same reason.
            DoubleVector avgImpulseResponse = new DoubleVector(M - WINDOWLENGTH);

            for (Int32 n = 0; n < M - WINDOWLENGTH; ++n)
            {
                Double scratch = 0.0;

                for (Int32 k = n; k < n + WINDOWLENGTH; ++k)
                {
                    scratch += Math.Abs(impulseResponse[k]);
                }

                avgImpulseResponse[n] = scratch / WINDOWLENGTH;
            }

            Double max = avgImpulseResponse.Max();
            // Array.IndexOf returns the first position holding the maximum, so equal peaks resolve
            // to the earliest window.
            int index = Array.IndexOf((Double[])avgImpulseResponse, max);

            Double accumulation = 0.0;
            Double graviton = 0.0;

            for (Int32 n = 0; n < WINDOWLENGTH; ++n)
            {
                Double scratch = Math.Abs(impulseResponse[n + index]);

                // Weights run from 1 to 20 rather than 0 to 19, so energy at the window's first
                // sample still moves the centroid by one.
                accumulation += scratch * (n + 1);
                graviton += scratch;
            }

            // An all-zero window leaves graviton at 0, and the shift then falls back to 0 instead
            // of dividing by zero. Floor keeps the shift a whole number of samples.
            Double shift = graviton > 0.0 ? Math.Floor(accumulation / graviton) : 0.0;
            // The fixed 4 + 8 samples are subtracted and the result is clamped at 0 before
            // conversion. A peak near the start, such as index 5 with shift 2, therefore gives 0
            // rather than a negative value, which Convert.ToUInt32 would reject with an overflow.
            UInt32 bulkDelay = Convert.ToUInt32(Math.Max(index + shift - 4.0 - 8.0, 0.0));

            return bulkDelay;
        }

        /// <summary>
        /// Computes omni max stable gain on a 256-bin grid with the canceller off and on. The
        /// impulse response and both windows are transformed. Each subband except M/2 adds a
        /// shifted window-product term to the off sum, and the same term multiplied by its
        /// upsampled, shifted filter response to the model sum. The off gain is the off sum times
        /// the path spectrum, and the on gain subtracts the delayed model sum from it. Both become
        /// negated dB plus wolaScaleDb, are cut to bins 0..128 and are reduced by the post-process
        /// step.
        /// </summary>
        public static void CalculateMaxStableGainOmni(
                    DoubleVector impulseResponse,
                    UInt32 bulkDelay,
                    ComplexMatrix fdafOmni,
                    out DoubleVector freq25,
                    out DoubleVector freq120,
                    out DoubleVector msgOmniFbcoffSmoothed120,
                    out DoubleVector msgOmniFbconSmoothed120,
                    out DoubleVector msgOmniFbcoffSmoothed25,
                    out DoubleVector msgOmniFbconSmoothed25,
                    Double wolaScaleDb,
                    Int32 nTaps)
        {
            // fdafOmni holds the one-sided bins 0..M/2, so its column count C gives M = 2(C - 1).
            // For example, C = 17 gives M = 32 subbands.
            int M = (fdafOmni.ColumnCount - 1) * 2;

            freq25 = null;
            freq120 = null;

            FourierTransform fft = new FourierTransform();
            fft.Initialize(256);

            // Both windows are read from embedded resources on every call and resized to 256
            // points to match the FFT.
            DoubleVector analysisWindow = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion2.Data.AnalysisWindow.txt");
            DoubleVector synthesisWindow = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion2.Data.SynthesisWindow.txt");

            // fft.Run transforms its argument in place, and every later use of these vectors
            // treats them as spectra.
            ComplexVector impulseResponseCentered = (ComplexVector)impulseResponse;
            impulseResponseCentered.Resize(256);

            fft.Run(impulseResponseCentered);

            ComplexVector analysisWindowCentered = (ComplexVector)analysisWindow;
            analysisWindowCentered.Resize(256);

            fft.Run(analysisWindowCentered);

            ComplexVector synthesisWindowCentered = (ComplexVector)synthesisWindow;
            synthesisWindowCentered.Resize(256);

            fft.Run(synthesisWindowCentered);

            // This is integer division, so M must divide 256 for subband centres to land on whole
            // bins. M = 32 gives a step of 8 bins per subband.
            Int32 myScale = 256 / M;

            ComplexVector olaNyqusitGainOmni = new ComplexVector(256);

            ComplexVector wolaNyqusitGainOmni = new ComplexVector(256);
            // Holds all M bins for each tap, so fdafOmni must have at least nTaps rows.
            ComplexMatrix paddedfdafOmni = new ComplexMatrix(nTaps, M);

            //  form the filter coefs
            for (Int32 k = 0; k < nTaps; ++k)
            {
                // Bins 0..M/2 are copied as given, and bins M/2+1..M-1 are filled with conjugates
                // of bins 1..M/2-1, which gives the Hermitian symmetry of a real filter. Example
                // with M = 32: column 31 is the conjugate of column 1, and column 17 is the
                // conjugate of column 15.
                for (Int32 ff = 0; ff < M / 2 + 1; ++ff)
                {
                    paddedfdafOmni[k, ff] = fdafOmni[k, ff];
                }

                for (Int32 ff = 1; ff < M / 2; ++ff)
                {
                    paddedfdafOmni[k, M - ff] = Complex.Conjugate(fdafOmni[k, ff]);
                }
            }

            // The product of the two window spectra is rotated in place by myScale after each
            // subband. Subband ff therefore sees it shifted by ff * myScale bins without a new
            // vector being built.
            ComplexVector syntheticWola = analysisWindowCentered * synthesisWindowCentered;

            //  calculate nyqusit WOLA gain
            for (Int32 ff = 0; ff < M / 2; ++ff)
            {
                // The off sum takes the rotated window product with sign (-1)^ff and no filter
                // term, so it depends only on the windows.
                olaNyqusitGainOmni = olaNyqusitGainOmni + Math.Pow(-1.0, ff) * syntheticWola

                    // applying the fft of the synthesis window function 
                    // because the overlapped 256-point IFFTs are multiplied by the synthesis filter 
                    // which is circular convolution in the time domian
                    ;

                ComplexVector fdafSubbandF0 = new ComplexVector(256);

                for (Int32 k = 0; k < nTaps; ++k)
                {
                    // Tap k is placed at sample 8k with zeros between, so the FFT of this
                    // upsampled sequence is the subband filter's response repeated across the 256
                    // bins. Because the stride is the literal 8, nTaps must be at most 32 to fit.
                    fdafSubbandF0[k * 8] = paddedfdafOmni[k, ff];
                }

                fft.Run(fdafSubbandF0);

                // Moves that response to subband ff's centre, ff * myScale bins along, so that it
                // lines up with the window product rotated to the same place.
                fdafSubbandF0.CircularShift(ff * myScale);

                wolaNyqusitGainOmni = wolaNyqusitGainOmni + Math.Pow(-1.0, ff) * syntheticWola * fdafSubbandF0
                    
                    // summation over 256-point IFFTs 
                   
                    ;

                syntheticWola.CircularShift(myScale);
            }

            // The loops skip subband M/2, so one extra rotation moves the window product from M/2
            // to M/2 + 1 before the upper loop. After all loops it has turned M times, a full 256
            // bins.
            syntheticWola.CircularShift(myScale);

            //  calculate folding frequency WOLA gain
            for (Int32 ff = M / 2 + 1; ff < M; ++ff)
            {
                // Upper subbands use the same terms as the lower loop, applied to the mirrored
                // coefficients built above.
                olaNyqusitGainOmni = olaNyqusitGainOmni + Math.Pow(-1.0, ff) * syntheticWola;

                ComplexVector fdafSubbandN = new ComplexVector(256);

                for (Int32 k = 0; k < nTaps; ++k)
                {
                    fdafSubbandN[k * 8] = paddedfdafOmni[k, ff];
                }

                fft.Run(fdafSubbandN);
                fdafSubbandN.CircularShift(ff * myScale);

                wolaNyqusitGainOmni = wolaNyqusitGainOmni + Math.Pow(-1.0, ff) * syntheticWola * fdafSubbandN;

                syntheticWola.CircularShift(myScale);
            }

            // The off gain is the window sum times the feedback path spectrum. The divisions by 8
            // and 32 are applied identically to the model sum below, so the two can be subtracted.
            olaNyqusitGainOmni = olaNyqusitGainOmni * impulseResponseCentered / 8.0 / 32.0;

            ComplexVector nyqustGainOmniDB = new ComplexVector(olaNyqusitGainOmni.Length);

            for (Int32 k = 0; k < olaNyqusitGainOmni.Length; ++k)
            {
                // Converts to negated dB, so a path magnitude of 0.1 becomes +20 and a magnitude
                // of 1 becomes 0.
                nyqustGainOmniDB[k] = -20.0 * Complex.Log10(Complex.Abs(olaNyqusitGainOmni[k]));
            }

            ComplexVector bulkDelayVector = new ComplexVector(256);
            // A unit impulse at bulkDelay, once transformed, gives the linear phase of that delay
            // on every bin. bulkDelay must be below 256, or this index fails.
            bulkDelayVector[(Int32)bulkDelay] = new Complex(1.0, 0.0);

            fft.Run(bulkDelayVector);

            wolaNyqusitGainOmni = wolaNyqusitGainOmni * bulkDelayVector / 8.0 / 32.0;

            // With the canceller on, what remains on each bin is the measured path minus the
            // delayed model of it.
            ComplexVector nyqGainOmni = olaNyqusitGainOmni - wolaNyqusitGainOmni;

            ComplexVector nyqGainOmniDB = new ComplexVector(nyqGainOmni.Length);

            for (Int32 k = 0; k < nyqGainOmni.Length; ++k)
            {
                nyqGainOmniDB[k] = -20.0 * Complex.Log10(Complex.Abs(nyqGainOmni[k]));
            }

            // The scalar is added to every bin of both dB vectors.
            nyqustGainOmniDB += wolaScaleDb;
            nyqGainOmniDB += wolaScaleDb;

            // Keeps bins 0..128, the non-negative half of the 256-point grid including its middle
            // bin. The post-process reads its groups from these 129 values.
            nyqustGainOmniDB.Resize(129);
            nyqGainOmniDB.Resize(129);

            nyqustGainOmniDB.Resize(129);
            // The first call reduces the canceller-off gain and the second the canceller-on gain.
            // Both calls set freq25 and freq120 from the same fixed grid, so the second call
            // leaves their values unchanged.
            CalculateMaxStableGainPostProcess(
                msgDb: (DoubleVector)nyqustGainOmniDB,
                freq25: out freq25,
                freq120: out freq120,
                msgSmoothed25: out msgOmniFbcoffSmoothed25,
                msgSmoothed120: out msgOmniFbcoffSmoothed120);

            nyqGainOmniDB.Resize(129);
            CalculateMaxStableGainPostProcess(
                msgDb: (DoubleVector)nyqGainOmniDB,
                freq25: out freq25,
                freq120: out freq120,
                msgSmoothed25: out msgOmniFbconSmoothed25,
                msgSmoothed120: out msgOmniFbconSmoothed120);
        }
        
        /// <summary>
        /// Does the same computation as CalculateMaxStableGainDirectional, except that the lowest
        /// four bins are forced to behave as omni. In those bins the front beam weight is 1, the
        /// rear beam weight is 0, gain compensation is 0 dB, and the directional coefficients are
        /// replaced by the omni ones. These overrides are made on clones, so the caller's matrices
        /// and vectors stay unchanged. The off gain combines the omni path through the front beam
        /// with the directional path through the rear beam, and the on gain subtracts the delayed
        /// directional model from it.
        /// </summary>
        public static void CalculateMaxStableGainHighFrequencyDirectional(
                                    DoubleVector omniImpulseResponse,
                                    DoubleVector directionalImpulseResponse,
                                    UInt32 bulkDelay,
                                    Double beta,
                                    ComplexMatrix fdafOmni,
                                    ComplexMatrix fdafDirectional,
                                    ComplexVector steeringVector,
                                    ComplexVector mdvrFront,
                                    ComplexVector mdvrRear,
                                    DoubleVector gainComp,
                                    Double wolaScaleDb,
                                    Int32 nTaps,
                                    out DoubleVector freq25,
                                    out DoubleVector freq120,
                                    out DoubleVector msgHfDirFbcoffSmoothed120,
                                    out DoubleVector msgHfDirFbconSmoothed120,
                                    out DoubleVector msgHfDirFbcoffSmoothed25,
                                    out DoubleVector msgHfDirFbconSmoothed25)
        {
            ComplexMatrix fdafDirectional_mod = (ComplexMatrix)fdafDirectional.Clone();

            ComplexVector mdvrFront_mod = (ComplexVector)mdvrFront.Clone();
            ComplexVector mdvrRear_mod = (ComplexVector)mdvrRear.Clone();
            DoubleVector gainComp_mod = (DoubleVector)gainComp.Clone();

            for (int nn = 0; nn < 4; ++nn)
            {
                mdvrFront_mod[nn] = new Complex(1.0, 0.0);
                mdvrRear_mod[nn] = new Complex(0.0, 0.0);
                gainComp_mod[nn] = 0.0;

                for (int kk = 0; kk < nTaps; ++kk)
                {
                    fdafDirectional_mod[kk, nn] = fdafOmni[kk, nn];
                }
            }
            
            // M comes from the modified copy, which has the same column count as fdafDirectional.
            int M = (fdafDirectional_mod.ColumnCount - 1) * 2;

            freq25 = null;
            freq120 = null;
                   
            // The one-sided beam of length L is grown to 2(L - 1) bins. Bin 0 keeps only its real
            // part, and bins L..2L-3 are filled with conjugates of bins L-2..1. Example: L = 17
            // gives 32 bins, with bin 31 equal to conj(bin 1) and bin 16 left as given. The result
            // must be at least M long for the loops below.
            ComplexVector mdvrFrontFlipped = (ComplexVector)mdvrFront_mod.Clone();
            mdvrFrontFlipped.Resize((mdvrFront_mod.Length - 1) * 2);
            mdvrFrontFlipped[0] = new Complex(mdvrFrontFlipped[0].Real, 0.0);

            for (Int32 k = 1; k < mdvrFrontFlipped.Length / 2; ++k)
            {
                mdvrFrontFlipped[mdvrFrontFlipped.Length - k] = Complex.Conjugate(mdvrFrontFlipped[k]);
            }

            // double the length of the rear beam
            ComplexVector mdvrRearFlipped = (ComplexVector)mdvrRear_mod.Clone();
            // Applies the same mirroring to the rear beam.
            mdvrRearFlipped.Resize((mdvrRear_mod.Length - 1) * 2);
            mdvrRearFlipped[0] = new Complex(mdvrRearFlipped[0].Real, 0.0);

            for (Int32 k = 1; k < mdvrRearFlipped.Length / 2; ++k)
            {
                mdvrRearFlipped[mdvrRearFlipped.Length - k] = Complex.Conjugate(mdvrRearFlipped[k]);
            }

            // Builds a two-sided linear gain from the G one-sided dB values. Entries 0..G-1 are
            // 10^(dB/20), entry G is 0, and entry 2G - k copies entry k. Example with G = 16: 6 dB
            // becomes about 2.0, entry 16 is 0, and entry 31 equals entry 1. 2G must reach M so
            // that every subband index below has a gain.
            DoubleVector gainCompFreq25 = new DoubleVector(gainComp_mod.Length * 2);

            for (Int32 k = 0; k < gainComp_mod.Length; ++k)
            {
                gainCompFreq25[k] = Math.Pow(10.0, gainComp_mod[k] / 20.0);
            }

            gainCompFreq25[gainComp_mod.Length] = 0.0;

            for (Int32 k = 1; k < gainComp_mod.Length; ++k)
            {
                gainCompFreq25[gainCompFreq25.Length - k] = gainCompFreq25[k];
            }

            DoubleVector analysisWindow = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion2.Data.AnalysisWindow.txt");
            DoubleVector synthesisWindow = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion2.Data.SynthesisWindow.txt");

            FourierTransform fft = new FourierTransform();
            fft.Initialize(256);

            ComplexVector omniResponseCentered = (ComplexVector)omniImpulseResponse;
            omniResponseCentered.Resize(256);

            ComplexVector dirResponseCentered = (ComplexVector)directionalImpulseResponse;
            dirResponseCentered.Resize(256);

            ComplexVector analysisWindowCentered = (ComplexVector)analysisWindow;
            analysisWindowCentered.Resize(256);

            ComplexVector synthesisWindowCentered = (ComplexVector)synthesisWindow;
            synthesisWindowCentered.Resize(256);

            fft.Run(omniResponseCentered);
            fft.Run(dirResponseCentered);
            fft.Run(analysisWindowCentered);
            fft.Run(synthesisWindowCentered);

            ComplexVector syntheticWola = analysisWindowCentered * synthesisWindowCentered;

            Int32 myScale = 256 / M;

            ComplexVector olaNyqusitGainOmni = new ComplexVector(256);
            // Collects the rear-beam weighted terms, which later multiply the directional path
            // spectrum, alongside the front-beam terms for the omni path.
            ComplexVector olaNyqusitGainQuadA = new ComplexVector(256);
            ComplexVector wolaNyqusitGainDir = new ComplexVector(256);

            ComplexMatrix paddedfdafdir = new ComplexMatrix(nTaps, M);

            for (Int32 k = 0; k < nTaps; ++k)
            {
                for (Int32 ff = 0; ff < M / 2 + 1; ++ff)
                {
                    paddedfdafdir[k, ff] = fdafDirectional_mod[k, ff];
                }

                for (Int32 ff = 1; ff < M / 2; ++ff)
                {
                    paddedfdafdir[k, M - ff] = Complex.Conjugate(fdafDirectional_mod[k, ff]);
                }
            }

            // Passes the padded coefficient matrix to TalnomexDebug.Write under a label naming
            // this method.
            TalnomexDebug.Write(paddedfdafdir, "CalculateMaxStableGainHighFrequencyDirectional_filterCoef");

            for (Int32 ff = 0; ff < M / 2; ++ff)
            {
                // Each subband's off term is weighted by its beam value and its linear gain, so a
                // subband with 0 dB compensation contributes at weight 1 times the beam.
                olaNyqusitGainOmni = olaNyqusitGainOmni
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * mdvrFrontFlipped[ff] * gainCompFreq25[ff];

                olaNyqusitGainQuadA = olaNyqusitGainQuadA
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * mdvrRearFlipped[ff] * gainCompFreq25[ff];

                ComplexVector fdafsubbandfa = new ComplexVector(256);

                for (Int32 k = 0; k < nTaps; ++k)
                {
                    fdafsubbandfa[k * 8] = paddedfdafdir[k, ff];
                }

                fft.Run(fdafsubbandfa);
                fdafsubbandfa.CircularShift(ff * myScale);

                // The model term carries the gain compensation but no beam weight.
                wolaNyqusitGainDir = wolaNyqusitGainDir
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * fdafsubbandfa * gainCompFreq25[ff];

                syntheticWola.CircularShift(myScale);
            }

            syntheticWola.CircularShift(myScale);

            for (Int32 ff = M / 2 + 1; ff < M; ++ff)
            {
                olaNyqusitGainOmni = olaNyqusitGainOmni
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * mdvrFrontFlipped[ff] * gainCompFreq25[ff];

                olaNyqusitGainQuadA = olaNyqusitGainQuadA
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * mdvrRearFlipped[ff] * gainCompFreq25[ff];

                ComplexVector fdafsubbandfa = new ComplexVector(256);

                for (Int32 k = 0; k < nTaps; ++k)
                {
                    fdafsubbandfa[k * 8] = paddedfdafdir[k, ff];
                }

                fft.Run(fdafsubbandfa);
                fdafsubbandfa.CircularShift(ff * myScale);

                wolaNyqusitGainDir = wolaNyqusitGainDir
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * fdafsubbandfa * gainCompFreq25[ff];

                syntheticWola.CircularShift(myScale);
            }

            // The off gain sums the two beam-weighted window sums times their path spectra, then
            // applies the same 8 and 32 divisions as the model sum.
            ComplexVector olaNyqusitGainComb = (olaNyqusitGainOmni * omniResponseCentered + olaNyqusitGainQuadA * dirResponseCentered) / 8.0 / 32.0;

            ComplexVector bulkDelayVector = new ComplexVector(256);
            bulkDelayVector[(Int32)bulkDelay] = new Complex(1.0, 0.0);

            fft.Run(bulkDelayVector);

            wolaNyqusitGainDir = wolaNyqusitGainDir * bulkDelayVector / 8.0 / 32.0;

            ComplexVector nyqGain = olaNyqusitGainComb - wolaNyqusitGainDir;

            // nyqGainDB holds the canceller-on result and nyqGainOffDB the canceller-off one. Both
            // use the negated-dB rule of the omni method.
            ComplexVector nyqGainDB = new ComplexVector(wolaNyqusitGainDir.Length);
            ComplexVector nyqGainOffDB = new ComplexVector(wolaNyqusitGainDir.Length);

            for (Int32 k = 0; k < wolaNyqusitGainDir.Length; ++k)
            {
                nyqGainDB[k] = -20.0 * Complex.Log10(Complex.Abs(nyqGain[k]));
                nyqGainOffDB[k] = -20.0 * Complex.Log10(Complex.Abs(olaNyqusitGainComb[k]));
            }

            nyqGainOffDB += wolaScaleDb;
            nyqGainDB += wolaScaleDb;

            nyqGainOffDB.Resize(129);
            CalculateMaxStableGainPostProcess(
                  msgDb: (DoubleVector)nyqGainOffDB,
                  freq25: out freq25,
                  freq120: out freq120,
                  msgSmoothed25: out msgHfDirFbcoffSmoothed25,
                  msgSmoothed120: out msgHfDirFbcoffSmoothed120);

            nyqGainDB.Resize(129);
            CalculateMaxStableGainPostProcess(
                msgDb: (DoubleVector)nyqGainDB,
                freq25: out freq25,
                freq120: out freq120,
                msgSmoothed25: out msgHfDirFbconSmoothed25,
                msgSmoothed120: out msgHfDirFbconSmoothed120);
        }

        /// <summary>
        /// Computes directional max stable gain with the canceller off and on. It works like the
        /// omni method, but the feedback path is formed by a front beam on the omni impulse
        /// response plus a rear beam on the directional one, and every term carries per-band gain
        /// compensation. Unlike the high-frequency variant, it applies no low-band override. It
        /// writes 0 dB into gainComp[0] of the caller's vector and forces bin 0 of the front beam
        /// to 1 and of the rear beam to 0.
        /// </summary>
        public static void CalculateMaxStableGainDirectional(
                                   DoubleVector omniImpulseResponse,
                                   DoubleVector directionalImpulseResponse,
                                   UInt32 bulkDelay,
                                   Double beta,
                                   ComplexMatrix fdafDirectional,
                                   ComplexVector steeringVector,
                                   ComplexVector mdvrFront,
                                   ComplexVector mdvrRear,
                                   DoubleVector gainComp,
                                   Double wolaScaleDb,
                                   Int32 nTaps,
                                   out DoubleVector freq25,
                                   out DoubleVector freq120,
                                   out DoubleVector msgDirFbcoffSmoothed120,
                                   out DoubleVector msgDirFbconSmoothed120,
                                   out DoubleVector msgDirFbcoffSmoothed25,
                                   out DoubleVector msgDirFbconSmoothed25)
        {
            int M = (fdafDirectional.ColumnCount - 1) * 2;

            freq25 = null;
            freq120 = null;

            Complex one = new Complex(1.0, 0.0);
            Complex zero = new Complex(0.0, 0.0);

            Double zeroDb = 0.0;

            // The caller's vector is changed in place, so after the call its first entry is 0 dB.
            gainComp[0] = zeroDb;

            ComplexVector mdvrFrontFlipped = (ComplexVector)mdvrFront.Clone();
            mdvrFrontFlipped.Resize((mdvrFront.Length - 1) * 2);
            // Bin 0 is set to exactly one, replacing whatever the caller supplied there.
            mdvrFrontFlipped[0] = one;

            for (Int32 k = 1; k < mdvrFrontFlipped.Length / 2; ++k)
            {
                mdvrFrontFlipped[mdvrFrontFlipped.Length - k] = Complex.Conjugate(mdvrFrontFlipped[k]);
            }

            // double the length of the rear beam
            ComplexVector mdvrRearFlipped = (ComplexVector)mdvrRear.Clone();
            mdvrRearFlipped.Resize((mdvrRear.Length - 1) * 2);
            // Bin 0 of the rear beam is zeroed, so the lowest bin's off term comes from the front
            // beam alone.
            mdvrRearFlipped[0] = zero;

            for (Int32 k = 1; k < mdvrRearFlipped.Length / 2; ++k)
            {
                mdvrRearFlipped[mdvrRearFlipped.Length - k] = Complex.Conjugate(mdvrRearFlipped[k]);
            }

            // Builds the same two-sided linear gain as the high-frequency variant, from the
            // modified gainComp, so bin 0 has weight 1.
            DoubleVector gainCompFreq25 = new DoubleVector(gainComp.Length * 2);

            for (Int32 k = 0; k < gainComp.Length; ++k)
            {
                gainCompFreq25[k] = Math.Pow(10.0, gainComp[k] / 20.0);
            }

            gainCompFreq25[gainComp.Length] = 0.0;

            for (Int32 k = 1; k < gainComp.Length; ++k)
            {
                gainCompFreq25[gainCompFreq25.Length - k] = gainCompFreq25[k];
            }

            DoubleVector analysisWindow = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion2.Data.AnalysisWindow.txt");
            DoubleVector synthesisWindow = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion2.Data.SynthesisWindow.txt");

            FourierTransform fft = new FourierTransform();
            fft.Initialize(256);

            ComplexVector omniResponseCentered = (ComplexVector)omniImpulseResponse;
            omniResponseCentered.Resize(256);

            ComplexVector dirResponseCentered = (ComplexVector)directionalImpulseResponse;
            dirResponseCentered.Resize(256);

            ComplexVector analysisWindowCentered = (ComplexVector)analysisWindow;
            analysisWindowCentered.Resize(256);

            ComplexVector synthesisWindowCentered = (ComplexVector)synthesisWindow;
            synthesisWindowCentered.Resize(256);

            fft.Run(omniResponseCentered);
            fft.Run(dirResponseCentered);
            fft.Run(analysisWindowCentered);
            fft.Run(synthesisWindowCentered);

            ComplexVector syntheticWola = analysisWindowCentered * synthesisWindowCentered;

            Int32 myScale = 256 / M;

            ComplexVector olaNyqusitGainOmni = new ComplexVector(256);
            ComplexVector olaNyqusitGainQuadA = new ComplexVector(256);
            ComplexVector wolaNyqusitGainDir = new ComplexVector(256);

            ComplexMatrix paddedfdafdir = new ComplexMatrix(nTaps, M);

            for (Int32 k = 0; k < nTaps; ++k)
            {
                for (Int32 ff = 0; ff < M / 2 + 1; ++ff)
                {
                    paddedfdafdir[k, ff] = fdafDirectional[k, ff];
                }

                for (Int32 ff = 1; ff < M / 2; ++ff)
                {
                    paddedfdafdir[k, M - ff] = Complex.Conjugate(fdafDirectional[k, ff]);
                }
            }

            TalnomexDebug.Write(paddedfdafdir, "CalculateMaxStableGainDirectional_filterCoef");

            for (Int32 ff = 0; ff < M / 2; ++ff)
            {
                olaNyqusitGainOmni = olaNyqusitGainOmni
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * mdvrFrontFlipped[ff] * gainCompFreq25[ff];

                olaNyqusitGainQuadA = olaNyqusitGainQuadA
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * mdvrRearFlipped[ff] * gainCompFreq25[ff];

                ComplexVector fdafsubbandfa = new ComplexVector(256);

                for (Int32 k = 0; k < nTaps; ++k)
                {
                    fdafsubbandfa[k * 8] = paddedfdafdir[k, ff];
                }

                fft.Run(fdafsubbandfa);
                fdafsubbandfa.CircularShift(ff * myScale);

                wolaNyqusitGainDir = wolaNyqusitGainDir
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * fdafsubbandfa * gainCompFreq25[ff];

                syntheticWola.CircularShift(myScale);
            }

            syntheticWola.CircularShift(myScale);

            for (Int32 ff = M / 2 + 1; ff < M; ++ff)
            {
                olaNyqusitGainOmni = olaNyqusitGainOmni
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * mdvrFrontFlipped[ff] * gainCompFreq25[ff];

                olaNyqusitGainQuadA = olaNyqusitGainQuadA
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * mdvrRearFlipped[ff] * gainCompFreq25[ff];

                ComplexVector fdafsubbandfa = new ComplexVector(256);

                for (Int32 k = 0; k < nTaps; ++k)
                {
                    fdafsubbandfa[k * 8] = paddedfdafdir[k, ff];
                }

                fft.Run(fdafsubbandfa);
                fdafsubbandfa.CircularShift(ff * myScale);

                wolaNyqusitGainDir = wolaNyqusitGainDir
                    + Math.Pow(-1.0, ff) * syntheticWola
                    * fdafsubbandfa * gainCompFreq25[ff];

                syntheticWola.CircularShift(myScale);
            }

            ComplexVector olaNyqusitGainComb = (olaNyqusitGainOmni * omniResponseCentered + olaNyqusitGainQuadA * dirResponseCentered) / 8.0 / 32.0;

            ComplexVector bulkDelayVector = new ComplexVector(256);
            bulkDelayVector[(Int32)bulkDelay] = new Complex(1.0, 0.0);

            fft.Run(bulkDelayVector);

            wolaNyqusitGainDir = wolaNyqusitGainDir * bulkDelayVector / 8.0 / 32.0;

            ComplexVector nyqGain = olaNyqusitGainComb - wolaNyqusitGainDir;

            ComplexVector nyqGainDB = new ComplexVector(wolaNyqusitGainDir.Length);
            ComplexVector nyqGainOffDB = new ComplexVector(wolaNyqusitGainDir.Length);

            for (Int32 k = 0; k < wolaNyqusitGainDir.Length; ++k)
            {
                nyqGainDB[k] = -20.0 * Complex.Log10(Complex.Abs(nyqGain[k]));
                nyqGainOffDB[k] = -20.0 * Complex.Log10(Complex.Abs(olaNyqusitGainComb[k]));
            }

            nyqGainOffDB += wolaScaleDb;
            nyqGainDB += wolaScaleDb;

            nyqGainOffDB.Resize(129);
            CalculateMaxStableGainPostProcess(
                  msgDb: (DoubleVector)nyqGainOffDB,
                  freq25: out freq25,
                  freq120: out freq120,
                  msgSmoothed25: out msgDirFbcoffSmoothed25,
                  msgSmoothed120: out msgDirFbcoffSmoothed120);

            nyqGainDB.Resize(129);
            CalculateMaxStableGainPostProcess(
                msgDb: (DoubleVector)nyqGainDB,
                freq25: out freq25,
                freq120: out freq120,
                msgSmoothed25: out msgDirFbconSmoothed25,
                msgSmoothed120: out msgDirFbconSmoothed120);
        }

        /// <summary>
        /// Averages the per-bin gain increase from canceller off to on, leaving out the first two
        /// bins and the last one. msgTalnomexOn must be at least as long as msgTalnomexOff. With
        /// Length 25 the sum runs over bins 2..23. A Length of 3 gives 0/0, which is NaN.
        /// </summary>
        public static Double CalculateOverallMsgImprovement(
                                        DoubleVector msgTalnomexOff,
                                        DoubleVector msgTalnomexOn)
        {
            Double improvement = 0.0;

            for (Int32 n = 2; n < msgTalnomexOff.Length - 1; ++n)
            {
                improvement = improvement + msgTalnomexOn[n] - msgTalnomexOff[n];
            }

            // The sum covers Length - 3 bins, so it is divided by that count. Example: a sum of
            // 46 with 25 bins gives 46/22, about 2.09.
            improvement = improvement / (msgTalnomexOff.Length - 3);

            return improvement;
        }

        // Goal: to extract compressed historgram with center frequencies in mecoCenterFreqs from Nyqust grid frequencies
        private static void CalculateMaxStableGainPostProcess(
            DoubleVector msgDb,
            out DoubleVector freq25,
            out DoubleVector freq120,
            out DoubleVector msgSmoothed25,
            out DoubleVector msgSmoothed120)
        {
            // Reduces a 129-bin dB curve to 25 band values and then to 120 interpolated points.
            // The 25 values are minimums over bin groups: 17 groups of 4 bins covering 0..67, 7
            // groups of 8 bins covering 68..123, and the last four bins for entry 24. Taking the
            // minimum keeps the lowest value in each band. freq25 is a copy of the grid, so
            // callers may change it freely.
            DoubleVector mecoCenterFreqs = Talnomex.CalculateMecoCenterFrequencies(24);
            freq25 = (DoubleVector)mecoCenterFreqs.Clone();

            msgSmoothed25 = new DoubleVector(25);

            for (Int32 k = 0; k < 17; ++k)
            {
                msgSmoothed25[k] = GetMin(msgDb, k * 4, k * 4 + 4 - 1);
            }

            for (Int32 k = 17; k < 24; ++k)
            {
                msgSmoothed25[k] = GetMin(msgDb, 68 + (k - 17) * 8, 68 + (k - 17) * 8 + 8 - 1);
            }

            msgSmoothed25[24] = GetMin(msgDb, msgDb.Length - 4, msgDb.Length - 1);

            TalnomexDebug.Write(msgSmoothed25, "CalculateMaxStableGainPostProcess.msgSmoothed25");

            // Five points are placed in each of the 24 gaps between grid edges, at 1/5 to 5/5 of
            // the gap, so the last point of each gap equals its upper edge. Example: the gap
            // 156.25 to 468.75 gives 218.75, 281.25, 343.75, 406.25 and 468.75.
            DoubleVector interMsgFreq = new DoubleVector(120);

            for (Int32 k = 0; k < 24; ++k)
            {
                for (Int32 kk = 0; kk < 5; ++kk)
                {
                    interMsgFreq[k * 5 + kk] = mecoCenterFreqs[k] + (kk + 1) * (mecoCenterFreqs[k + 1] - mecoCenterFreqs[k]) / 5.0;
                }
            }

            TalnomexDebug.Write(interMsgFreq, "CalculateMaxStableGainPostProcess.interMsgFreq");

            freq120 = (DoubleVector)interMsgFreq.Clone();
            msgSmoothed120 = new DoubleVector(120);
         
            for (Int32 k = 0; k < 24; ++k)
            {
                Double lowerBound = mecoCenterFreqs[k];
                Double upperBound = mecoCenterFreqs[k + 1];

                Double leftVal = msgSmoothed25[k];
                Double rightVal = msgSmoothed25[k + 1];

                for (Int32 kk = 0; kk < 5; ++kk)
                {
                    Double mm = 8.0;
                    // pp is the point's position relative to the gap centre, measured in gap
                    // widths; for the five points it is -0.3, -0.1, 0.1, 0.3 and 0.5. A logistic
                    // with slope 8 turns these into weights of about 0.083, 0.31, 0.69, 0.92 and
                    // 0.98. Example: left 10 and right 20 give 10.8 for the first point and 19.8
                    // for the last, so the curve never quite reaches the right band value.
                    Double pp = (interMsgFreq[k * 5 + kk] - 0.5 * (upperBound + lowerBound)) / (upperBound - lowerBound);
                    Double weight = 1.0 / (1.0 + Math.Exp(-mm * pp));

                    Double interp = weight * rightVal + (1.0 - weight) * leftVal;

                    msgSmoothed120[k * 5 + kk] = interp;
                }
            }
        }

        /// <summary>
        /// Lengthens a gain vector by repeating entries. Entry 0 is kept once, entries
        /// 1..(desiredLength - Length) are each written twice, and the rest are written once.
        /// Example: going from 17 entries to 25 doubles entries 1..8 (16 slots) and copies 9..16
        /// once, giving 1 + 16 + 8 = 25. desiredLength must exceed the input length, which is
        /// checked below, and may be at most twice the length minus one for the reads to stay in
        /// range.
        /// </summary>
        private static DoubleVector AdjustGainCompenstationLength(DoubleVector gainComp, Int32 desiredLength = 25)
        {
            // Casting to Object forces a reference comparison, so any == overload on DoubleVector
            // is bypassed.
            if ((Object)gainComp == null)
            {
                throw new ArgumentNullException(nameof(gainComp));
            }
            if (desiredLength <= gainComp.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(desiredLength), "The desired length shouold be greater than the length of the input gain compenstation vector.");
            }

            DoubleVector adjustedGainComp = new DoubleVector(desiredLength);

            Int32 index = 0;
            adjustedGainComp[index++] = gainComp[0];

            for (Int32 k = 1; k < desiredLength - gainComp.Length + 1; ++k)
            {
                adjustedGainComp[index++] = gainComp[k];
                adjustedGainComp[index++] = gainComp[k];
            }

            for (Int32 k = desiredLength - gainComp.Length + 1; k < gainComp.Length; ++k)
            {
                adjustedGainComp[index++] = gainComp[k];
            }

            return adjustedGainComp;
        }

        /// <summary>
        /// Takes the minimum over the inclusive range start..end. The nullable stays null until the
        /// first element is read, so an empty range (start &gt; end) returns 0.0.
        /// </summary>
        private static Double GetMin(DoubleVector vector, Int32 start, Int32 end)
        {
            Double? retVal = null;

            for (Int32 k = start; k <= end; ++k)
            {
                retVal = retVal == null ? vector[k] : Math.Min(retVal.Value, vector[k]);
            }

            return retVal == null ? 0.0 : retVal.Value;
        }

        /// <summary>
        /// Fills start, start + step, and so on up to end, with the length fixed beforehand as (end
        /// - start) / step + 1, truncated. For example, 0, 0.5 and 2 give five values, 0 through 2.
        /// </summary>
        private static DoubleVector CreateVectorByStep(Double start, Double step, Double end)
        {
            DoubleVector tmp = new DoubleVector((Int32)((end - start) / step + 1));
            Int32 index = 0;

            for (Double x = start; x <= end; x = x + step)
            {
                tmp[index++] = x;
            }

            return tmp;
        }

        /// <summary>
        /// Designs per-band filter coefficients for 17 one-sided bands. Omni coefficients come from
        /// the front impulse response alone, and directional ones from the front and rear responses
        /// combined through that band's beam weights. For each band and tap, the path spectrum is
        /// multiplied by the window power, the bulk-delay phase and the tap's phase, summed over
        /// 256 bins, and the resulting vector is multiplied by a fixed matrix loaded from
        /// resources. After each band the spectra are rotated by -8 bins so the next band reads its
        /// own region, and bands 0, 1 and 16 are zeroed at the end.
        /// </summary>
        public static void CalculateSubbandCoefficients(
                           DoubleVector frontOmniImpulseResponse,
                           DoubleVector rearOmniImpulseResponse,
                           UInt32 bulkDelay,
                           Int32 nTaps,
                           ComplexVector mvdrFront,
                           ComplexVector mvdrRear,
                           out ComplexMatrix omniFilterCoef,
                           out ComplexMatrix dirFilterCoef)
        {
            Complex j = new Complex(0.0, 1.0);

            // frequency vector for the FIR filter response
            DoubleVector omegaNyq = new DoubleVector(256);

            for (Int32 k = 0; k < 256; ++k)
            {
                // Bin k maps to k*2π/256 radians per sample, so bin 64 is π/2.
                omegaNyq[k] = (Double)k * 2.0 * Math.PI / 256.0;
            }

            ComplexVector bulkDelayMask = new ComplexVector(256);

            for (Int32 k = 0; k < 256; ++k)
            {
                // e^{j·bulkDelay·ω} gives the phase of the bulk delay on each bin; with bulkDelay
                // 0, every entry is 1.
                bulkDelayMask[k] = Complex.Exp(j * bulkDelay * omegaNyq[k]);
            }

            DoubleVector analysisWindow = VectorInputOutput.LoadDoubleVectorFromResource("CYNORIA.FenleRel.TalnomexVersion2.Data.AnalysisWindow.txt");
            
            FourierTransform fft = new FourierTransform();

            fft.Initialize(256);

            ComplexVector analysisWindowCentered = (ComplexVector)analysisWindow;
            analysisWindowCentered.Resize(256);

            fft.Run(analysisWindowCentered);

            ComplexVector omniResponseCentered = (ComplexVector)frontOmniImpulseResponse;
            omniResponseCentered.Resize(256);

            fft.Run(omniResponseCentered);

            ComplexVector dirResponseCentered = (ComplexVector)rearOmniImpulseResponse;
            dirResponseCentered.Resize(256);

            fft.Run(dirResponseCentered);
            
            // aInverse is loaded on each call. Its product with fb must yield at least nTaps
            // values, since that many are read.
            DoubleMatrix aInverse = MatrixInputOutput.LoadDoubleMatrixFromResource("CYNORIA.FenleRel.TalnomexVersion2.Data.aInverse.txt");
            
            omniFilterCoef = new ComplexMatrix(nTaps, 17);
            dirFilterCoef = new ComplexMatrix(nTaps, 17);

            for (Int32 br = 0; br < 17; ++br)
            {
                // The directional target for band br mixes the two path spectra using that band's
                // front and rear weights, so both beam vectors need 17 entries.
                ComplexVector fa = omniResponseCentered * mvdrFront[br] + dirResponseCentered * mvdrRear[br];
                ComplexVector fb = new ComplexVector(nTaps);

                for (Int32 mu = 0; mu < nTaps; ++mu)
                {
                    for (Int32 u = 0; u < 256; ++u)
                    {
                        // Tap mu's value is the sum over bins of the window power |A(u)|², the
                        // path spectrum, the bulk-delay phase and a phase of 8*mu samples. The
                        // taps are therefore spaced 8 samples apart, as in the max-stable-gain
                        // methods.
                        fb[mu] = fb[mu] + analysisWindowCentered[u] * Complex.Conjugate(analysisWindowCentered[u]) * omniResponseCentered[u] * bulkDelayMask[u] * Complex.Exp(j * 8 * mu * omegaNyq[u]);
                    }
                }

                ComplexVector omniVector = ComplexMatrix.DotProduct((ComplexMatrix)aInverse, fb);

                for (Int32 k = 0; k < omniFilterCoef.RowCount; ++k)
                {
                    omniFilterCoef[k, br] = omniVector[k];
                }
    
                // fb is built by adding into its entries, so it has to be cleared before the
                // directional pass reuses it.
                fb.Set(new Complex(0.0, 0.0));

                for (Int32 mu = 0; mu < nTaps; ++mu)
                {
                    for (Int32 u = 0; u < 256; ++u)
                    {
                        fb[mu] = fb[mu] + analysisWindowCentered[u] * Complex.Conjugate(analysisWindowCentered[u]) * fa[u] * bulkDelayMask[u] * Complex.Exp(j * 8 * mu * omegaNyq[u]);
                    }
                }

                ComplexVector dirVector = ComplexMatrix.DotProduct((ComplexMatrix)aInverse, fb);

                for (Int32 k = 0; k < dirFilterCoef.RowCount; ++k)
                {
                    dirFilterCoef[k, br] = dirVector[k];
                }

                // Rotating the two spectra and the delay mask by -8 bins moves band br + 1's
                // region into place for the next pass, while the window spectrum stays put. The 8
                // bins per band equal 256 / 32.
                omniResponseCentered.CircularShift(-8);
                dirResponseCentered.CircularShift(-8);
                bulkDelayMask.CircularShift(-8);
            }

            // Bands 0, 1 and 16 end up with all-zero coefficients in both matrices, whatever the
            // design loop produced for them.
            for (Int32 mu = 0; mu < nTaps; ++mu)
            {
                omniFilterCoef[mu, 0] = new Complex(0.0, 0.0);
                omniFilterCoef[mu, 1] = new Complex(0.0, 0.0);
                omniFilterCoef[mu, 16] = new Complex(0.0, 0.0);

                dirFilterCoef[mu, 0] = new Complex(0.0, 0.0);
                dirFilterCoef[mu, 1] = new Complex(0.0, 0.0);
                dirFilterCoef[mu, 16] = new Complex(0.0, 0.0);
            }
        }

        /// <summary>
        /// Sums the volume setting (added to every entry), the three gain vectors and a fixed
        /// -0.6747 offset, so the three vectors must have equal length. frequencies is the 25-point
        /// edge grid from CalculateMecoCenterFrequencies(24); it is returned alongside and plays no
        /// part in the sum.
        /// </summary>
        public static void CalculateDigitalGain(
                                   Int32 volumeControl,
                                   DoubleVector expGain,
                                   DoubleVector productionGainAdjust,
                                   DoubleVector fogShaping,
                                   out DoubleVector digitalGain,
                                   out DoubleVector frequencies)
        {
            frequencies = Talnomex.CalculateMecoCenterFrequencies(24);

            digitalGain = volumeControl + expGain + productionGainAdjust 
                + fogShaping + (-0.6747);
        }

        /// <summary>
        /// Builds mecoChannelCount band centres plus a closing edge of 10000. A fine run starts at
        /// 156.25 in steps of 312.5, and a coarse run starts at (C - 15) * 625 in steps of 625 up
        /// to 9375. With C = 24, the fine run ends at 156.25 + 8 * 625 = 5156.25 and yields 17
        /// values, the coarse run gives 5625 to 9375 (7 values), and entry 24 is 10000. The steps
        /// are 4 and 8 times 20000/256, matching the 4-bin and 8-bin groups of the post-process.
        /// </summary>
        public static DoubleVector CalculateMecoCenterFrequencies(Int32 mecoChannelCount)
        {
            DoubleVector vector = new DoubleVector(mecoChannelCount + 1);

            Double step = 312.5;
            Double end = 156.25 + (mecoChannelCount - 16) * 20000.0 / 2 / 16;
            Double start = 156.25;
            Int32 index = 0;

            // The index bound stops both runs at mecoChannelCount entries, which leaves the final
            // slot for the closing edge.
            while (start <= end && index < mecoChannelCount)
            {
                vector[index++] = start;
                start = start + step; 
            }

            start = (mecoChannelCount - 16 + 1) * 20000.0 / 2 / 16;
            step = 625;
            end = 9375;
            
            while (start <= end && index < mecoChannelCount)
            {
                vector[index++] = start;
                start = start + step;
            }

            // The closing edge gives the post-process an upper neighbour for the last band when it
            // interpolates.
            vector[mecoChannelCount] = 10000.0;

            TalnomexDebug.Write(vector, "mecoCenterFrequencies");

            return vector;
        }

        /// <summary>
        /// Applies the same meco rule without the closing edge, and also builds a 16-entry grid:
        /// 156.25 followed by 625 to 9375 in steps of 625 (15 values). With mecoChannelCount = 16,
        /// the meco run gives 156.25 and then 625..9375, matching the 16-entry grid exactly.
        /// </summary>
        public static void CalculateCenterFrequencies(Int32 mecoChannelCount, out DoubleVector wolaCenterFrequencies, out DoubleVector mecoCenterFrequencies)
        {
            wolaCenterFrequencies = new DoubleVector(16);
            mecoCenterFrequencies = new DoubleVector(mecoChannelCount);

            wolaCenterFrequencies[0] = 156.25;

            Double end = 9375;
            Double step = 625;
            Double start = 625;
            Int32 i = 1;

            while (start <= end && i < wolaCenterFrequencies.Length)
            {
                wolaCenterFrequencies[i++] = start;
                start = start + step;
            }

            Double a = 156.25;
            Double b = 20000.0 / 2 / 16; 
            Double c = a + (mecoChannelCount - 16) * b;
            i = 0;

            start = a;
            step = 312.5;
            end = c;

            while (start <= end && i < mecoCenterFrequencies.Length)
            {
                mecoCenterFrequencies[i++] = start;
                start = start + step;
            }

            start = (mecoChannelCount - 16 + 1) * 20000.0 / 2 / 16;
            step = 625;
            end = 9375;

            while (start <= end && i < mecoCenterFrequencies.Length)
            {
                mecoCenterFrequencies[i++] = start;
                start = start + step;
            }
        }

        /// <summary>
        /// Rounds the real and imaginary parts separately. The default AwayFromZero turns 2.5 into
        /// 3 at zero decimals, where Math.Round's own default would give 2.
        /// </summary>
        public static Complex ComplexRound(Complex a, Int32 decimals, MidpointRounding mode = MidpointRounding.AwayFromZero)
        {
            return new Complex(Math.Round(a.Real, decimals, mode), Math.Round(a.Imaginary, decimals, mode));
        }

        /// <summary>
        /// Stretches an 18-entry vector to length. Entries 0..4 are kept, each of entries
        /// 5..(length - 14) is written twice, and the rest are copied once. Example for length 24:
        /// slots 5..16 get entries 5,5,6,6,...,10,10 and slots 17..23 get entries 11..17. The
        /// reference is replaced by a new vector, so the caller's original is not modified.
        /// </summary>
        public static void AdjustChannelLength(Int32 length, ref DoubleVector vector)
        {
            DoubleVector tmp = new DoubleVector(length);
            Int32 jj;
            
            for (Int32 ii = 0; ii < 5; ++ii)
            {
                tmp[ii] = vector[ii];
            }

            jj = 4;

            for (Int32 ii = 5; ii < 5 + (length - 18) * 2; ++ii)
            {
                // jj starts at 4 and steps up only on odd ii, so ii = 5 and 6 read entry 5, and ii
                // = 7 and 8 read entry 6.
                jj = jj + (ii % 2);
                tmp[ii] = vector[jj];
            }

            for (Int32 ii = 5 + (length - 18) * 2; ii < length; ++ii)
            {
                // Past the doubled part, the source index lags by the number of extra entries,
                // length - 18, so the last slot reads entry 17.
                tmp[ii] = vector[ii - (length - 18)];
            }

            vector = tmp;
        }
    }
}
