using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class ShiftTimeConstant : ITranslator
    {
        private const double RoxoSampleRateFrequencyDefault = 16000;
        private const double RoxoEnvelopeDecimation = 32;

        public double ParamToDsp(double paramValue)
        {
            // Uses 16 * 1000 inline, the same 16000 Hz rate as the constant that DspToParam uses.
            paramValue = 1 - Math.Exp(-1 / (paramValue * (16 * 1000 / RoxoEnvelopeDecimation)));
            paramValue = BinaryConversions.ToBinaryShift(paramValue);
            return paramValue;
        }

        public double DspToParam(double dspValue)
        {
            double retVal = dspValue;
            retVal = BinaryConversions.FromBinaryShift(retVal);
            retVal = 1 - retVal;
            retVal = Math.Log(retVal);

            // Logs at or above zero come from a coefficient of zero or less, which has no positive
            // time constant.
            if (retVal >= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(dspValue), dspValue, "Value could not be translated.");
            }

            return -1 / retVal / (RoxoSampleRateFrequencyDefault / RoxoEnvelopeDecimation);
        }

        public bool ImpliedNegative => false;

        public bool IsLinear => false;
    }
}
