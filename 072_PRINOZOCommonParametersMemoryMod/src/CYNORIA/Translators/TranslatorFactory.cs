using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CYNORIA.Translators
{
    /// <summary>
    /// Creates translators by implementation name. "Linear" reads a parameter as
    /// Scale * stored + Intercept; "LinearToDecibel" reads it in decibels,
    /// 20 * log10(Scale * stored) + Intercept, and throws ArgumentOutOfRangeException for a stored
    /// value whose logarithm is undefined. Scale defaults to 1 and Intercept to 0.
    /// </summary>
    public static class TranslatorFactory
    {
        public static ITranslator<T> CreateTranslator<T>(string name, IDictionary<string, object> properties)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            properties ??= new Dictionary<string, object>();
            var scale = GetDouble(properties, "Scale", 1.0);
            var intercept = GetDouble(properties, "Intercept", 0.0);
            switch (name)
            {
                case "Linear":
                    return new Translator<T>(name, properties, param => (param - intercept) / scale, dsp => dsp * scale + intercept);
                case "LinearToDecibel":
                    return new Translator<T>(
                        name,
                        properties,
                        param => Math.Pow(10, (param - intercept) / 20) / scale,
                        dsp => dsp * scale > 0
                            ? 20 * Math.Log10(dsp * scale) + intercept
                            : throw new ArgumentOutOfRangeException(nameof(dsp), dsp, "The logarithm of a value that is not positive is undefined."));
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Translator '{0}' is not known.", name));
            }
        }

        /// <summary>
        /// The deprecated translator names and the implementations that replace them. This library
        /// keeps none, so every name is current.
        /// </summary>
        public static IEnumerable<ITranslator> CreateLegacyTranslators() => Enumerable.Empty<ITranslator>();

        private static double GetDouble(IDictionary<string, object> properties, string key, double defaultValue)
        {
            if (!properties.TryGetValue(key, out var value) || value == null)
            {
                return defaultValue;
            }

            // Definitions that give no scale carry a Scale of zero.
            var number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return key == "Scale" && number == 0 ? defaultValue : number;
        }
    }
}
