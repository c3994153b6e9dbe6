using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.AcousticTranslations.Implementation
{
    /// <summary>
    /// Tone level: a tone played at a digital level leaves the receiver at that level plus the
    /// receiver's output for a 0 dB input at the tone's frequency. The frequency passes unchanged.
    /// </summary>
    public class ToneLevelTranslator : AcousticParameterTranslator<Tone>
    {
        private IModelCalculations _modelCalculations;
        private IModelCalculation _receiverOutput;

        public ToneLevelTranslator(ParameterIdentifier parameterIdentifier) : base(parameterIdentifier)
        {
        }

        [NeedsDependency]
        private IModelCalculations ModelCalculations
        {
            get => _modelCalculations;
            set
            {
                _modelCalculations = value;
                _receiverOutput = _modelCalculations.GetModelCalculation(ModelCalculationType.ReceiverOutput);
                _receiverOutput.ModelChanged += (sender, args) => OnTranslationChanged();
            }
        }

        /// <summary>
        /// Example: a receiver output of 110 dB SPL at 1 kHz turns a -30 dB tone into 80 dB SPL.
        /// </summary>
        public override Tone ConvertDigitalToAcoustic(Tone digitalValue)
        {
            return new Tone(digitalValue.Frequency, digitalValue.Level + ReceiverOutputAt(digitalValue.Frequency));
        }

        public override Tone ConvertAcousticToDigital(Tone acousticValue)
        {
            return new Tone(acousticValue.Frequency, acousticValue.Level - ReceiverOutputAt(acousticValue.Frequency));
        }

        private double ReceiverOutputAt(int frequency)
        {
            return _receiverOutput.ProcessTowardsEar(new Tone(frequency, 0), MecoModelInputSource.Global).Level;
        }
    }
}
