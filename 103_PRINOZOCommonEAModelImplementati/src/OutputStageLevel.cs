/*
 * Forwards towards-ear processing and model-input reporting to the model's AcousticOutput stage.
 * That stage is looked up in the injected full model on first use and kept. It is also subscribed
 * so that its changes are re-raised with this object as sender. Nothing is subscribed until one of
 * the two methods runs.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.Common.EAModel.Implementation
{
    public class OutputStageLevel : IModelCalculation, IModelChangeNotifier
    {
        [Common.ComponentFramework.NeedsDependency]
        private IModelStageCollection _fullModel;

        [NonSerialized] private IModelCalculation _acousticOutputStage;

        private IModelCalculation AcousticOutputStage
        {
            get
            {
                if (_acousticOutputStage == null)
                {
                    // Looked up and subscribed only once, because the field is set from then on.
                    _acousticOutputStage = _fullModel.GetStage(ModelStageType.AcousticOutput);
                    _acousticOutputStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _acousticOutputStage;
            }
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource,
            ref IntermediateModelData intermediateModelData)
        {
            return AcousticOutputStage.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return AcousticOutputStage.GetCurrentModelInputs();
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
