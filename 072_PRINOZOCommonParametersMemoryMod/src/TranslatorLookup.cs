/*
 * Finds an ITranslator by class name or builds one from translator data. Name lookups use a cache
 * built once from the classes in this assembly that implement ITranslator and have a public
 * parameterless constructor, one instance per class, so callers share instances. Data lookups
 * build a fresh translator: the two address translators by name, the rest through
 * TranslatorFactory by value type.
 */
using CYNORIA.Translators;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Translator;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    public static class TranslatorLookup
    {
        private static Dictionary<string, ITranslator> _lookup;

        public static ITranslator FromName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Accepts this alternative spelling and maps it to the class name.
            if (name.Equals("ExponetialBlockTimeConstant", StringComparison.OrdinalIgnoreCase))
            {
                name = "ExponentialBlockTimeConstant";
            }

            // Type names must be unique ignoring case, since ToDictionary throws on duplicate
            // keys; classes whose constructors all take arguments, such as ByteToWordTranslator
            // and the adapters, resolve only through translator data.
            _lookup ??= typeof(TranslatorLookup)
                        .Assembly
                        .GetTypes()
                        .Where(
                            t => typeof(ITranslator).IsAssignableFrom(t)
                                && t.GetConstructors().Any(c => !c.GetParameters().Any()))
                        .ToDictionary(t => t.Name.ToUpperInvariant(), t => (ITranslator)Activator.CreateInstance(t),
                                      StringComparer.OrdinalIgnoreCase);

            if (!_lookup.TryGetValue(name, out var translator))
            {
                throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Translator '{0}' not found.", name));
            }

            return translator;
        }

        public static ITranslator FromTranslatorData(TranslatorData translatorData) =>
            GetTranslator(translatorData.TranslatorType, translatorData.TranslatorName, translatorData.TranslatorProperties);

        private static ITranslator GetTranslator(string translatorType, string translatorName, IDictionary<string, object> translatorProperties)
        {
            // Writes Name into the caller's own property dictionary, so the passed-in dictionary
            // is changed.
            if (!translatorProperties.ContainsKey("Name") && !string.IsNullOrWhiteSpace(translatorName))
            {
                translatorProperties.Add("Name", translatorName);
            }

            // Name cases come first, so the address translators are chosen whatever the type
            // string; otherwise the type string picks the value type, and unmatched pairs return
            // null.
            switch (translatorName, translatorType)
            {
                case ("RelativeAddressTranslator", _):
                    // These unboxing casts need a boxed uint and a boxed byte exactly; an int
                    // value throws InvalidCastException.
                    return new RelativeAddressTranslator((uint)translatorProperties["Base Address"], (byte)translatorProperties["Bytes Per Word"]);

                case ("ByteToWordTranslator", _):
                    return new ByteToWordTranslator((byte)translatorProperties["Bytes Per Word"]);

                case (_, "Boolean"):
                    return TranslatorAdapterFactory.CreateAdapter(TranslatorFactory.CreateTranslator<bool>(translatorName, translatorProperties));

                case (_, "Double"):
                    return TranslatorAdapterFactory.CreateAdapter(TranslatorFactory.CreateTranslator<double>(translatorName, translatorProperties));

                case (_, "Int32"):
                    return TranslatorAdapterFactory.CreateAdapter(TranslatorFactory.CreateTranslator<int>(translatorName, translatorProperties));

                case (_, "UInt32"):
                    return TranslatorAdapterFactory.CreateAdapter(TranslatorFactory.CreateTranslator<uint>(translatorName, translatorProperties));

                default:
                    return null;
            }
        }

        public static ITranslator FromFirmwareTranslator(CYNORIA.Translators.ITranslator translator) =>
            GetTranslator(translator.TranslatorType.Name, ((IDictionary<string, object>)translator.Properties)["Implementation"].ToString(),
                          translator.Properties);
    }
}
