/*
 * Adds sign inversion to diagnosis translation. The digital value is negated before the base adds
 * the full-scale level, and the base result is negated after it subtracts that level, so acoustic
 * equals the level minus digital and the two methods stay inverse.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class DiagnosisTranslatorPiccolo : DiagnosisTranslator
    {
        public DiagnosisTranslatorPiccolo(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        public override double ConvertDigitalToAcoustic(double digitalValue)
        {
            return base.ConvertDigitalToAcoustic(-1*digitalValue);
        }

        public override double ConvertAcousticToDigital(double acousticValue)
        {
            return -1 * base.ConvertAcousticToDigital(acousticValue);
        }
    }
}
