/*
 * Adapts an FIR filter sample by sample with a normalised LMS update, keeping the previous block's
 * samples so the filter sees a continuous input across ProcessBlock calls. For each sample it
 * computes the filter output, stores the error, and updates the smoothed input and residue powers.
 * When updating is enabled, it steps the coefficients by the error scaled against the larger of
 * the input power and echoReturnLoss times the residue power.
 */
using System;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
    /// <summary>
    /// Class for NLMSMR update
    /// </summary>
    public class Nlms
    {
        private Vecfun coefficient;
        private Vecfun inputBuffer;
        private uint sampleFrequencyHz;
        private float adaptationSpeed;
        private const float LC_SMOOTHING_TIME_CONSTANT = 2.6e-5f;
        private const float LC_RELATIVE_POWER_OFFSET = 1.0e-3f;
        private float powerInput;
        private float powerResidue;
        private float powerOffset;
        private float powerSmoothingCoefficient;
        public float echoReturnLoss;

        public Nlms(uint numberOfCoefficient, uint sampleFrequencyHzIn, float relativeAdaptationSpeedIn, float echoReturnLossIn, float maximumSampleValue)
        {
            sampleFrequencyHz = sampleFrequencyHzIn;

            // The relative speed is spread over the taps: 0.5 with 128 taps gives 2 × 0.5 / 128 =
            // 0.0078125.
            adaptationSpeed = 2.0f * relativeAdaptationSpeedIn / (float)(numberOfCoefficient);
            echoReturnLoss = echoReturnLossIn;
            // One-pole smoothing factor. At 16000 Hz the time constant spans 0.416 samples, so the
            // factor is 1 - exp(-1 / 0.416), about 0.91.
            powerSmoothingCoefficient = 1.0f - (float)(Math.Exp(-1.0f / ((LC_SMOOTHING_TIME_CONSTANT) * (float)sampleFrequencyHzIn)));
            powerInput = 0.0f;
            powerResidue = 0.0f;
            // Added in every input power update, so the normalising denominator stays positive
            // even on silent input as long as maximumSampleValue is nonzero.
            powerOffset = LC_RELATIVE_POWER_OFFSET * maximumSampleValue * maximumSampleValue;

            if (numberOfCoefficient >= 1)
            {
                inputBuffer = new Vecfun(numberOfCoefficient - 1);
            }
            coefficient = new Vecfun(numberOfCoefficient);
        }

        public void ProcessBlock(Vecfun input, Vecfun desired, bool updateYesNo, ref Vecfun error)
        {
            double tempFloat = 0.0;

            for (uint i = 0; i < input.GetLength; ++i)
            {
                tempFloat = 0.0;

                int k = (int)i;
                uint j = 0;
                // Taps 0 to i read the current block backwards from sample i. The remaining taps
                // continue into inputBuffer from its last, most recent element.
                for (; (k >= 0) && (j < coefficient.GetLength); --k, ++j)
                {
                    tempFloat += coefficient.array[j] * input.array[k];
                }

                k = (int)(inputBuffer.GetLength - 1);
                while (j < coefficient.GetLength)
                {
                    tempFloat += coefficient.array[j] * inputBuffer.array[k];
                    ++j;
                    --k;
                }

                float currentError = desired.array[i] - (float)tempFloat;
                error.FloatSetValue(currentError, i);
                float sample = input.array[i];
                
                powerInput += powerSmoothingCoefficient * (sample * sample + powerOffset - powerInput);
                powerResidue += powerSmoothingCoefficient * (currentError * currentError - powerResidue);

                if (updateYesNo)
                {
                    float temp = Math.Max(powerInput, echoReturnLoss * powerResidue);
                    float updateScale = adaptationSpeed * currentError / temp;

                    j = 0;
                    // The update follows the same alignment: current block first, then inputBuffer
                    // from index coefficient length - 2, its last element. Coefficients changed
                    // here already affect the next sample's output.
                    LF_UpdateCoefficient(i, input, updateScale, ref j, ref coefficient);
                    LF_UpdateCoefficient(coefficient.GetLength - 2, inputBuffer, updateScale, ref j, ref coefficient);
                }
            }

            // Must run after the whole block, so that the history used above is still the previous
            // block's samples.
            inputBuffer.FloatUpdateBuffer(input);
        }

        public uint Length
        {
            get
            {
                return coefficient.GetLength;
            }
        }

        public Vecfun Coefficient
        {
            get
            {
                return coefficient;
            }

            set
            {
                // Copies as many values as both vectors share and zeroes the rest. A 64-value
                // vector set on 128 taps fills taps 0 to 63 and clears 64 to 127, while a longer
                // vector is cut to the tap count.
                uint length = Math.Min(coefficient.GetLength, value.GetLength);
                coefficient.FloatCopy(
                    length,
                    0,
                    0,
                    value);
                if (coefficient.GetLength > value.GetLength)
                {
                    coefficient.FloatZero(
                        coefficient.GetLength - value.GetLength,
                        value.GetLength);
                }
            }
        }

        private void LF_UpdateCoefficient(uint inputIndex, Vecfun input, float updateScale, ref uint coefficientIndex, ref Vecfun coefficient)
        {
            int k = (int)inputIndex;
            for (; (k >= 0) && (coefficientIndex < coefficient.GetLength); --k, ++coefficientIndex)
            {
                coefficient.array[coefficientIndex] += updateScale * input.array[k];
            }
        }
    }
}
