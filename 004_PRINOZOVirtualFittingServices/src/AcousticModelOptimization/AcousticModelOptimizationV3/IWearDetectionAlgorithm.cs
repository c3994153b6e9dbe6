using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3
{
    /// <summary>
    /// Wear detection algorithm
    /// </summary>
    public interface IWearDetectionAlgorithm
    {
        /// <summary>
        /// Evaluates the wear detection.
        /// </summary>
        /// <param name="predictedVentOut">The predicted vent out response.</param>
        /// <param name="nominalOpenVentOut">The vent out response based on nominal RECD and 2cc fit placeholder.</param>
        /// <returns>WearDetectionResult the result of the wear detection algorithm</returns>
        WearDetectionResult EvaluateWearDetection(Spectrum predictedVentOut, Spectrum nominalOpenVentOut);
    }
}
