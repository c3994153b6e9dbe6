/*
 * Maps a time constant p to exp(-1 / (p * k)) and back through the matching logarithm, where k is
 * 16000 / 1536, about 10.42; p = 1 gives about 0.9085.
 */
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class DirTransitionTimeConstant : ITranslator
    {
        private const double RoxoSampleRateFrequencyDefault = 16000;
        private const double RoxoAutoDirectTransitionDecimation = 1536;

        public double ParamToDsp(double paramValue) =>
            Math.Exp(-1 / (paramValue * (RoxoSampleRateFrequencyDefault / RoxoAutoDirectTransitionDecimation)));

        public double DspToParam(double dspValue) =>
            -1 / (Math.Log(dspValue) * (RoxoSampleRateFrequencyDefault / RoxoAutoDirectTransitionDecimation));

        public bool ImpliedNegative => false;

        public bool IsLinear => false;
    }
}
