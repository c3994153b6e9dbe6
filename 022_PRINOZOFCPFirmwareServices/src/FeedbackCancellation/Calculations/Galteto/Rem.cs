/*
 * Turns a measured stimulus and microphone recording into a real-ear response in dB on a
 * caller-supplied frequency grid. It can then check that response against lower and upper
 * tolerance curves and subtracts a 2 cc coupler response from it to give the RECD. The
 * constructors run the three public steps in that order and pass one status flag through them. The
 * response step sets the flag from its own input check, while the tolerance and RECD steps only
 * AND into it, so a failed step skips the later ones and leaves their ref outputs as the caller
 * passed them. The response comes from an FFT-based deconvolution, optional third-octave smoothing
 * on the FFT grid, interpolation onto the requested frequencies and flattening outside 200–7900
 * Hz.
 */
using System;
using PRINOZO.Common.EAModel.SharedCalculations;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto
{
    /// <summary>
    /// Has no instance fields: every method works only on its arguments, so a constructor call is
    /// just a way to run the whole chain once.
    /// </summary>
    public class Rem
    {
        /// <summary>
        /// Serves two purposes: it scales the deconvolution's regularisation term to 1e-8 of the
        /// peak stimulus power (80 dB below it), and it nudges third-octave band edges outward so
        /// each bin falls inside its own band.
        /// </summary>
        private const float LC_EPS = 1.0e-8f;
        /// <summary>
        /// Output bins below LC_FREQ_MIN_HZ or above LC_FREQ_MAX_HZ are not taken from the
        /// interpolation but copied from the nearest bin inside this range.
        /// </summary>
        private const float LC_FREQ_MIN_HZ = 200.0f;
        private const float LC_FREQ_MAX_HZ = 7900.0f;        
        /// <summary>
        /// Used by the CalculateRealEarResponse overload that has no thirdOctaveAveraging argument,
        /// so that overload smooths.
        /// </summary>
        private const bool LC_DEFAULT_THIRD_OCTAVE_AVERAGING = true;
        /// <summary>
        /// Required length of the real-ear response, both tolerance curves and the coupler
        /// response; the response takes its length from freqHzIn, so a grid of any other length
        /// fails CheckTolerance and CalculateRECD.
        /// </summary>
        public const uint NUMBER_OF_BIN = 81;
        /// <summary>
        /// Required length of the stimulus and the averaged microphone response; 160 samples lead
        /// to a 256-point FFT with 129 spectrum bins.
        /// </summary>
        public const uint NUMBER_OF_SAMPLES = 160;

        #region Constructors
        public Rem()
        {
        }

 
        /// <summary>
        /// Runs the full chain with third-octave averaging on. The statusOut value passed in is
        /// ignored because the first step overwrites it; after a failed step, realEarResponsedBOut
        /// and recddBOut keep whatever arrays the caller supplied.
        /// </summary>
        public Rem(double[] twoCCcouplerResponsedBIn,

            double[] freqHzIn,
            double[] stimulusIn,
            double[] averageMicrophoneResponseIn,
            double sampleFrequencyHzIn,
            double[] lowerToleranceValuedBIn,
            double[] upperToleranceValuedBIn,

            bool toleranceCheckIn,

            ref double[] realEarResponsedBOut,
            ref double[] recddBOut,
            ref bool statusOut)
        {
            CalculateRealEarResponse(stimulusIn, freqHzIn, averageMicrophoneResponseIn, sampleFrequencyHzIn, ref realEarResponsedBOut, ref statusOut);
            // Tolerance runs before RECD, so a response outside its band (with toleranceCheckIn
            // true) clears status and no RECD is produced.
            CheckTolerance(realEarResponsedBOut, lowerToleranceValuedBIn, upperToleranceValuedBIn, toleranceCheckIn, ref statusOut);
            CalculateRECD(realEarResponsedBOut, twoCCcouplerResponsedBIn, ref recddBOut, ref statusOut);
        }

        /// <summary>
        /// Same chain as the other constructor, except the caller chooses whether third-octave
        /// averaging is applied.
        /// </summary>
        public Rem(double[] twoCCcouplerResponsedBIn,

            double[] freqHzIn,
            double[] stimulusIn,
            double[] averageMicrophoneResponseIn,
            double sampleFrequencyHzIn,
            double[] lowerToleranceValuedBIn,
            double[] upperToleranceValuedBIn,

            bool toleranceCheckIn,

            bool thirdOctaveAveraging,

            ref double[] realEarResponsedBOut,
            ref double[] recddBOut,
            ref bool statusOut)
        {
            CalculateRealEarResponse(stimulusIn, freqHzIn, averageMicrophoneResponseIn, sampleFrequencyHzIn, thirdOctaveAveraging, 
                                     ref realEarResponsedBOut, ref statusOut);
            CheckTolerance(realEarResponsedBOut, lowerToleranceValuedBIn, upperToleranceValuedBIn, toleranceCheckIn, ref statusOut);
            CalculateRECD(realEarResponsedBOut, twoCCcouplerResponsedBIn, ref recddBOut, ref statusOut);
        }
        #endregion


        #region PublicMethods
        /// <summary>
        /// Calculates real ear response.
        /// </summary>
        /// <remarks>
        /// This method computes the real ear response from the stimulus and the average 
        /// microphone response.
        /// <param name="stimulusIn">                 [double[N]] Stimulus. This is the measured signal in 2 cc coupler without 
        ///                                                      hearing aid.</param>
        /// <param name="freqHzIn">                   [double[N]] Frequency vector.</param>
        /// <param name="averageMicrophoneResponseIn">[double[N]] Average microphone response. This is the measured response of the 
        ///                                                      system.</param>
        /// <param name="fSampleFrequencyIn">         [double] Sample frequency.</param>
        /// <param name="realEarResponsedBOut">       [double[N]] Real ear response.</param>
        /// <param name="status">                     [bool] Status. TRUE for success, FALSE for otherwise.</param>
        /// </remarks>
        public void CalculateRealEarResponse(double[] stimulusIn,
                                             double[] freqHzIn,
                                             double[] averageMicrophoneResponseIn,
                                             double fSampleFrequencyIn,
                                             ref double[] realEarResponsedBOut,
                                             ref bool status)
        {
            LF_CheckInputAndCalculateRealEarResponse(stimulusIn, freqHzIn, averageMicrophoneResponseIn, fSampleFrequencyIn, 
                                                     LC_DEFAULT_THIRD_OCTAVE_AVERAGING, ref realEarResponsedBOut, ref status);
        }


        /// <summary>
        /// Calculates real ear response.
        /// </summary>
        /// <remarks>
        /// This method computes the real ear response from the stimulus and the average 
        /// microphone response.
        /// <param name="stimulusIn">                 [double[N]] Stimulus. This is the measured signal in 2 cc coupler without 
        ///                                                      hearing aid.</param>
        /// <param name="freqHzIn">                   [double[N]] Frequency vector.</param>
        /// <param name="averageMicrophoneResponseIn">[double[N]] Average microphone response. This is the measured response of the 
        ///                                                      system.</param>
        /// <param name="fSampleFrequencyIn">         [double] Sample frequency.</param>
        /// <param name="thirdOctaveAveraging">       [bool] Enable / Disable third octave averaging (FALSE to disable).</param>
        /// <param name="realEarResponsedBOut">       [double[N]] Real ear response.</param>
        /// <param name="status">                     [bool] Status. TRUE for success, FALSE for otherwise. </param>
        /// </remarks>
        public void CalculateRealEarResponse(double[] stimulusIn,
                                             double[] freqHzIn,
                                             double[] averageMicrophoneResponseIn,
                                             double fSampleFrequencyIn,
                                             bool thirdOctaveAveraging,
                                             ref double[] realEarResponsedBOut,
                                             ref bool status)
        {
            LF_CheckInputAndCalculateRealEarResponse(stimulusIn, freqHzIn, averageMicrophoneResponseIn, fSampleFrequencyIn, thirdOctaveAveraging,
                                                     ref realEarResponsedBOut, ref status);
        }

        /// <summary>
        /// Validates lengths and, when toleranceCheckIn is true, requires every bin of the response
        /// to lie between the two curves. It can only clear status: a false status on entry is
        /// kept, and because of the short-circuit &amp;&amp; the arrays are not even inspected
        /// then.
        /// </summary>
        public static void CheckTolerance(double[] realEarResponsedBIn,
                                          double[] lowerToleranceValuedBIn,
                                          double[] upperToleranceValuedBIn,

                                          bool toleranceCheckIn,

                                          ref bool status)
        {            
            status = status && LF_CheckToleranceInputs(realEarResponsedBIn, lowerToleranceValuedBIn, upperToleranceValuedBIn);

            if (status == true)
            {
                Vecfun realEarResponsedB = new Vecfun((uint)realEarResponsedBIn.Length, realEarResponsedBIn);
                Vecfun lowerToleranceValuedB = new Vecfun((uint)lowerToleranceValuedBIn.Length, lowerToleranceValuedBIn);
                Vecfun upperToleranceValuedB = new Vecfun((uint)upperToleranceValuedBIn.Length, upperToleranceValuedBIn);

                LF_CheckTolerance(realEarResponsedB, lowerToleranceValuedB, upperToleranceValuedB, toleranceCheckIn, ref status);
            }            
        }

 
        /// <summary>
        /// Computes RECD per bin by subtracting the coupler response from the real-ear response,
        /// both in dB; for example, 70 dB and 62 dB give 8 dB. A false status on entry skips
        /// everything and leaves recdBOut as passed.
        /// </summary>
        public static void CalculateRECD(double[] realEarResponsedBIn, 
                                         double[] twoCCcouplerResponsedBIn,                                         
                                         ref double[] recdBOut,
                                         ref bool status)
        {
            status = status && LF_CheckCalculateRECDInputs(realEarResponsedBIn, twoCCcouplerResponsedBIn);

            if (status == true)
            {
                Vecfun realEarResponsedB = new Vecfun((uint)realEarResponsedBIn.Length, realEarResponsedBIn);
                Vecfun recdB = new Vecfun((uint)realEarResponsedBIn.Length);
                Vecfun twoCCcouplerResponsedB = new Vecfun((uint)twoCCcouplerResponsedBIn.Length, twoCCcouplerResponsedBIn);
                uint status_code = 0;

                LF_CalculateRECD(realEarResponsedB, twoCCcouplerResponsedB, status, ref recdB);

                // The output array is replaced rather than filled, so its length is that of the
                // response, 81 after the input check.
                recdBOut = new double[recdB.GetLength];
                recdB.DoubleGet(ref recdBOut, recdB.GetLength, 0, ref status_code);
            }
        }
        #endregion PublicMethods

        #region PrivateMethods

        #region Check Input
        /// <summary>
        /// Only the stimulus length (exactly NUMBER_OF_SAMPLES) and the microphone response length
        /// (equal to it) decide the result; for example, 160 and 160 pass, while 160 and 159 fail.
        /// </summary>
        private static bool LF_CheckRealEarResponseInputs(double[] stimulus,
                                                          double[] freqHz,
                                                          double[] averageMicrophoneResponse,
                                                          float fSampleFrequencyIn)
        {
            bool status = false;

            uint numberOfSamples = (uint)stimulus.Length;

            if ((numberOfSamples != Rem.NUMBER_OF_SAMPLES) ||
                (averageMicrophoneResponse.Length != numberOfSamples))
            {
                status = false;
            }
            else
            {
                status = true;
            }

            return(status);
        }

        /// <summary>
        /// Passes only when the response and both tolerance curves are each NUMBER_OF_BIN long.
        /// </summary>
        private static bool LF_CheckToleranceInputs(double[] realEarResponsedB,
                                                    double[] lowerToleranceValuedB,
                                                    double[] upperToleranceValuedB)
        {
            bool status = false;
 
            if ((realEarResponsedB.Length != lowerToleranceValuedB.Length) ||
                (realEarResponsedB.Length != upperToleranceValuedB.Length) ||
                (realEarResponsedB.Length != Rem.NUMBER_OF_BIN))
            {
                status = false;
            }
            else
            {
                status = true;
            }

            return (status); 
        }

        /// <summary>
        /// Passes only when the response and coupler arrays are both NUMBER_OF_BIN long.
        /// </summary>
        private static bool LF_CheckCalculateRECDInputs(double[] realEarResponsedBIn,
                                                        double[] twoCCcouplerResponsedBIn)
        {
            bool status = false;

            if ((realEarResponsedBIn.Length != twoCCcouplerResponsedBIn.Length) ||
                (realEarResponsedBIn.Length != Rem.NUMBER_OF_BIN))
            {
                status = false;
            }
            else
            {
                status = true;
            }

            return (status);
        }
        #endregion Check Input

        #region Call LF_CalculateRealEarResponse()
        /// <summary>
        /// Works on the FFT grid first and maps onto freqHz only at the end. Deconvolution gives a
        /// dB spectrum of blockSizeSample/2+1 bins, and fd holds their frequencies from 0 to half
        /// the sample rate. The optional averaging smooths that spectrum in place, and
        /// LF_Interpolate then writes into realResponsedB, which must already be sized to freqHz.
        /// </summary>
        private static void LF_CalculateRealEarResponse(Vecfun stimulus,
                                                        Vecfun freqHz,
                                                        Vecfun averageMicrophoneResponse,
                                                        float fSampleHz,
                                                        bool status,
                                                        bool thirdOctaveAveraging,
                                                        ref Vecfun realResponsedB)
        {
            if (status == true)
            {
                uint blockSizeSample = 2;
                uint paddedLength;

                // For 160 samples the block becomes 256, so paddedLength is 256/2+1 = 129, the
                // number of bins from 0 Hz to half the sample rate of a real 256-point FFT.
                LF_NextMultipleOfTwo(stimulus.GetLength, ref blockSizeSample);

                paddedLength = blockSizeSample / 2 + 1;

                Vecfun realEarResponseBlockFFTdB = new Vecfun(paddedLength);
                Vecfun fd = new Vecfun(paddedLength);

                LF_Deconvolve(stimulus, averageMicrophoneResponse, ref realEarResponseBlockFFTdB);

                // Bins of a 256-point FFT lie fs/256 apart, for example 62.5 Hz at a 16000 Hz
                // sample rate, and fd has to line up with them for the averaging and interpolation
                // to read the right frequencies.
                fd.FloatLinspace(0, fSampleHz / 2.0f, paddedLength);

                if (thirdOctaveAveraging == true)
                {
                    LF_ThirdOctaveSimpleAverage(fd, ref realEarResponseBlockFFTdB);
                }

                LF_Interpolate(fd, realEarResponseBlockFFTdB, freqHz, ref realResponsedB);
            }
        }


        /// <summary>
        /// Validates the inputs, wraps them, computes the response and copies the result into a new
        /// array. Status is assigned here, not combined, which is why this step starts a fresh
        /// status in the constructors; on failure the ref output array is left untouched.
        /// </summary>
        private static void LF_CheckInputAndCalculateRealEarResponse(double[] stimulusIn,
                                                                     double[] freqHzIn,
                                                                     double[] averageMicrophoneResponseIn,
                                                                     double fSampleFrequencyIn,
                                                                     bool thirdOctaveAveraging,

                                                                     ref double[] realEarResponsedBOut,
                                                                     ref bool status)
        {
            status = LF_CheckRealEarResponseInputs(stimulusIn, freqHzIn, averageMicrophoneResponseIn, (float)fSampleFrequencyIn);

            if (status == true)
            {
                uint status_code = 0;

                Vecfun stimulus = new Vecfun((uint)stimulusIn.Length, stimulusIn);
                Vecfun freqHz = new Vecfun((uint)freqHzIn.Length, freqHzIn);
                Vecfun averageMicrophoneResponse = new Vecfun((uint)averageMicrophoneResponseIn.Length, averageMicrophoneResponseIn);
                // The output vector takes freqHz's length, so the response has one value per
                // requested frequency.
                Vecfun realResponsedB = new Vecfun((uint)freqHzIn.Length);

                LF_CalculateRealEarResponse(stimulus, freqHz, averageMicrophoneResponse, (float)fSampleFrequencyIn,
                                            status, thirdOctaveAveraging, ref realResponsedB);

                realEarResponsedBOut = new double[realResponsedB.GetLength];
                realResponsedB.DoubleGet(ref realEarResponsedBOut, realResponsedB.GetLength, 0, ref status_code);
            }
        }


        /// <summary>
        /// Returns the smallest power of two that is at least inputLength, never less than 2: for
        /// 160 it steps through 2, 4, …, 128 to 256, and inputs of 0, 1 or 2 give 2.
        /// </summary>
        private static void LF_NextMultipleOfTwo(uint inputLength, ref uint outputLength)
        {
            outputLength = 2;
            while(outputLength < inputLength)
            {
                outputLength = outputLength << 1;
            }
        }

        /// <summary>
        /// Estimates the microphone-to-stimulus ratio per bin from the cross spectrum and the
        /// stimulus power, then turns its power into dB. The FFT length is recovered from the
        /// output size, (129−1)·2 = 256, so the caller must size the output as fftLength/2+1.
        /// </summary>
        private static void LF_Deconvolve(Vecfun stimulus,
                                          Vecfun averageMicrophoneResponse,
                                          ref Vecfun realEarResponseFFTdB)
        {
            uint fftLength = (realEarResponseFFTdB.GetLength - 1) * 2;
            float maxPower = (float)1.0;

            Vecfun stimulusPadded = new Vecfun(fftLength);
            Vecfun stimulusFFT = new Vecfun(fftLength / 2 + 1);
            Vecfun averageMicrophoneResponsePadded = new Vecfun(fftLength);

            Vecfun crossPower = new Vecfun(fftLength);
            Vecfun realEarResponseFFT = new Vecfun(fftLength);
            Vecfun realEarResponseFFTPower = new Vecfun(realEarResponseFFTdB.GetLength);

            FFT fft = new FFT(fftLength);

            // Each signal is copied to the start of an fftLength buffer and transformed with the
            // same object as input and output, so the buffers hold spectra after these calls.
            stimulusPadded.FloatCopy(stimulus.GetLength, 0, 0, stimulus);
            fft.RealInputFFT(stimulusPadded, ref stimulusPadded);

            averageMicrophoneResponsePadded.FloatCopy(averageMicrophoneResponse.GetLength, 0, 0, averageMicrophoneResponse);
            fft.RealInputFFT(averageMicrophoneResponsePadded, ref averageMicrophoneResponsePadded);

            fft.MultiplyConj(averageMicrophoneResponsePadded, stimulusPadded, ref crossPower);
            fft.CalcPower(stimulusPadded, ref stimulusFFT);

            // The regularisation term scales with the stimulus: it is 1e-8 times the peak power,
            // or 1e-8 itself when the peak is not positive (for example, an all-silent stimulus),
            // so Normalize gets a positive term instead of zero.
            stimulusFFT.FloatGetAbsoluteMaximum(stimulusFFT.GetLength, ref maxPower);
            if (maxPower > 0)
            {
                maxPower = maxPower * LC_EPS;
            }
            else
            {
                maxPower = LC_EPS;
            }

            fft.Normalize(crossPower, stimulusFFT, maxPower, ref realEarResponseFFT);
            fft.CalcPower(realEarResponseFFT, ref realEarResponseFFTPower);

            // The spectrum leaves here in dB, which is why the later averaging and interpolation
            // work on dB values.
            realEarResponseFFTdB.FloatdB10(realEarResponseFFTdB.GetLength, realEarResponseFFTPower);
        }

        /// <summary>
        /// Linearly interpolates the dB spectrum from the FFT grid onto freqHz, then flattens both
        /// ends. Bins below 200 Hz copy the first bin at or above it, and bins above 7900 Hz copy
        /// the last bin at or below it. freqHz is taken to be ascending, since each search stops at
        /// the first bin that crosses its limit.
        /// </summary>
        private static void LF_Interpolate(Vecfun freqOldHz,
                                           Vecfun realEarResponseOlddB,
                                           Vecfun freqHz,
                                           ref Vecfun realResponsedB)
        {
            realResponsedB.FloatLinearInterpolate(freqOldHz, realEarResponseOlddB, realEarResponseOlddB.GetLength, freqHz, realResponsedB.GetLength);

            //find the index of the last point where frequency is < LC_FREQ_MIN_HZ
            uint pointMin;

            // The search runs downward from the last bin. If no value lies below LC_FREQ_MIN_HZ,
            // the uint index wraps and the search stops.
            pointMin = freqHz.GetLength - 1;

            // For a grid of 125, 160, 200 and 250 Hz, the search stops at index 1 (160 Hz), and
            // indices 0 and 1 then receive the value at 200 Hz.
            while(pointMin < freqHz.GetLength && freqHz.array[pointMin] >= LC_FREQ_MIN_HZ)
            {
                --pointMin;
            }

            // When the search wrapped, (int)pointMin is −1 and this loop does not run.
            for(int index = (int)pointMin; index >= 0; --index)
            {
                realResponsedB.FloatSetValue(realResponsedB.array[pointMin + 1], (uint)index);
            }

            //find index of the first point > LC_FREQ_MAX_HZ
            uint pointMax = 0;

            // The search stops at the end of the array if freqHz has no bin above LC_FREQ_MAX_HZ.
            while(pointMax < freqHz.GetLength && freqHz.array[pointMax] <= LC_FREQ_MAX_HZ)
            {
                ++pointMax;
            }

            // For a grid ending 7500, 8000, 8500 Hz, pointMax is the 8000 Hz index and both upper
            // bins take the 7500 Hz value; when no bin exceeds the limit, pointMax equals the
            // length and nothing is copied.
            for(uint index = pointMax; index < freqHz.GetLength; ++index)
            {
                realResponsedB.FloatSetValue(realResponsedB.array[pointMax - 1], index);
            }
        }
 
        /// <summary>
        /// Does nothing unless checkTolerance and statusOut are both true. The lower check works on
        /// lower minus response per bin and the upper check on response minus upper, so a positive
        /// difference marks a bin outside its band. A nonzero outsideBinLength from FloatMinimum
        /// clears statusOut. The upper check is skipped once the lower one has failed, and it
        /// reuses the same outsideBounds buffer.
        /// </summary>
        private static void LF_CheckTolerance(Vecfun realEarResponsedB,
                                              Vecfun lowerToleranceValuedB,
                                              Vecfun upperToleranceValuedB,
                                              bool checkTolerance,
                                              ref bool statusOut)
        {
            if (checkTolerance == true)
            {
                if (statusOut == true)
                {
                    uint outsideBinLength = 0;
                    Vecfun outsideBounds = new Vecfun(lowerToleranceValuedB.GetLength);

                    //check lower bounds
                    outsideBounds.FloatSubtract(outsideBounds.GetLength, lowerToleranceValuedB, realEarResponsedB);
                    outsideBounds.FloatMinimum(outsideBounds, outsideBounds.GetLength, 0, ref outsideBinLength);

                    if (outsideBinLength > 0)
                    {
                        statusOut = false;
                    }

                    //check upper bounds
                    if (statusOut == true)
                    {
                        outsideBounds.FloatSubtract(upperToleranceValuedB.GetLength, realEarResponsedB, upperToleranceValuedB);
                        outsideBounds.FloatMinimum(outsideBounds, outsideBounds.GetLength, 0, ref outsideBinLength);

                        if (outsideBinLength > 0)
                        {
                            statusOut = false;
                        }
                    }
                }
            }
        }
   
        /// <summary>
        /// Gives real-ear minus coupler per bin when status is true, and a zeroed vector otherwise;
        /// the caller must allocate recddB at the response length.
        /// </summary>
        private static void LF_CalculateRECD(Vecfun realEarResponsedB,
                                             Vecfun twoCCcouplerResponsedB,
                                             bool status,
                                             ref Vecfun recddB)
        {
            if (status == true)
            {
                recddB.FloatSubtract(recddB.GetLength, realEarResponsedB, twoCCcouplerResponsedB);
            }
            else
            {
                recddB.FloatZero(recddB.GetLength);
            }
        }
    

        /// <summary>
        /// Replaces each bin with the plain mean of the dB values in the one-third-octave band
        /// around its own frequency. Values are read from a copy taken before the loop, so bins
        /// already averaged do not feed into later ones. On a linear FFT grid the bands widen with
        /// frequency: at 62.5 Hz spacing the 1000 Hz bin averages three bins, while the 0 Hz bin
        /// keeps only itself.
        /// </summary>
        private static void LF_ThirdOctaveSimpleAverage(Vecfun freqHz,
                                                        ref Vecfun realEarResponsedB)
        {
            Vecfun realEarResponsedCopy = new Vecfun(realEarResponsedB);
            int numberOfBandSamples = 1;

            uint freqLowIndex = 0;
            uint freqHighIndex = 0;

            for(uint index = 0; index < freqHz.GetLength; ++index)
            {
                realEarResponsedB.array[index] = 0;

                LF_CalculateLowerThirdOctaveBand(index, freqHz, ref freqLowIndex, ref freqHighIndex);

                for(uint idBandSample = freqLowIndex; idBandSample <= freqHighIndex; ++idBandSample)
                {
                    realEarResponsedB.array[index] += realEarResponsedCopy.array[idBandSample];
                }

                numberOfBandSamples = (int)(freqHighIndex - freqLowIndex) + 1;

                if(numberOfBandSamples > 0)
                {
                    realEarResponsedB.array[index] /= (float)numberOfBandSamples;
                }
            }
        }

        /// <summary>
        /// Finds the band from f·2^(−1/6) to f·2^(1/6), one third of an octave wide, as an
        /// inclusive index range running from the first bin above the lower edge to the last bin
        /// below the upper edge. For 1000 Hz at 62.5 Hz spacing, the edges are 890.9 and 1122.5 Hz.
        /// The lower search stops at 875 Hz and steps up to 937.5 Hz, and the upper search stops at
        /// 1125 Hz and steps back to 1062.5 Hz, giving bins 15..17.
        /// </summary>
        private static void LF_CalculateLowerThirdOctaveBand(uint index,
                                                             Vecfun freqHz,
                                                             ref uint freqLowIndex,
                                                             ref uint freqHighIndex)
        {
            // At 0 Hz, LC_EPS gives edges of about ±1e-8 Hz, so the 0 Hz bin still falls inside
            // its own band and its range is 0..0.
            float freqLowHz = (freqHz.array[index] - LC_EPS) * (float)System.Math.Pow(2, -1.0 / 6.0);
            float freqHighHz = (freqHz.array[index] + LC_EPS) * (float)System.Math.Pow(2,  1.0 / 6.0); 

            int searchIndex = (int)freqHz.GetLength - 1;
            while(searchIndex >= 0 && freqHz.array[searchIndex] > freqLowHz)
            {
                --searchIndex;
            }
            ++searchIndex;
            freqLowIndex = (uint)System.Math.Max(searchIndex, 0);

            freqHighIndex = 0;
            while(freqHighIndex < freqHz.GetLength && freqHz.array[freqHighIndex] < freqHighHz)
            {
                ++freqHighIndex;
            }
            // Min keeps the index inside the array when the upper edge lies past the last bin,
            // where the search ends at the length itself; with 129 bins this gives min(128, 128).
            freqHighIndex = System.Math.Min(freqHighIndex - 1, freqHz.GetLength - 1);

        }
        #endregion Call LF_CalculateRealEarResponse()

        #endregion PrivateMethods
    }
}
