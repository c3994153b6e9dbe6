/*
 * Translates gain values per frequency element by offsetting them with the level the
 * gain-at-compression-threshold calculation produces for a tone at that element's frequency. The
 * memory used as model input comes from the parameter identifier's preset. Injecting
 * ModelCalculations fetches that calculation and subscribes to its ModelChanged, so listeners are
 * told when the offsets change.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class GainTranslator : IndexedAcousticParameterTranslator<double>
    {
        [NeedsDependency]
        private IModelSpectrumProvider _spectrumProvider;
        private IModelCalculations _modelCalculations;
        private IModelCalculation _gainAtCompressionThresholdEtc;
        private readonly int _memoryIndex;

        public GainTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
            // A missing preset selects memory index 0. The index is fixed for the translator's
            // lifetime.
            this._memoryIndex = parameterIdentifier.Preset ?? 0;
        }

        [NeedsDependency]
        private IModelCalculations ModelCalculations
        {
            get => _modelCalculations;

            set
            {
                _modelCalculations = value;
                // The setter must run before any conversion, because both conversions use this
                // calculation without a null check.
                _gainAtCompressionThresholdEtc =
                    _modelCalculations.GetModelCalculation(ModelCalculationType.GainAtCompressionThresholdEtc);
                _gainAtCompressionThresholdEtc.ModelChanged += (sender, args) => OnTranslationChanged();
            }
        }

        public override double ConvertElementDigitalToAcoustic(double digitalValue, int index)
        {
            // The stored index is mapped to a model input source again on each call.
            var modelInputSource = _memoryIndex.ToMecoModelInputSource();

            var spectrumDefinition = _spectrumProvider.GetMECOSpectrumDefinition();
            // The tone is built from the element's frequency and 0. For example, a model level of
            // 20 with digital 5 gives 25.
            return digitalValue + _gainAtCompressionThresholdEtc.ProcessTowardsEar(new Tone(spectrumDefinition[index], 0), modelInputSource).Level;
        }

        public override double ConvertElementAcousticToDigital(double acousticValue, int index)
        {
            var modelInputSource = _memoryIndex.ToMecoModelInputSource();
            var spectrumDefinition = _spectrumProvider.GetMECOSpectrumDefinition();
            // This subtracts the same model level, so acoustic 25 returns 5.
            return acousticValue - _gainAtCompressionThresholdEtc.ProcessTowardsEar(new Tone(spectrumDefinition[index], 0), modelInputSource).Level;
        }
    }
}
