/*
 * Maps environmental detection values between the digital and acoustic scales with a fixed integer
 * offset of 110 and ignores the index: digital -40 becomes 70, and acoustic 70 returns -40.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{

    public class EnvironmentalDetectionTranslator : IndexedAcousticParameterTranslator<int>
    {
        public EnvironmentalDetectionTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        public override int ConvertElementDigitalToAcoustic(int digitalValue, int index)
        {
            return digitalValue + 110;
        }

        public override int ConvertElementAcousticToDigital(int acousticValue, int index)
        {
            return acousticValue - 110;
        }
    }
}
