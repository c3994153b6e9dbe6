using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation;

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.Implementation
{
    /// <summary>
    /// Result of leak detection
    /// </summary>
    public enum LeakDetectionResult
    {
        /// <summary>
        /// The more occluded condition is expected
        /// </summary>
        Expected = 0,

        /// <summary>
        /// More occlusion detected
        /// </summary>
        MoreOccluded = 1,

        /// <summary>
        /// More occlusion detected but results should be ignored.
        /// </summary>
        MoreOccludedIgnore = 2,

        /// <summary>
        /// More open condition detected
        /// </summary>
        MoreOpen = 3,

        /// <summary>
        /// Not in the ear condition detected
        /// </summary>
        NotInTheEar = 4
    }

    /// <summary>
    /// Provides the inserted earbud condition for leak detection
    /// </summary>
    public enum LeakDetectionEarbudCondition
    {
        /// <summary>
        /// All earbud types are supported
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Only Open earbuds are supported
        /// </summary>
        OpenBudSelected = 1,

        /// <summary>
        /// Only fully occluded type earbuds are supported
        /// </summary>
        FullyOccludedBudSelected = 2
    }
}

namespace PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3
{
    /// <summary>
    /// Algorithm that defines logic to detect a leak from acoustic modeling fit results
    /// </summary>
    public interface ILeakDetectionAlgorithm
    {
        /// <summary>
        /// Evaluates the condition of a fit to check for leak conditions
        /// </summary>
        /// <param name="predictedVentOut">Predicted vent out condition</param>
        /// <param name="nominalVentOut">Nominal vent out condition</param>
        /// <param name="earbudCondition">Condition of the earbud</param>
        /// <returns>The leak detection result</returns>
        LeakDetectionResult EvaluateLeakDetection(PRINOZO.Common.ComponentFramework.Data.Spectrum predictedVentOut, PRINOZO.Common.ComponentFramework.Data.Spectrum nominalVentOut, LeakDetectionEarbudCondition earbudCondition);
    }
}
