/*
 * Computes receiver-input levels by running the injected model from the ReceiverModel stage
 * through Output. First it runs the model's FirmwareInputPowerWidebandStage on a spectrum built
 * from Broadband100 and discards that output. The only effect of that call is on
 * intermediateModelData, which gains a recorded firmware input and is created if it was null. Both
 * stages are resolved lazily, and their changes are re-raised as this object's ModelChanged.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;
using System;

namespace PRINOZO.Common.EAModel.Implementation
{
    public class ReceiverInputFromDetectorLevel : IModelCalculation, IModelChangeNotifier
    {
        [NeedsDependency]
        private IModelStageCollection _fullModel;

        [NonSerialized] private IModelCalculation _calculation;
        [NonSerialized] private IModelCalculation _firmwareInputStage;

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource,
            ref IntermediateModelData intermediateModelData)
        {
            // Runs first, so the sub model below receives intermediateModelData already holding
            // the firmware input record.
            FirmwareInputStage.ProcessTowardsEar(
                new Spectrum(SpectrumDefinition.Broadband100), modelInputSource,
                ref intermediateModelData);
            return Calculation.ProcessTowardsEar(input, modelInputSource, ref intermediateModelData);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            return Calculation.GetCurrentModelInputs();
        }

        private IModelCalculation Calculation
        {
            get
            {
                if (_calculation == null)
                {
                    // The sub model spans the stages from ReceiverModel to Output.
                    _calculation = _fullModel.SubModel(ModelStageType.ReceiverModel,
                        ModelStageType.Output);
                    _calculation.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _calculation;
            }
        }

        private IModelCalculation FirmwareInputStage
        {
            get
            {
                if (_firmwareInputStage == null)
                {
                    // Looked up by class, not by stage type.
                    _firmwareInputStage =
                        _fullModel.GetStageByClass<FirmwareInputPowerWidebandStage>();
                    _firmwareInputStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _firmwareInputStage;
            }
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
