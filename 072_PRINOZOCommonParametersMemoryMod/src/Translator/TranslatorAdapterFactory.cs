/*
 * Wraps a CYNORIA translator in the adapter for its value type, picked at compile time by
 * overload, so TranslatorLookup can return any of them as ITranslator. Each call creates a new
 * adapter.
 */
namespace PRINOZO.Common.Parameters.MemoryModel.Translator
{
    internal class TranslatorAdapterFactory
    {
        public static ITranslator CreateAdapter(CYNORIA.Translators.ITranslator<bool> boolTranslator) => new BoolTranslatorAdapter(boolTranslator);

        public static ITranslator CreateAdapter(CYNORIA.Translators.ITranslator<double> doubleTranslator) => new DoubleTranslatorAdapter(doubleTranslator);

        public static ITranslator CreateAdapter(CYNORIA.Translators.ITranslator<int> intTranslator) => new IntTranslatorAdapter(intTranslator);

        public static ITranslator CreateAdapter(CYNORIA.Translators.ITranslator<uint> uintTranslator) => new UIntTranslatorAdapter(uintTranslator);
    }
}
