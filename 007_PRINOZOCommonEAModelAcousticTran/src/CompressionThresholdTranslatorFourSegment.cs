/*
 * Translates compression threshold values per element by offsetting them with the level the
 * compression threshold calculation produces for a tone at that element's frequency. Memory 1 is
 * always used as the input source. The calculation is fetched from the injected factory on the
 * first conversion and then kept. The model is evaluated again on every conversion, and this class
 * subscribes to no change events.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class CompressionThresholdTranslatorFourSegment : IndexedAcousticParameterTranslator<double>
    {
        private IModelCalculation _compressionThresholdCalculation;
        [NeedsDependency] private readonly IModelSpectrumProvider _spectrumProvider;
        private IModelCalculations _calculationFactory;

        public CompressionThresholdTranslatorFourSegment(ParameterIdentifier parameterIdentifier) : base(
            parameterIdentifier)
        {
        }

        [NeedsDependency]
        public IModelCalculations ModelCalculations
        {
            get => _calculationFactory;
            set => _calculationFactory = value;
        }

        public override double ConvertElementDigitalToAcoustic(double digitalValue, int index)
        {
            // ModelCalculations must be injected before converting; otherwise CreateModel leaves
            // the calculation null.
            CreateModel();

            var modelInputSource = MecoModelInputSource.Memory1;

            var spectrumDefinition = _spectrumProvider.GetMECOSpectrumDefinition();
            // The tone is built from the element's frequency and 0. For example, a model output of
            // 48 with digital 3 gives 51.
            return digitalValue + _compressionThresholdCalculation
                       .ProcessTowardsEar(new Tone(spectrumDefinition[index], 0), modelInputSource).Level;
        }

        public override double ConvertElementAcousticToDigital(double acousticValue, int index)
        {
            CreateModel();

            var modelInputSource = MecoModelInputSource.Memory1;
            var spectrumDefinition = _spectrumProvider.GetMECOSpectrumDefinition();
            // This subtracts the same model level, so acoustic 51 returns 3.
            return acousticValue - _compressionThresholdCalculation
                       .ProcessTowardsEar(new Tone(spectrumDefinition[index], 0), modelInputSource).Level;
        }

        private void CreateModel()
        {
            // The calculation is fetched only once, so a later change to ModelCalculations does
            // not replace it.
            if (_compressionThresholdCalculation == null && _calculationFactory != null)
            {
                _compressionThresholdCalculation =
                    _calculationFactory.GetModelCalculation(ModelCalculationType.CompressionThreshold);
            }
        }
    }
}
