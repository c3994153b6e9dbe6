using System;
using System.Dynamic;

namespace CYNORIA.Translators
{
    /// <summary>
    /// A named conversion between the values a DSP stores and the values a fitting works with,
    /// configured by its properties (for example Scale, Intercept, SignBitAssumed, Implementation).
    /// </summary>
    public interface ITranslator
    {
        string Name { get; }

        /// <summary>The value type the translator converts (Double, Int32, UInt32 or Boolean).</summary>
        Type TranslatorType { get; }

        ExpandoObject Properties { get; }
    }

    public interface ITranslator<T> : ITranslator
    {
        /// <summary>Gets a value indicating whether the stored value carries an implied sign bit.</summary>
        bool SignBitAssumed { get; }

        T ParamToDsp(T paramValue);

        T DspToParam(T dspValue);
    }
}
