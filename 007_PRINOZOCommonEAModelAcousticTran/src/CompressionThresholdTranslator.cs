using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    /// <summary>
    /// Offsets the digital value by the model's level-detector input level at the requested
    /// spectrum index.
    /// </summary>
    public class CompressionThresholdTranslator : IndexedAcousticParameterTranslator<double>
    {
        private IModelCalculations _calculationFactory;
        private IModelCalculation _mecoThresholdCalculation;
        private Spectrum _inputToLevelDetectForLTASSSpectrum;

        public CompressionThresholdTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        [NeedsDependency]
        private IModelCalculations ModelCalculations
        {
            get => _calculationFactory;

            // Setting this dependency fetches the calculation and subscribes to it; setting it
            // more than once adds another handler.
            set
            {
                _calculationFactory = value;
                _mecoThresholdCalculation =
                    _calculationFactory.GetModelCalculation(ModelCalculationType.CompressionThreshold);
                _mecoThresholdCalculation.ModelChanged += (sender, args) =>
                    {
                        // The cached spectrum is cleared before listeners are told, so that they
                        // read fresh levels.
                        _inputToLevelDetectForLTASSSpectrum = null;
                        OnTranslationChanged();
                    }
                    ;
            }
        }

        private Spectrum InputToLevelDetectForLTASSSpectrum
        {
            get
            {
                if (_inputToLevelDetectForLTASSSpectrum == null)
                {
                    // This intermediate data is only an out argument and is discarded.
                    var notForCalc = new IntermediateModelData();
                    // The model is run once with no input and the spectrum is cached until the
                    // model changes.
                    _inputToLevelDetectForLTASSSpectrum = _mecoThresholdCalculation.ProcessTowardsEar(null, MecoModelInputSource.Global, ref notForCalc);
                }
                
                return _inputToLevelDetectForLTASSSpectrum;
            }
        }
        
        public override double ConvertElementDigitalToAcoustic(double digitalValue, int index)
        {
            // Example: a level of 40 dB at the index and digital 10 give 50 dB.
            return InputToLevelDetectForLTASSSpectrum.Levels[index] + digitalValue;
        }

        public override double ConvertElementAcousticToDigital(double acousticValue, int index)
        {
            return acousticValue - InputToLevelDetectForLTASSSpectrum.Levels[index];
        }
    }
}
