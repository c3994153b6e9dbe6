/*
 * Computes a per-bin gain in dB for the microphone plus the firmware input path. A zero spectrum
 * on the model's input definition goes through the firmware level-detector gain-adjustment stage.
 * Microphone sensitivity, the factory dBV measurement level and the microphone calibration value
 * are then folded into each bin. The levels of the caller's input spectrum are not used. Change
 * events from the microphone data, the calibration and the firmware stage are all re-raised as
 * this calculation's ModelChanged.
 */
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Outputs the gain applied for the microphone / forward firmware FFT bins (used for bilaterals)
    /// </summary>
    public class MicrophonePlusElectricalInputGain : IModelCalculation, IDependencyResolutionListener
    {
        // Declared Dependencies
        [NeedsDependency]
        private readonly IConstantSet _constantSet;
        [NeedsDependency]
        private readonly IModelInputMicrophoneData _microphoneData;
        [NeedsDependency]
        private IModelSpectrumProvider _modelSpectrumProvider;
        [NeedsDependency]
        private IModelStageCollection _fullModel;
        [NeedsDependency(Rebindable = true)]
        private readonly IMicrophoneCalibration _microphoneCalibration;

        // Calculated Dependencies
        private IModelCalculation _firmwareInputStage;

        // Fields
        private SpectrumDefinition _calculationDefinition;

        #region IModelCalculation properties and event handling

        /// <summary>
        /// Raised when a change is made to any of my underlying model inputs or calculations which affects my results
        /// </summary>
        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion IModelCalculation properties and event handling

        #region Construction and dependency resolution

        /// <summary>
        /// The firmware stage is subscribed only when FirmwareInputStage is first read, so its
        /// changes are forwarded only from then on.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _microphoneData.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            _microphoneCalibration.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
        }

        #endregion Construction and dependency resolution

        #region Internal calculations

        private IModelCalculation FirmwareInputStage
        {
            get
            {
                if (_firmwareInputStage == null)
                {
                    // The stage is fetched once on first use and then cached, so the handler below
                    // is attached only once.
                    _firmwareInputStage = _fullModel.GetStage(ModelStageType.FirmwareInputLevelsDetectorGainAdjustment);
                    _firmwareInputStage.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
                }
                return _firmwareInputStage;
            }
        }

        private SpectrumDefinition CalculationDefinition
        {
            get
            {
                if (_calculationDefinition == null)
                {
                    // Cached on first read, so a later change of definition by the provider is not
                    // picked up here.
                    _calculationDefinition = _modelSpectrumProvider.GetInputSpectrumDefinition();
                }
                return _calculationDefinition;
            }
        }

        #endregion Internal calculations

        #region Model calculation interface (IModelCalculation)

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            // A zero-level spectrum is used as the stage input, so the stage output is its own
            // per-bin gain.
            var output = new Spectrum(CalculationDefinition);

            // Reading Value may run the calibration calculation if no cached result exists.
            var microphoneCalibration = _microphoneCalibration.Value;
            var microphoneSensitivity = _microphoneData.MicrophoneSensitivity;
            var microphoneLevelUsedToMeasureDbv = _constantSet.GetConstant<IMicrophoneLevelUsedToMeasureDbv>(ConstantTargets.FactoryCal).Value;
            var firmwareGain = FirmwareInputStage.ProcessTowardsEar(output, modelInputSource, ref intermediateModelData).ValuesList.ToArray();
            for (int i = 0; i < firmwareGain.Length; i++)
            {
                // Sensitivity is indexed by position, so it must have at least as many bins as the
                // calculation definition. For example, sensitivity -40, measurement level 94,
                // firmware gain 10 and calibration 2 give -40 - 94 + 10 - 2 = -126 dB.
                firmwareGain[i] = microphoneSensitivity.GetLevel(i) - microphoneLevelUsedToMeasureDbv + firmwareGain[i] - microphoneCalibration;
            }
            // The result is always on CalculationDefinition, whatever definition the input has.
            return new Spectrum(firmwareGain, CalculationDefinition);
        }
        
        /// <inheritdoc />
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var modelDataAndMetadata = new DigitalInstrumentValues();

            // Cal met is a 1-value spectrum 
            ParameterIdentifier calibMetName = "microphoneCalibration";
            // Constant set value for level at which microphone was calibrated at (for dbv conversion)
            ParameterIdentifier factoryCalMetName = "MicrophoneLevelUsedToMeasureDbv";

            // This is the same calibration value that ProcessTowardsEar subtracts from each bin.
            modelDataAndMetadata.Add(calibMetName, _microphoneCalibration.Value);
            modelDataAndMetadata.Add(factoryCalMetName, _constantSet.GetConstant<IMicrophoneLevelUsedToMeasureDbv>(ConstantTargets.FactoryCal).Value);
            modelDataAndMetadata.Add("Microphone Sensitivity", _microphoneData.MicrophoneSensitivity);
            modelDataAndMetadata.AddRange(FirmwareInputStage.GetCurrentModelInputs());

            return modelDataAndMetadata;
        }

        #endregion Model calculation interface (IModelCalculation)
    }
}
