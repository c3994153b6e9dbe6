/*
 * Serves as an indexed int translator over the four-segment compression threshold translator, and
 * every element uses one fixed frequency index, 2 by default. The digital side is sign-inverted,
 * and inner change events are relayed.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class AssumedFrequencyCompressionThresholdTranslatorForManyIntsPiccolo : IndexedAcousticParameterTranslator<int>
    {
        private readonly int _assumedIndex;
        [SubMembersNeedDependencies] private readonly CompressionThresholdTranslatorFourSegment _decoratedTranslator;

        public AssumedFrequencyCompressionThresholdTranslatorForManyIntsPiccolo(
            ParameterIdentifier parameterIdentifier)
            : this(2, parameterIdentifier)
        {
        }

        public AssumedFrequencyCompressionThresholdTranslatorForManyIntsPiccolo(
            int assumedFrequencyIndex,
            ParameterIdentifier parameterIdentifier)
            : base(parameterIdentifier)
        {
            _assumedIndex = assumedFrequencyIndex;
            _decoratedTranslator = new CompressionThresholdTranslatorFourSegment(parameterIdentifier);
            _decoratedTranslator.TranslationChanged += (sender, args) => OnTranslationChanged();
        }

        public override int ConvertElementDigitalToAcoustic(int digitalValue, int index)
        {
            // The caller's index is ignored. The digital value is negated first, so digital 7 is
            // passed in as -7 at the stored index.
            return (int) _decoratedTranslator.ConvertElementDigitalToAcoustic(digitalValue * -1, _assumedIndex);
        }

        public override int ConvertElementAcousticToDigital(int acousticValue, int index)
        {
            // Truncation happens before negation: an inner 9.6 becomes 9 and then -9.
            return (int) _decoratedTranslator.ConvertElementAcousticToDigital(acousticValue, _assumedIndex) * -1;
        }
    }
}
