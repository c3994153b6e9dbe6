/*
 * Computes the per-frequency input stage level. The input goes through the microphone output stage
 * without calibration, then through the model correction stage if the full model has one. Both
 * stages are fetched lazily from the full model on first use, and their change events are
 * re-raised as this object's. No result is cached.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Implementation.AcousticModel;
using PRINOZO.Common.EAModel.Implementation.ElectricalFirmware;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Calculates the input stage level for each frequency
    /// </summary>
    public class InputStageLevel : IModelCalculation, IModelChangeNotifier
    {
        [NeedsDependency] private IModelStageCollection _fullModel;
        private MicrophoneOutputLevelStage _micStage;
        private ModelCorrectionStage _correctionStage;

        private MicrophoneOutputLevelStage MicStage
        {
            get
            {
                // The handler is attached only when the stage is first fetched, so repeated reads
                // do not stack handlers.
                if (_micStage == null)
                {
                    _micStage = _fullModel.GetStageByClass<MicrophoneOutputLevelStage>();
                    _micStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _micStage;
            }
        }

        private ModelCorrectionStage CorrectionStage
        {
            get
            {
                if (_correctionStage == null)
                {
                    _correctionStage = _fullModel.GetStageByClass<ModelCorrectionStage>();
                    // The correction stage may be absent. While it is null, the lookup is repeated
                    // on every access and no handler is attached.
                    if (_correctionStage != null)
                    {
                        _correctionStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                    }
                }
                return _correctionStage;
            }
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            Spectrum micResult = MicStage.ProcessTowardsEarSansCalibration(input);
            // With no correction stage, the uncalibrated microphone result is returned as it is.
            if (CorrectionStage == null)
                return micResult;
            return CorrectionStage.ProcessTowardsEar(micResult, modelInputSource, ref intermediateModelData);
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            // Only the microphone stage's inputs are reported; those of the correction stage are
            // not included.
            return MicStage.GetCurrentModelInputs();
        }

        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
