/*
 * Converts a single tone between digital and acoustic level by adding or subtracting the
 * full-analog model gain at that tone's frequency, leaving the frequency unchanged. The injected
 * calculations setter caches the FullAnalog calculation and forwards its ModelChanged as
 * OnTranslationChanged.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System.Linq;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class RawGainTranslator : AcousticParameterTranslator<Tone>
    {
        private IModelCalculations _modelCalculations;
        private IModelCalculation _fullAnalog;

        public RawGainTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        [NeedsDependency]
        private IModelCalculations ModelCalculations
        {
            get { return _modelCalculations; }
            set
            {
                _modelCalculations = value;
                _fullAnalog = _modelCalculations.GetModelCalculation(ModelCalculationType.FullAnalog);
                _fullAnalog.ModelChanged += (sender, args) => OnTranslationChanged();
            }
        }

        public override Tone ConvertDigitalToAcoustic(Tone digitalValue)
        {
            // A one-frequency spectrum yields a gain result whose first level belongs to that
            // frequency. For example, a 1000 Hz tone at digital 60 with a gain of 25 becomes 85
            // acoustic.
            var inputSpectrum = new Spectrum(new SpectrumDefinition(new[] { digitalValue.Frequency })); ;
            var intermediateValues = new IntermediateModelData();
            var gain = _fullAnalog.ProcessTowardsEar(inputSpectrum, MecoModelInputSource.Global, ref intermediateValues);

            return new Tone(digitalValue.Frequency, digitalValue.Level + gain.Levels.First());
        }

        public override Tone ConvertAcousticToDigital(Tone acousticValue)
        {
            var inputSpectrum = new Spectrum(new SpectrumDefinition(new[] { acousticValue.Frequency })); ;
            var intermediateValues = new IntermediateModelData();
            // The gain is recomputed on each call, and subtracting it undoes the forward
            // conversion: 85 - 25 gives 60.
            var gain = _fullAnalog.ProcessTowardsEar(inputSpectrum, MecoModelInputSource.Global, ref intermediateValues);

            return new Tone(acousticValue.Frequency, acousticValue.Level - gain.Levels.First());
        }
    }
}
