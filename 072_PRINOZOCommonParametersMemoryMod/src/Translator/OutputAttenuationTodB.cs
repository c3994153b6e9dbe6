/*
 * Maps a value from a fixed eight-entry table to its index and an index back to its value, e.g. 18
 * to 3; unlisted values give -1 and indexes outside 0..7 throw.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    public class OutputAttenuationTodB : ITranslator
    {
        private static readonly List<double> OutputAttenuation = new() { 0, 12, 15, 18, 21, 24, 27, 30 };

        public double ParamToDsp(double paramValue) => Convert.ToDouble(OutputAttenuation.IndexOf(paramValue));

        public double DspToParam(double dspValue) => OutputAttenuation[Convert.ToInt16(dspValue)];

        public bool ImpliedNegative => false;

        public bool IsLinear => false;
    }

    /// <summary>
    /// Same table, under its own name for TranslatorLookup.FromName.
    /// </summary>
    public class PreampGainToDB : OutputAttenuationTodB
    {
    }
}
