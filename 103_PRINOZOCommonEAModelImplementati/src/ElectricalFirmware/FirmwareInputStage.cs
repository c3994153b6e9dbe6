/*
 * Applies the input circuit to a dB spectrum. Each bin gets the circuit's input response at that
 * bin plus one gain, the sum of the preamplifier gain and the decimation filter. The response is
 * validated against the model input definition once and cached, then interpolated onto the
 * caller's definition whenever the bin counts differ. A circuit change clears the cache and is
 * re-raised as this stage's ModelChanged, so the next call validates again.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;

namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware
{
    public class FirmwareInputStage : IModelStage, IDependencyResolutionListener
    {
        [NeedsDependency]
        private readonly IModelInputCircuitData _circuit;
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;

        /// <summary>
        /// Cleared whenever the circuit raises ModelChanged.
        /// </summary>
        [NonSerialized] private Spectrum _circuitInputResponse;

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public void OnDependenciesResolved()
        {
            _circuit.ModelChanged += (sender, args) =>
            {
                _circuitInputResponse = null;
                ModelChanged?.Invoke(this, args);
            };
        }

        public FirmwareInputStage(ICategorizedLogger logger = null)
        {
        }

        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource,
            ref IntermediateModelData intermediateModelData)
        {
            // Example: an input of 70 dB, a response of -3 dB, a preamplifier gain of 20 and a
            // decimation filter of -2 give 70 - 3 + 18 = 85 dB.
            var inputGain = ElectricalInputGainIndBv;
            var inputVoltageResponse = CircuitInputResponse;
            // Only bin counts are compared; definitions of equal length but different frequencies
            // are combined bin by bin without resampling.
            var requiresResampling = inputVoltageResponse.Count != input.Definition.Count;

            if (requiresResampling)
                inputVoltageResponse = CircuitInputResponse.AdaptWithInterpolation(input.Definition);
            var output = new double[input.Count];
            for (int i = 0; i < input.Count; i++)
            {
                output[i] = input.GetLevel(i) + inputVoltageResponse.GetLevel(i) + inputGain;
            }
            return new Spectrum(output, input.Definition);
        }

        private Spectrum CircuitInputResponse
        {
            get
            {
                // Validated against the model input definition and cached; a circuit
                // change clears this cache.
                if (_circuitInputResponse == null)
                    _circuitInputResponse = ModelInputDataValidationService.Common
                        .ValidateModeledInputSpectrum(_circuit.CircuitInputResponse, 
                        _modelSpectrumProvider.GetInputSpectrumDefinition(), "Circuit input response", false);
                return _circuitInputResponse;
            }
        }

        /// <summary>
        /// Sum in dB of two circuit values, read fresh on each access.
        /// </summary>
        private double ElectricalInputGainIndBv => _circuit.PreAmplifierGain + _circuit.DecimationFilter;

        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var result = new DigitalInstrumentValues();
            // Reading the response here also fills the cache.
            result.Add("Circuit Input Response", CircuitInputResponse);
            result.Add("Circuit PreAmplifier Gain", _circuit.PreAmplifierGain);
            result.Add("Circuit Decimation Filter", _circuit.DecimationFilter);

            return result;
        }

        public ModelStageType ModelStageType => ModelStageType.InputCircuit;
    }
}
