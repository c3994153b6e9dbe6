/*
 * Adapts the four-segment compression threshold translator to single int values at a fixed
 * frequency index, 2 by default. The digital side is sign-inverted, and inner change events are
 * relayed as its own.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class AssumedFrequencyCompressionThresholdTranslatorForIntsPiccolo : AcousticParameterTranslator<int>
    {
        private readonly int _assumedIndex;
        [SubMembersNeedDependencies] private readonly CompressionThresholdTranslatorFourSegment _decoratedTranslator;

        public AssumedFrequencyCompressionThresholdTranslatorForIntsPiccolo(
            ParameterIdentifier parameterIdentifier)
            : this(2, parameterIdentifier)
        {
        }

        public AssumedFrequencyCompressionThresholdTranslatorForIntsPiccolo(
            int assumedFrequencyIndex,
            ParameterIdentifier parameterIdentifier)
            : base(parameterIdentifier)
        {
            _assumedIndex = assumedFrequencyIndex;
            _decoratedTranslator = new CompressionThresholdTranslatorFourSegment(parameterIdentifier);
            _decoratedTranslator.TranslationChanged += (sender, args) => OnTranslationChanged();
        }

        public override int ConvertDigitalToAcoustic(int digitalValue)
        {
            // The digital value is negated before translation, so digital 10 enters as -10.
            return (int) _decoratedTranslator.ConvertElementDigitalToAcoustic(digitalValue * -1, _assumedIndex);
        }

        public override int ConvertAcousticToDigital(int acousticValue)
        {
            // The cast binds tighter than the multiplication, so the inner result is truncated
            // first and then negated: 12.7 gives 12, then -12.
            return (int) _decoratedTranslator.ConvertElementAcousticToDigital(acousticValue, _assumedIndex) * -1;
        }
    }
}
