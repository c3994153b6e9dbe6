/*
 * Converts a per-band noise manager value between digital and acoustic by adding or subtracting
 * the level that the input-to-level-detect model calculation produces for a 0 dB tone at the
 * indexed MECO frequency.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    public class NoiseManagerTranslator : IndexedAcousticParameterTranslator<double>
    {
        private IModelCalculations _modelCalculations;
        private IModelCalculation _inputToLevelDetect;

        [NeedsDependency]
        private readonly IModelSpectrumProvider _spectrumProvider;

        public NoiseManagerTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        /// <summary>
        /// The injector's assignment fetches the calculation and subscribes to its ModelChanged, so
        /// conversions can only run after this setter has been called.
        /// </summary>
        [NeedsDependency]
        private IModelCalculations ModelCalculations
        {
            get { return _modelCalculations; }
            set
            {
                _modelCalculations = value;
                _inputToLevelDetect = _modelCalculations.GetModelCalculation(ModelCalculationType.InputToLevelDetect);
                _inputToLevelDetect.ModelChanged += (sender, args) => OnTranslationChanged();
            }
        }

        public override double ConvertElementDigitalToAcoustic(double digitalValue, int index)
        {
            var inputSource = MecoModelInputSource.Global;
            var mecoSpectrumDefinition = _spectrumProvider.GetMECOSpectrumDefinition();

            // Because the probe tone has level 0, the returned level is used directly as the
            // offset. For example, digital 10 with a returned level of -5 gives acoustic 5. The
            // index must be valid for the MECO spectrum definition.
            return digitalValue + _inputToLevelDetect.ProcessTowardsEar(new Tone(mecoSpectrumDefinition[index], 0.0), inputSource).Level;
        }

        public override double ConvertElementAcousticToDigital(double acousticValue, int index)
        {
            var inputSource = MecoModelInputSource.Global;
            var mecoSpectrumDefinition = _spectrumProvider.GetMECOSpectrumDefinition();

            // Exact inverse of the forward conversion: 5 minus -5 gives back 10.
            return acousticValue - _inputToLevelDetect.ProcessTowardsEar(new Tone(mecoSpectrumDefinition[index], 0.0), inputSource).Level;
        }
    }
}
