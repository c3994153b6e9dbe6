/*
 * Calculation that forwards every call to the ReceiverInput stage of the injected model stage
 * collection. The stage is fetched lazily on first use, after dependency injection, and its
 * ModelChanged events are re-raised with this object as sender.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Delegates every call to the model's receiver stage: receiver input to coupler output.
    /// </summary>
    public class ReceiverOutputLevel : IModelCalculation
    {
        [NeedsDependency]
        private IModelStageCollection _fullModel;

        private IModelCalculation _receiverStage;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        private IModelCalculation ReceiverStage
        {
            get
            {
                // The stage is fetched and subscribed only once, so the forwarding handler is
                // attached a single time. Subscribers see no ModelChanged events until a
                // ProcessTowardsEar or GetCurrentModelInputs call first reads ReceiverStage.
                if (_receiverStage == null)
                {
                    _receiverStage = _fullModel.GetStage(ModelStageType.ReceiverInput);
                    _receiverStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _receiverStage;
            }
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            return ReceiverStage.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return ReceiverStage.GetCurrentModelInputs();
        }
    }
}
