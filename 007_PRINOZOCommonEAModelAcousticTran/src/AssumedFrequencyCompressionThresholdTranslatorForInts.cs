/*
 * Adapts the indexed double CompressionThresholdTranslator to single int values. It always
 * converts at one fixed frequency index, 2 by default, and relays the inner TranslationChanged.
 * Each inner result is cast back to int.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class AssumedFrequencyCompressionThresholdTranslatorForInts : AcousticParameterTranslator<int>
    {
        private readonly int _assumedIndex;
        [SubMembersNeedDependencies] private readonly CompressionThresholdTranslator _decoratedTranslator;

        public AssumedFrequencyCompressionThresholdTranslatorForInts(
            ParameterIdentifier parameterIdentifier)
            : this(2, parameterIdentifier)
        {
        }

        public AssumedFrequencyCompressionThresholdTranslatorForInts(
            int assumedFrequencyIndex,
            ParameterIdentifier parameterIdentifier)
            : base(parameterIdentifier)
        {
            _assumedIndex = assumedFrequencyIndex;
            _decoratedTranslator = new CompressionThresholdTranslator(parameterIdentifier);
            _decoratedTranslator.TranslationChanged += (sender, args) => OnTranslationChanged();
        }

        public override int ConvertDigitalToAcoustic(int digitalValue)
        {
            // The cast truncates toward zero, so an inner result of 57.8 becomes 57 and -3.6
            // becomes -3.
            return (int) _decoratedTranslator.ConvertElementDigitalToAcoustic(digitalValue, _assumedIndex);
        }

        public override int ConvertAcousticToDigital(int acousticValue)
        {
            // The same truncation applies here, so converting a value one way and then back can
            // come out one unit off.
            return (int) _decoratedTranslator.ConvertElementAcousticToDigital(acousticValue, _assumedIndex);
        }
    }
}
