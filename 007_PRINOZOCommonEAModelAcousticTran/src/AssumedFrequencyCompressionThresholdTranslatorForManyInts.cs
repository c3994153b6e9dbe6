/*
 * Serves as an indexed int translator, but every element is converted at one fixed frequency
 * index, 2 by default. The work is passed to a double CompressionThresholdTranslator, and its
 * TranslationChanged is relayed. Results are truncated back to int.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class AssumedFrequencyCompressionThresholdTranslatorForManyInts : IndexedAcousticParameterTranslator<int>
    {
        private readonly int _assumedIndex;
        [SubMembersNeedDependencies] private readonly CompressionThresholdTranslator _decoratedTranslator;

        public AssumedFrequencyCompressionThresholdTranslatorForManyInts(
            ParameterIdentifier parameterIdentifier)
            : this(2, parameterIdentifier)
        {
        }

        public AssumedFrequencyCompressionThresholdTranslatorForManyInts(
            int assumedFrequencyIndex,
            ParameterIdentifier parameterIdentifier)
            : base(parameterIdentifier)
        {
            _assumedIndex = assumedFrequencyIndex;
            _decoratedTranslator = new CompressionThresholdTranslator(parameterIdentifier);
            _decoratedTranslator.TranslationChanged += (sender, args) => OnTranslationChanged();
        }

        public override int ConvertElementDigitalToAcoustic(int digitalValue, int index)
        {
            // The caller's index is ignored, so all elements of an array receive the offset of the
            // stored index.
            return (int) _decoratedTranslator.ConvertElementDigitalToAcoustic(digitalValue, _assumedIndex);
        }

        public override int ConvertElementAcousticToDigital(int acousticValue, int index)
        {
            // The (int) cast truncates toward zero, so an inner 41.9 becomes 41.
            return (int) _decoratedTranslator.ConvertElementAcousticToDigital(acousticValue, _assumedIndex);
        }
    }
}
