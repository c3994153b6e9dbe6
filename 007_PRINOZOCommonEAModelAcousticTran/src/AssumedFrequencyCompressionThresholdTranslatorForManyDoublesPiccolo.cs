/*
 * Converts every element with the same fixed linear formula and ignores the index. The two methods
 * are exact inverses.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class AssumedFrequencyCompressionThresholdTranslatorForManyDoublesPiccolo : IndexedAcousticParameterTranslator<double>
    {
        private const double CalibrationLevelDbfs = -25;
        private const double CalibrationInputLeveldB = 85;
        public AssumedFrequencyCompressionThresholdTranslatorForManyDoublesPiccolo(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        public override double ConvertElementDigitalToAcoustic(double digitalValue, int index)
        {
            // Works out to 110 minus the digital value. Digital 30 gives -30 + 85 + 25 = 80.
            return digitalValue * -1 + CalibrationInputLeveldB - CalibrationLevelDbfs;
        }

        public override double ConvertElementAcousticToDigital(double acousticValue, int index)
        {
            // Acoustic 80 gives (80 - 85 - 25) * -1 = 30, the inverse of the other method.
            return (acousticValue - CalibrationInputLeveldB + CalibrationLevelDbfs) * -1;
        }
    }
}
