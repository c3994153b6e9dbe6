/*
 * Converts the level of a multi-tone signal between digital and acoustic by picking one
 * representative frequency and running a single tone at that frequency through a
 * ToneLevelTranslator; the frequency list and index pass through unchanged. With several
 * frequencies, the representative is the one that comes out loudest acoustically for a probe tone
 * at the middle of the digital tone range from the constant set. The inner translator is created
 * lazily and its TranslationChanged is forwarded. The Piccolo subclass flips the sign of the
 * digital level.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class MultiToneLevelTranslator : AcousticParameterTranslator<MultiTone>
    {
        [NeedsDependency]
        private readonly IConstantSet _constantSet;
        private IToneDigitalMinMax _toneDigitalMinMax;
        /// <summary>
        /// Fetched on first access and then cached; it is only needed when more than one frequency
        /// is given.
        /// </summary>
        private IToneDigitalMinMax ToneDigitalMinMax { get { return _toneDigitalMinMax ??
                    (_toneDigitalMinMax = _constantSet.GetConstant<IToneDigitalMinMax>(ConstantTargets.CommonAcousticShim)); } }
        
        private ToneLevelTranslator _toneLevelTranslator;

        /// <summary>
        /// Created on first access with this translator's parameter, and its change events are
        /// re-raised as this translator's own.
        /// </summary>
        [SubMembersNeedDependencies]
        private ToneLevelTranslator ToneLevelTranslator {
            get {
                if (_toneLevelTranslator == null)
                {
                    _toneLevelTranslator = new ToneLevelTranslator(AssociatedParameterIdentifier);
                    _toneLevelTranslator.TranslationChanged += (sender, args) => OnTranslationChanged();

                }
                return _toneLevelTranslator;
            }
        }

        public MultiToneLevelTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        public override MultiTone ConvertDigitalToAcoustic(MultiTone digitalValue)
        {
            var loudestDigitalFrequency = GetLoudestDigitalFrequency(digitalValue.Frequencies);
            // Convert.ToInt32 rounds the chosen frequency to an int before the tone is built.
            var transformTone = new Tone(Convert.ToInt32(loudestDigitalFrequency), digitalValue.Level);
            var acousticTone = ToneLevelTranslator.ConvertDigitalToAcoustic(transformTone);
            return new MultiTone(digitalValue.Frequencies, acousticTone.Level, digitalValue.FrequencyIndex);
        }

        public override MultiTone ConvertAcousticToDigital(MultiTone acousticValue)
        {
            var loudestDigitalFrequency = GetLoudestDigitalFrequency(acousticValue.Frequencies);
            var transformTone = new Tone(Convert.ToInt32(loudestDigitalFrequency), acousticValue.Level);
            var digitalTone = ToneLevelTranslator.ConvertAcousticToDigital(transformTone);
            return new MultiTone(acousticValue.Frequencies, digitalTone.Level, acousticValue.FrequencyIndex);
        }

        private double GetLoudestDigitalFrequency(IReadOnlyList<double> frequencies)
        {
            if (frequencies.Count == 1)
            {
                return frequencies[0];
            }

            // The probe level is the midpoint of the digital range; for example, min -20 and max 0
            // give -10, and every frequency is translated at that same level.
            double toneLevel = (ToneDigitalMinMax.ToneDigitalMin + ToneDigitalMinMax.ToneDigitalMax) * 0.5;

            double loudestDigitalFrequency = Double.MinValue;
            var loudestAcousticLevel = Double.MinValue;

            foreach (var frequency in frequencies)
            {
                var acousticTone = ToneLevelTranslator.ConvertDigitalToAcoustic(new Tone(Convert.ToInt32(frequency), toneLevel));
                // The strict comparison keeps the first frequency on ties. An empty list leaves
                // double.MinValue, which Convert.ToInt32 in the callers rejects with an
                // OverflowException.
                if (acousticTone.Level > loudestAcousticLevel)
                {
                    loudestAcousticLevel = acousticTone.Level;
                    loudestDigitalFrequency = frequency;
                }
            }

            return loudestDigitalFrequency;
        }
    }


    public class MultiToneLevelTranslatorPiccolo : MultiToneLevelTranslator
    {
        public MultiToneLevelTranslatorPiccolo(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        /// <summary>
        /// Negates the digital level before the base conversion, and ConvertAcousticToDigital
        /// negates the level the base returns, so both directions use the same flipped digital
        /// scale.
        /// </summary>
        public override MultiTone ConvertDigitalToAcoustic(MultiTone digitalValue)
        {
            var digitalValuePiccolo = new MultiTone(digitalValue.Frequencies, digitalValue.Level * -1,digitalValue.FrequencyIndex);
            return base.ConvertDigitalToAcoustic(digitalValuePiccolo);
        }

        public override MultiTone ConvertAcousticToDigital(MultiTone acousticValue)
        {
            var acousticValuePiccolo = base.ConvertAcousticToDigital(acousticValue);
            return new MultiTone(acousticValuePiccolo.Frequencies, acousticValuePiccolo.Level * -1, acousticValuePiccolo.FrequencyIndex);
        }
    }
}
