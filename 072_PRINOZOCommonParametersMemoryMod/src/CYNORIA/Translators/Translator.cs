/*
 * Wraps two double functions as a typed translator. Each call turns its value into a double,
 * applies the function and turns the result back into T.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;

namespace CYNORIA.Translators
{
    /// <summary>
    /// A translator whose conversions work on doubles; values of the other types pass through
    /// Convert on the way in and out.
    /// </summary>
    internal sealed class Translator<T> : ITranslator<T>
    {
        private readonly Func<double, double> _paramToDsp;
        private readonly Func<double, double> _dspToParam;

        public Translator(string name, IDictionary<string, object> properties, Func<double, double> paramToDsp, Func<double, double> dspToParam)
        {
            Name = name;
            Properties = new ExpandoObject();
            // The given properties are copied into a new ExpandoObject, so later changes to the
            // caller's dictionary do not reach it.
            var target = (IDictionary<string, object>)Properties;
            foreach (var property in properties)
            {
                target[property.Key] = property.Value;
            }

            // This is true only when the key exists and its value converts to true, e.g. the
            // string "True".
            SignBitAssumed = properties.TryGetValue("SignBitAssumed", out var signBitAssumed) && Convert.ToBoolean(signBitAssumed, CultureInfo.InvariantCulture);
            _paramToDsp = paramToDsp;
            _dspToParam = dspToParam;
        }

        public string Name { get; }

        public Type TranslatorType => typeof(T);

        public ExpandoObject Properties { get; }

        public bool SignBitAssumed { get; }

        public T ParamToDsp(T paramValue) => FromDouble(_paramToDsp(Convert.ToDouble(paramValue, CultureInfo.InvariantCulture)));

        public T DspToParam(T dspValue) => FromDouble(_dspToParam(Convert.ToDouble(dspValue, CultureInfo.InvariantCulture)));

        private static T FromDouble(double value)
        {
            if (typeof(T) == typeof(double))
            {
                return (T)(object)value;
            }

            // Bool results skip rounding, so any nonzero value becomes true. Other types round to
            // even first, e.g. 2.5 gives 2 and 3.5 gives 4. A value outside T's range throws
            // OverflowException.
            return (T)Convert.ChangeType(typeof(T) == typeof(bool) ? value : Math.Round(value), typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
