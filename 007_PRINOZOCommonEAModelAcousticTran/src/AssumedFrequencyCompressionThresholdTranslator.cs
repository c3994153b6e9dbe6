/*
 * Turns the indexed CompressionThresholdTranslator into a single-value double translator by always
 * converting at one fixed frequency index, which is 2 unless another is given. It relays the inner
 * translator's TranslationChanged as its own, so listeners refresh when the inner threshold model
 * changes.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class AssumedFrequencyCompressionThresholdTranslator : AcousticParameterTranslator<double>
    {
        private readonly int _assumedIndex;
        [SubMembersNeedDependencies] private readonly CompressionThresholdTranslator _decoratedTranslator;

        public AssumedFrequencyCompressionThresholdTranslator(
            ParameterIdentifier parameterIdentifier)
            : this(2, parameterIdentifier)
        {
        }
        
        public AssumedFrequencyCompressionThresholdTranslator(
            int assumedFrequencyIndex,
            ParameterIdentifier parameterIdentifier)
            : base(parameterIdentifier)
        {
            _assumedIndex = assumedFrequencyIndex;
            _decoratedTranslator = new CompressionThresholdTranslator(parameterIdentifier);
            // The inner sender and args are dropped, and a new notification is raised from this
            // object.
            _decoratedTranslator.TranslationChanged += (sender, args) => OnTranslationChanged();
        }

        public override double ConvertDigitalToAcoustic(double digitalValue)
        {
            // For example, with the default index every value is offset by the inner level at
            // element 2.
            return _decoratedTranslator.ConvertElementDigitalToAcoustic(digitalValue, _assumedIndex);
        }

        public override double ConvertAcousticToDigital(double acousticValue)
        {
            return _decoratedTranslator.ConvertElementAcousticToDigital(acousticValue, _assumedIndex);
        }
    }
}
