/*
 * Maps DTMF values between the digital and acoustic scales with a fixed offset of 110 and ignores
 * the index: digital -20 becomes 90, and acoustic 90 returns -20.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class DTMFTranslator : IndexedAcousticParameterTranslator<double>
    {
        public DTMFTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        public override double ConvertElementDigitalToAcoustic(double digitalValue, int index)
        {
            return digitalValue + 110;
        }

        public override double ConvertElementAcousticToDigital(double acousticValue, int index)
        {
            return acousticValue - 110;
        }
    }
}
