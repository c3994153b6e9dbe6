namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.EAModel.Inputs;
    using Spectrum = PRINOZO.Common.ComponentFramework.Data.Spectrum;

    /// <summary>This class defines the Tinnitus model input calculations for 4 segment devices.</summary>
    public class FourSegmentTinnitusModelInputCalculator : ITinnitusModelInputCalculator
    {
        /// <summary> Returns the model input spectrum for the tinnitus calculation.</summary>
        /// <param name="modelInputCircuitData">Inputs for the circuit response.</param>
        /// <param name="modelInputReceiverData">Inputs for the receiver response.</param>
        /// <returns>A Spectrum that can be used as the input to the Tinnitus simulation.</returns>
        public Spectrum GetTinnitusModelInput(IModelInputCircuitData modelInputCircuitData, IModelInputReceiverData modelInputReceiverData)
        {
            // The four segments platforms introduce some bump around 6.3 kHz ~ 9.4 kHz on receiver intensity
            // that cause the tinnitus masking to artificially rise in that range.
            return modelInputCircuitData.CircuitOutputResponse +
                   modelInputReceiverData.ReceiverSensitivity +
                   modelInputReceiverData.GetHearClear2Response(modelInputReceiverData.ReceiverSensitivity.Definition);
        }
    }
}
