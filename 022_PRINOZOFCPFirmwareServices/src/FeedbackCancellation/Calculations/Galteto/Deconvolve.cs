/*
 * Estimates an impulse response by deconvolving a recorded response against its stimulus in the
 * frequency domain, then scores the estimate. Calculate checks the lengths, has LF_Deconvolve fill
 * the caller's impulse-response vector, filters the stimulus through that estimate, subtracts the
 * result from the response and passes the residual on to the ERLE calculation. LF_Deconvolve
 * zero-pads both signals to twice the next power of two. It hands the cross-spectrum, the stimulus
 * power and a floor tied to the peak power to Normalize, then keeps only the start of the inverse
 * transform.
 */
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation;
using PRINOZO.Common.EAModel.SharedCalculations;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto
{
    public class Deconvolve
    {
        /// <summary>
        /// loading correction, this may be in the subprogram and should probably be adjustable.  Currently 1.68f
        /// </summary>
        public const float N_OVERSAMPLING = 1.680000000000000000000000000000e+00f;

        /// <summary>
        /// Don't change this number
        /// </summary>
        private const float LC_EPS = 1.000000000000000100000000000000e-12f;

        public Deconvolve()
        {
        }

        public bool Calculate(Vecfun stimulus, Vecfun response, ref Vecfun impulseResponse, ref float erledB)
        {
            // Cleared first, so a rejected input still leaves the caller with a defined 0 dB.
            erledB = 0;
            // The stimulus must be at least floor(1.68 × impulse-response length) long and the
            // same length as the response. For example, a 256-tap estimate needs 430 samples.
            bool rtnVal = LF_CheckInputs(stimulus, response,
                impulseResponse.GetLength);
            if (rtnVal)
            {
                LF_Deconvolve(stimulus, response, ref impulseResponse);
                Vecfun stimulusFiltered = new Vecfun(impulseResponse.GetLength - 1);
                Vecfun temp = new Vecfun(stimulus.GetLength);
                temp.FloatFilterBufferArray(stimulusFiltered, stimulus, impulseResponse);
                temp.FloatSubtract(temp.GetLength, response, temp);
                // The length check makes the stimulus at least as long as the impulse response, so
                // this uint window start cannot wrap below zero.
                temp.FloatCalculateInstantERLEdB(temp.GetLength - impulseResponse.GetLength, impulseResponse.GetLength,
                    response, ref erledB);
            }

            return rtnVal;
        }

        private static bool LF_CheckInputs(Vecfun stimulus, Vecfun averageMicrophoneResponse,
            uint impulseResponseLength)
        {
            bool rtnValue;

            // The cast truncates the product toward zero: 100 taps × 1.68 = 168.0, and 101 × 1.68
            // = 169.68 becomes 169.
            if ((uint)(impulseResponseLength * N_OVERSAMPLING) > stimulus.GetLength ||
                stimulus.GetLength != averageMicrophoneResponse.GetLength)
            {
                rtnValue = false;
            }
            else
            {
                rtnValue = true;
            }

            return rtnValue;
        }

        /// <summary>
        /// Doubles from 2 until the value reaches the input: 1000 gives 1024, an exact power of two
        /// is returned unchanged, and inputs 0 to 2 give 2.
        /// </summary>
        private static void LF_NextMultipleOfTwo(uint inputLength, ref uint outputLength)
        {
            outputLength = 2;
            while (outputLength < inputLength)
            {
                outputLength = outputLength << 1;
            }
        }

        private static void LF_Deconvolve(Vecfun stimulus, Vecfun averageMicrophoneResponse,
            ref Vecfun impulseResponse)
        {

            uint processFFTLen = 2;
            LF_NextMultipleOfTwo(stimulus.GetLength, ref processFFTLen);

            // Doubling after rounding (1000 → 1024 → 2048) leaves zero padding at least as long as
            // the signal, which keeps circular wraparound of the FFT product out of the result.
            processFFTLen *= 2;
            FFT fft = new FFT(processFFTLen);
            Vecfun impulseResponsePadded = new Vecfun(processFFTLen);
            Vecfun stimulusPadded = new Vecfun(processFFTLen);
            Vecfun averageMicrophoneResponsePadded = new Vecfun(processFFTLen);
            //scratchSpace
            Vecfun upper = new Vecfun(processFFTLen);
            Vecfun power = new Vecfun(processFFTLen / 2 + 1);
            Vecfun scaled = new Vecfun(processFFTLen);
            float temp = 1.00000f;

            stimulusPadded.FloatCopy(stimulus.GetLength, 0, 0, stimulus);
            fft.RealInputFFT(stimulusPadded, ref stimulusPadded);

            averageMicrophoneResponsePadded.FloatCopy(averageMicrophoneResponse.GetLength, 0, 0,
                averageMicrophoneResponse);
            fft.RealInputFFT(averageMicrophoneResponsePadded, ref averageMicrophoneResponsePadded);

            fft.MultiplyConj(averageMicrophoneResponsePadded, stimulusPadded, ref upper);
            fft.CalcPower(stimulusPadded, ref power);

            power.FloatGetAbsoluteMaximum(power.GetLength, ref temp);
            // The floor handed to Normalize is the peak stimulus power scaled by 1e-12; for
            // example, a peak of 4.0 gives 4e-12. An all-zero spectrum falls back to LC_EPS alone,
            // so the floor is never zero.
            if (temp > 0.00000)
            {
                temp *= LC_EPS;
            }
            else
            {
                temp = LC_EPS;
            }

            fft.Normalize(upper, power, temp, ref scaled);
            fft.complex2realIFFT(scaled, ref impulseResponsePadded);

            // Only the first impulseResponse.GetLength samples of the padded inverse transform are
            // kept.
            impulseResponse.FloatCopy(impulseResponse.GetLength, 0, 0, impulseResponsePadded);
        }
    }
}
