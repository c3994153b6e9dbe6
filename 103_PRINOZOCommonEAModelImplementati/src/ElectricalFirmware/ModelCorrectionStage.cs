/*
 * Adds a single correction factor, taken from the output processing constants, to every level of
 * the input spectrum. The factor is read on first use and cached, so this stage does not see later
 * changes to the constant.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware {
    public class ModelCorrectionStage : IModelStage, IModelCalculation, IModelChangeNotifier {
        [NeedsDependency]
        private readonly IConstantSet _constantSet;

        /// <summary>
        /// Null until ModelCorrectionFactor is first read, and holds the fetched constant from then
        /// on.
        /// </summary>
        private double? _modelCorrectionFactor;

        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <summary>
        /// Source and intermediate data are ignored. For example, a factor of -3 turns levels 60
        /// and 70 into 57 and 67.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData) {
            var modelCorrectionFactor = ModelCorrectionFactor;
            var output = new double[input.Count];
            for (var n = 0; n < input.Count; n++) {
                output[n] = input.GetLevel(n) + modelCorrectionFactor;
            }

            return new Spectrum(output, input.Definition);
        }

        public DigitalInstrumentValues GetCurrentModelInputs() {
            var output = new DigitalInstrumentValues();
            output.Add("ModelCorrectionFactor", ModelCorrectionFactor);
            return output;
        }

        #region IModelStage Implementation

        public ModelStageType ModelStageType => ModelStageType.ModelCorrectionStage;

        #endregion

        /// <summary>
        /// The constant set must be bound before the first read.
        /// </summary>
        private double ModelCorrectionFactor {
            get {
                if (!_modelCorrectionFactor.HasValue) {
                    _modelCorrectionFactor = _constantSet.GetConstant<IModelCorrectionFactor>(ConstantTargets.OutputProcessing).Value;
                }

                return _modelCorrectionFactor.Value;
            }
        }
    }
}
