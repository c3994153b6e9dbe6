using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3
{
    /// <summary>
    /// Algorithm that uses a TALNOMEX based model to 
    /// perform an acoustic model optimization
    /// </summary>
    public interface IModelPredictionAlgorithm
    {
        /// <summary>
        /// Calculates the model-based prediction for the acoustic path response information given the inward impulse response
        /// and device specific sensitivity.
        /// </summary>
        /// <param name="inwardMicImpulseResponse">Inward microphone impulse response</param>
        /// <param name="deviceSpecificReceiverSensitivity">Device-specific receiver sensitivity</param>
        /// <returns>The data structure containing the predicted HA-RECD information</returns>
        ModelPredictionResult CalculateModelingPrediction(IReadOnlyList<double> inwardMicImpulseResponse, PRINOZO.Common.ComponentFramework.Data.Spectrum deviceSpecificReceiverSensitivity);
    }
}
