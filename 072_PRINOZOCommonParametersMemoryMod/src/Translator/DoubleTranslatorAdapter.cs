using CYNORIA.Translators;
using System;

namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    internal class DoubleTranslatorAdapter : ITranslator
    {
        private readonly CYNORIA.Translators.ITranslator<double> _doubleTranslator;

        public DoubleTranslatorAdapter(CYNORIA.Translators.ITranslator<double> doubleTranslator)
        {
            _doubleTranslator = doubleTranslator;
            ImpliedNegative = doubleTranslator.SignBitAssumed;
        }

        public double ParamToDsp(double paramValue) => _doubleTranslator.ParamToDsp(paramValue);

        /// <summary>
        /// For the two named translators an out-of-range input, such as zero into a log, yields
        /// NaN; for others it is rethrown.
        /// </summary>
        public double DspToParam(double dspValue)
        {
            try
            {
                return _doubleTranslator.DspToParam(dspValue);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Some of the DB translators (aka LinearToDecibel)
                // output negative infinity when zero is input because
                // log(0) is undefined.
                // We want those to gracefully handle -infinity.
                if (_doubleTranslator.Name is not "LinearToDecibel" and not "Log2TimeConstant")
                {
                    throw;
                }
            }

            return double.NaN;
        }

        public bool ImpliedNegative { get; }

        public bool IsLinear => _doubleTranslator.IsLinear();
    }
}
