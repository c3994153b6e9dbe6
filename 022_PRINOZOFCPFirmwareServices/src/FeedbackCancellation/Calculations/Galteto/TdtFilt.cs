/*
 * Filters a stream one block at a time with a fixed set of coefficients, keeping the last N−1
 * input samples between calls so each block continues from the previous one.
 */
using PRINOZO.Common.EAModel.SharedCalculations;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto
{
    public class TdtFilt
    {
        public TdtFilt(uint numberOfCoefficients, Vecfun coefficientsIn)
        {
            if(numberOfCoefficients >= 1)
            {
                inputBuffer = new Vecfun(numberOfCoefficients - 1);
            }

            coefficients = new Vecfun(numberOfCoefficients);
            coefficients.FloatCopy(numberOfCoefficients, 0, 0, coefficientsIn);
        }


        public uint GetFilterLength
        {
            get 
            {
                return (coefficients.GetLength); 
            }
        }


        /// <summary>
        /// The block is filtered before the history is updated with it, and blocks must arrive in
        /// stream order.
        /// </summary>
        public void FilterBlock(Vecfun input,
                                ref Vecfun output)
        {
            output.FloatFilterBufferArray(inputBuffer, input, coefficients);
            inputBuffer.FloatUpdateBuffer(input);
        }


        public Vecfun GetCoefficients
        {
            get
            {
                return (coefficients);
            }
        }


        private Vecfun coefficients;
        private Vecfun inputBuffer;
    }
}
