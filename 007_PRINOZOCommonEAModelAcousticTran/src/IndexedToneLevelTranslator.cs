/*
 * Translates each element of an indexed tone parameter between digital and acoustic form by
 * handing the tone to one ToneLevelTranslator built for the same parameter identifier.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class IndexedToneLevelTranslator : IndexedAcousticParameterTranslator<Tone>
    {
        [SubMembersNeedDependencies]
        private ToneLevelTranslator _toneLevelTranslator;

        public IndexedToneLevelTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
            _toneLevelTranslator = new ToneLevelTranslator(parameterIdentifier);
        }

        /// <summary>
        /// The index is ignored, so every element uses the same conversion and the result depends
        /// only on the tone itself.
        /// </summary>
        public override Tone ConvertElementDigitalToAcoustic(Tone digitalValue, int index)
        {
            return _toneLevelTranslator.ConvertDigitalToAcoustic(digitalValue);
        }

        public override Tone ConvertElementAcousticToDigital(Tone acousticValue, int index)
        {
            return _toneLevelTranslator.ConvertAcousticToDigital(acousticValue);
        }
    }
}
