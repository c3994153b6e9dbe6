using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.Common.EAModel.Implementation.AcousticModel
{
    /// <summary>
    /// Turns the receiver input (dB re digital full scale) into the coupler output (dB SPL): the
    /// receiver sensitivity, the response of its receiver filter where one is fitted, the circuit's
    /// output response and the sensitivity reference are added.
    /// While saturation is prevented, no band exceeds the system saturation.
    /// </summary>
    public class ReceiverOutputLevelStage : IModelStage, IDependencyResolutionListener
    {
        [NeedsDependency]
        private IModelInputReceiverData _receiverData;

        [NeedsDependency]
        private IModelInputCircuitData _circuit;

        [NeedsDependency]
        private IConstantSet _constantSet;

        [NeedsDependency(Required = false)]
        private IModelInputLimitToSystemSaturation _limitProvider;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public ModelStageType ModelStageType => ModelStageType.ReceiverInput;

        public void OnDependenciesResolved()
        {
            _receiverData.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            _circuit.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
        }

        /// <summary>
        /// The output at digital full scale for each frequency of the definition.
        /// </summary>
        private Spectrum FullScaleOutput(SpectrumDefinition definition)
        {
            var sensitivity = (_receiverData.ReceiverSensitivity
                               ?? throw new InvalidOperationException("ReceiverSensitivity cannot be null."))
                .AdaptWithInterpolation(definition);
            var receiverFilter = _receiverData.HearClear2Response?.AdaptWithInterpolation(definition) ?? new Spectrum(definition);
            var circuitOutput = _circuit.CircuitOutputResponse?.AdaptWithInterpolation(definition) ?? new Spectrum(definition);
            var reference = _constantSet.GetConstant<IReceiverSensitivityReference>(ConstantTargets.ReceiverSensitivity).Value;
            return sensitivity + receiverFilter + circuitOutput + reference;
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            var output = input + FullScaleOutput(input.Definition);
            var saturation = _receiverData.SystemSaturation;
            return _limitProvider?.PreventSaturation == true && saturation != null
                ? Spectrum.SelectMinValues(output, saturation.AdaptWithInterpolation(input.Definition))
                : output;
        }

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var result = new DigitalInstrumentValues();
            result.Add("Receiver Sensitivity", _receiverData.ReceiverSensitivity);
            result.Add("HearClear2 Response", _receiverData.HearClear2Response);
            result.Add("Circuit Output Response", _circuit.CircuitOutputResponse);
            result.Add("Receiver Sensitivity Reference Constant", _constantSet.GetConstant<IReceiverSensitivityReference>(ConstantTargets.ReceiverSensitivity).Value);
            return result;
        }
    }
}
