using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Provides the receiver input to a sensation level calculation
    /// </summary>
    public class ModelCorrectionToReceiverInput : IModelCalculation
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

        #region Model calculation interface (IModelCalculation)

        public Spectrum ProcessTowardsEar(
            Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            // The submodel is built on first call, because _fullModel is only set after injection.
            return Calculation.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
        }
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return Calculation.GetCurrentModelInputs();
        }
        #endregion Model calculation interface (IModelCalculation)

        private IModelCalculation Calculation
        {
            get
            {
                if (_calculation == null)
                {
                    // This submodel runs from AgcAndInputGain to EarStage, so it skips the
                    // microphone and Wola stages.
                    _calculation = _fullModel.SubModel(ModelStageType.AgcAndInputGain, ModelStageType.EarStage);
                    // Changes inside the submodel are re-raised as changes to this calculation.
                    _calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _calculation;
            }
        }
    }
}
