using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Provides a calculation which returns microphone input (dB diffuse field) to receiver input (dB closed coupler RMS).  This is used for level based thresholds.
    /// </summary>
    /// <seealso cref="PRINOZO.Common.ComponentFramework.IModelCalculation" />
    public class MicrophoneInputToReceiverInput : IModelCalculation
    {
        // Dependency
        [NeedsDependency]
        private IModelStageCollection _fullModel;

        // Fields
        private IModelCalculation _calculation;

        #region IModelCalculation properties and event handling

        /// <summary>
        /// Raised when a change is made to any of my underlying model inputs or calculations which affects my results
        /// </summary>
        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion IModelCalculation properties and event handling

        /// <summary>
        /// This is created on first use because _fullModel is injected after construction.
        /// </summary>
        private IModelCalculation Calculation
        {
            get
            {
                if (_calculation == null)
                {
                    // Get the model involving the microphone and ear stages
                    _calculation = _fullModel.SubModel(ModelStageType.Wola, ModelStageType.EarStage);
                    // Changes anywhere from Wola to EarStage are re-raised here as this
                    // calculation's changes.
                    _calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _calculation;
            }
        }

        #region Model calculation interface (IModelCalculation)

        /// <summary>
        /// This passes straight through to the Wola-to-EarStage submodel with no extra adjustment.
        /// </summary>
        public Spectrum ProcessTowardsEar(
            Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            return Calculation.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
        }
        
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return Calculation.GetCurrentModelInputs();
        }
        #endregion Model calculation interface (IModelCalculation)
    }
}
