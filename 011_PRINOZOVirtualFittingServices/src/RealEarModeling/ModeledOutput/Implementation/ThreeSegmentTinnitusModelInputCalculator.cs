using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel.Inputs;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Provides model input calculation for three band (segment) model.
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.ITinnitusModelInputCalculator" />
    public class ThreeSegmentTinnitusModelInputCalculator : ITinnitusModelInputCalculator
    {
        /// <summary>
        /// Gets the model input spectrum for three band model.
        /// </summary>
        /// <param name="modelInputCircuitData">The model input circuit data.</param>
        /// <param name="modelInputReceiverData">The model input receiver data.</param>
        /// <returns>
        /// The <see cref="Spectrum" /> instance containing model input for three band model.
        /// </returns>
        public Spectrum GetTinnitusModelInput(
            IModelInputCircuitData modelInputCircuitData,
            IModelInputReceiverData modelInputReceiverData)
        {
            // The model input is the circuit output response plus the receiver sensitivity, both
            // in dB, summed per frequency of the spectra.
            return modelInputCircuitData.CircuitOutputResponse
                + modelInputReceiverData.ReceiverSensitivity;
        }
    }
}
