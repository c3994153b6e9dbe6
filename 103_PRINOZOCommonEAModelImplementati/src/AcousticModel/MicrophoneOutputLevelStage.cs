using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.EAModel.Implementation.AcousticModel
{
    /// <summary>
    /// Turns the sound pressure level at the microphone (dB SPL) into the microphone's output level
    /// (dBV): the sensitivity (dB re 1 V/Pa) is added and the 1 Pa reference level taken off. The
    /// microphone calibration is then subtracted, so that the calibrant reads as expected.
    /// </summary>
    public class MicrophoneOutputLevelStage : IModelStage, IDependencyResolutionListener
    {
        [NeedsDependency]
        private IModelInputMicrophoneData _microphoneData;

        [NeedsDependency]
        private IConstantSet _constantSet;

        /// <summary>
        /// A calibration given to the constructor is kept; otherwise the model's is injected.
        /// </summary>
        [NeedsDependency]
        private IMicrophoneCalibration _microphoneCalibration;

        private readonly bool _interpolateSensitivity;
        private readonly bool _forwardCalibrationChanges;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        /// <param name="logger">Not used; stages take it for symmetry.</param>
        /// <param name="microphoneCalibration">The calibration to apply instead of the model's.</param>
        /// <param name="interpolateSensitivity">Interpolates the sensitivity onto the input's
        /// frequencies; otherwise frequencies the sensitivity does not hold read 0 dB.</param>
        /// <param name="forwardCalibrationChanges">Whether a change of the calibration is a change of
        /// this stage.</param>
        public MicrophoneOutputLevelStage(ICategorizedLogger logger = null,
                                          IMicrophoneCalibration microphoneCalibration = null,
                                          bool interpolateSensitivity = true,
                                          bool forwardCalibrationChanges = true)
        {
            _microphoneCalibration = microphoneCalibration;
            _interpolateSensitivity = interpolateSensitivity;
            _forwardCalibrationChanges = forwardCalibrationChanges;
        }

        public IMicrophoneCalibration MicrophoneCalibration => _microphoneCalibration;

        public ModelStageType ModelStageType => ModelStageType.MicInput;

        public void OnDependenciesResolved()
        {
            _microphoneData.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            if (_forwardCalibrationChanges)
            {
                _microphoneCalibration.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            }
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            return ProcessTowardsEarSansCalibration(input) - _microphoneCalibration.Value;
        }

        /// <summary>
        /// The microphone output without the calibration: e.g. 60 dB SPL with a sensitivity of
        /// -35 dB re 1 V/Pa gives 60 - 35 - 94 = -69 dBV.
        /// </summary>
        public Spectrum ProcessTowardsEarSansCalibration(Spectrum input)
        {
            var sensitivity = _microphoneData.MicrophoneSensitivity
                              ?? throw new InvalidOperationException("MicrophoneSensitivity cannot be null.");
            sensitivity = _interpolateSensitivity
                ? sensitivity.AdaptWithInterpolation(input.Definition)
                : sensitivity.AdaptTo(input.Definition);
            var reference = _constantSet.GetConstant<IMicrophoneLevelUsedToMeasureDbv>(ConstantTargets.HiddenConstants).Value;
            return input + sensitivity - reference;
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var result = new DigitalInstrumentValues();
            result.Add("Microphone Sensitivity", _microphoneData.MicrophoneSensitivity);
            result.Add("Microphone Calibration", _microphoneCalibration.Value);
            return result;
        }
    }
}
