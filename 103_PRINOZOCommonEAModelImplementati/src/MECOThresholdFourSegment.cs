using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.EAModel.Implementation
{
    /// <summary>
    /// Calculations for conversion from microphone input levels to complex electrical stimulus level suitable for application to ear simulator inputs (after EAR block)
    /// When used for threshold search this is the same as MECO GT algorithm.
    /// It applies acoustical microphone sensitivity, the calibration laevel dB back to what we expect the mic to have calibrated at,
    /// and acoustical circuit input response.
    /// </summary>
    public class MECOThresholdFourSegment : IModelCalculation, IDependencyResolutionListener
    {
        // Deps
        [NeedsDependency] private readonly IModelInputMicrophoneData _microphoneData;
        /// <summary>
        /// The circuit response must share the microphone sensitivity's bin layout, because its
        /// levels are added to the sensitivity by index and its definition is used to rebuild the
        /// result.
        /// </summary>
        [NeedsDependency] private readonly IModelInputCircuitData _circuit;

        // Constants for calibration test calculation
        private const int CalFrequencyHz = 1000;
        /// <summary>
        /// The calibration level is in dBFS and is subtracted in ProcessTowardsEar, which adds 26.9
        /// dB to each tone.
        /// </summary>
        private const double CalLevelDbfs = -26.9d;
        /// <summary>
        /// This level is added to each tone. Together with CalLevelDbfs it gives a fixed offset of
        /// 26.9 + 85 = 111.9 dB.
        /// </summary>
        private const double CalibrationInputLeveldB = 85.0;

        #region IModelCalculation properties and event handling

        /// <summary>
        /// Raised when a change is made to any of my underlying model inputs or calculations which affects my results
        /// </summary>
        public event System.EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion IModelCalculation properties and event handling

        #region Construction and dependency resolution

        public void OnDependenciesResolved()
        {
            // Changes in the sensitivity or circuit inputs are re-raised with this calculation as
            // the sender, so callers only need to listen here.
            _microphoneData.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
            _circuit.ModelChanged += (sender, args) => ModelChanged?.Invoke(this, args);
        }

        #endregion Construction and dependency resolution
        
        #region Processing Logic

        /// <summary>
        /// Each output tone is the input level plus 111.9 dB plus the sensitivity and circuit
        /// response, shifted so that this sum is 0 dB at 1 kHz. For example, an input of -30 dB
        /// with a normalised response of +2 dB gives -30 + 26.9 + 2 + 85 = 83.9 dB.
        /// </summary>
        public Spectrum ProcessTowardsEar(Spectrum input, MecoModelInputSource modelInputSource, ref IntermediateModelData intermediateModelData)
        {
            Spectrum circuitResponse = _circuit.CircuitInputResponse;
            // Get the microphone sensitivity from the microphone provider
            IReadOnlyList<double> micSensList = _microphoneData.MicrophoneSensitivity.ValuesList;
            // This works on a copy so the shared sensitivity list is never changed by the loops
            // below.
            double[] calculatedMicLevels = micSensList.ToArray(micSensList.Count);

            // Add in the circuit response
            for (int i = 0; i < calculatedMicLevels.Length; i++)
            {
                // Both spectra are in dB, so adding them here cascades the two gains.
                calculatedMicLevels[i] += circuitResponse.GetLevel(i);
            }

            // Adjust the level to get 0dB at CalFrequencyHz
            int indexForCalFreq = circuitResponse.Definition.IndexForFrequency(CalFrequencyHz);
            // This value is read before the loop below, which subtracts it from every bin,
            // including the 1 kHz bin itself.
            var valueAtCalFrequency = calculatedMicLevels[indexForCalFreq];

            for (int i = 0; i < calculatedMicLevels.Length; i++)
            {
                // Now normalise it back to 0 at the cal frequency
                calculatedMicLevels[i] -= valueAtCalFrequency;
            }

            // Adapt this adjusted spectrum to the input definition
            var calculatedSpec = new Spectrum(calculatedMicLevels, circuitResponse.Definition, true)
                .AdaptWithInterpolation(input.Definition);
            // The values are copied because they are overwritten in place below.
            IReadOnlyList<double> adaptedSpecValues = calculatedSpec.ValuesList;
            double[] adaptedCalValues = adaptedSpecValues.ToArray(adaptedSpecValues.Count);

            // Add on an offset from CalLevelDbfs + CalibrationInputLeveldB
            // For each tone in the input model spectrum (which is the result of the
            // HybridToAcoustic stage) add the offset (accounting for the signal level)
            for (int i = 0; i < adaptedCalValues.Length; i++)
            {
                // The index follows the input definition, which the adapted spectrum now shares.
                adaptedCalValues[i] = input.GetLevel(i) - CalLevelDbfs + adaptedCalValues[i] + CalibrationInputLeveldB;
            }

            return new Spectrum(adaptedCalValues, input.Definition, true);
        }

        /// <summary>
        /// This reports the inputs and both calibration constants, so the offset applied above can
        /// be traced.
        /// </summary>
        public DigitalInstrumentValues GetCurrentModelInputs()
        {
            var modelDataAndMetadata = new DigitalInstrumentValues();
            modelDataAndMetadata.Add("Microphone Sensitivity", _microphoneData.MicrophoneSensitivity);
            modelDataAndMetadata.Add("Circuit Input Response", _circuit.CircuitInputResponse);
            modelDataAndMetadata.Add("Microphone Calibration Input Level dB", CalibrationInputLeveldB);
            modelDataAndMetadata.Add("Microphone Calibration Level dBFS", CalLevelDbfs);

            return modelDataAndMetadata;
        }

        #endregion Processing Logic
    }
}
