using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3.Implementation;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3
{
    /// <summary>
    /// Provides the Interface for new Acoustic Model Optimization Service
    /// </summary>
    public interface IAcousticModelOptimizationV3Service : IVirtualFittingService
    {
        /// <summary>
        /// Gets the inward facing microphone impulse response measured by the device
        /// </summary>
        Spectrum InwardFacingMicImpulseResponse { get; }

        /// <summary>
        /// Sets the raw measurements to process these into the calculation of the new impulse response.
        /// </summary>
        /// <param name="denormalizedResponse">Denormalized response of the driven stimulus.</param>
        /// <param name="scaledStimulus">The scaled stimulus.</param>
        void SetInwardFacingMicMeasurements(IReadOnlyList<double> denormalizedResponse, IReadOnlyList<double> scaledStimulus);

        /// <summary>
        /// Generates auto fit results
        /// </summary>
        /// <param name="deviceSpecificReceiverSensitivity">The device specific receiver sensitivity.</param>
        /// <returns>PRINOZO.VirtualFitting.Features.MeasuredRealEarData.AutoFitResult.</returns>
        AutoFitResult GenerateAutoFitResult(Spectrum deviceSpecificReceiverSensitivity);

        /// <summary>
        /// Processes the results.
        /// </summary>
        /// <param name="modelPredictionResult">The model prediction result.</param>
        /// <param name="wearDetectionResult">The wear detection result.</param>
        /// <param name="leakDetectionResult">The leak detection result.</param>
        /// <param name="unreliableMeasurementResult">The unreliable measurement result.</param>
        /// <returns>PRINOZO.VirtualFitting.Features.MeasuredRealEarData.AutoFitResult.</returns>
        AutoFitResult ProcessResults(ModelPredictionResult modelPredictionResult, WearDetectionResult wearDetectionResult, LeakDetectionResult leakDetectionResult, UnreliableMeasurementResult unreliableMeasurementResult);
    }
}
