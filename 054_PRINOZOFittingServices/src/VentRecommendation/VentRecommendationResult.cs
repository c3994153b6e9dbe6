/*
 * Immutable result that pairs a flag saying whether the current vent modeling is already optimized
 * with an integer index into the vent correction vectors.
 */
namespace PRINOZO.Fitting.Services.VentRecommendation
{
    public class VentRecommendationResult
    {
        public VentRecommendationResult(bool isCurrentVentOutModelingAlreadyOptimized,
                                        int ventCorrectionVectorIndex)
        {
            IsCurrentVentOutModelingAlreadyOptimized = isCurrentVentOutModelingAlreadyOptimized;
            VentCorrectionVectorIndex = ventCorrectionVectorIndex;
        }

        public bool IsCurrentVentOutModelingAlreadyOptimized { get; }

        /// <summary>
        /// The constructor stores the index as given, with no range check.
        /// </summary>
        public int VentCorrectionVectorIndex { get; }
    }
}
