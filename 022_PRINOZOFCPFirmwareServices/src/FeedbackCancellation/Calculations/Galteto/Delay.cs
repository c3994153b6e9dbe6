/*
 * Delays a stream of blocks by a fixed number of samples, keeping the most recent samples in a
 * buffer between calls to ProcessBlock.
 */
using PRINOZO.Common.EAModel.SharedCalculations;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto
{
    public class Delay
    {
        private Vecfun buffer;

        public Delay(uint delayLength)
        {
            buffer = new Vecfun(delayLength);
        }

        public void ProcessBlock(Vecfun dataIn, ref Vecfun dataOut)
        {
            uint length = dataIn.GetLength;
            uint delayLength = buffer.GetLength;

            // When block length N exceeds delay D, the output is the D buffered samples followed
            // by the first N−D inputs, and the last D inputs are kept; with D=4 and N=6, inputs
            // 2–5 are kept. Otherwise the N oldest buffered samples go out, the rest shift down
            // and the input is appended.
            if(length > delayLength)
            {
                dataOut.FloatCopy(delayLength, 0, 0, buffer);
                dataOut.FloatCopy(length-delayLength, delayLength, 0, dataIn);
                buffer.FloatCopy(delayLength, 0, length-delayLength, dataIn);

            }
            else
            {
                dataOut.FloatCopy(length, 0, 0, buffer);
                buffer.FloatMove(delayLength-length, 0, length);
                buffer.FloatCopy(length, delayLength-length, 0, dataIn);
            }
        }

    }
}
