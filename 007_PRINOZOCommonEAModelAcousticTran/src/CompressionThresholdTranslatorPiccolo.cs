/*
 * Adds sign inversion to the four-segment compression threshold conversion. Digital values are
 * negated on the way in and negated again on the way out, so digital 10 enters as -10, and the two
 * methods stay inverse.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class CompressionThresholdTranslatorPiccolo : CompressionThresholdTranslatorFourSegment
    {
        public CompressionThresholdTranslatorPiccolo(
            ParameterIdentifier parameterIdentifier) :
            base(parameterIdentifier)
        {
        }

        public override double ConvertElementDigitalToAcoustic(double digitalValue, int index)
        {
            return base.ConvertElementDigitalToAcoustic(digitalValue * -1, index);
        }

        public override double ConvertElementAcousticToDigital(double acousticValue, int index)
        {
            return base.ConvertElementAcousticToDigital(acousticValue, index) * -1;
        }
    }
}
