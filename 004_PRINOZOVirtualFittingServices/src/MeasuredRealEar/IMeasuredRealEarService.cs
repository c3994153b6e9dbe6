using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.MeasuredRealEar
{
    /// <summary>
    /// Provides an interface to the object that handles processing
    /// a measured unaided gain from real ear equipment while ensuring
    /// data integrity based on the most recent estimate for the
    /// unaided gain simulator
    /// </summary>
    public interface IMeasuredRealEarService : IVirtualFittingService
    {
        /// <summary>
        /// Processes the measured real ear unaided gain alongside any
        /// changes asserted by application logic from either the independent
        /// calibration service or acoustic solver which will change the internal
        /// microphone calibrated feedback path
        /// </summary>
        /// <param name="measuredRealEarUnaidedGain">The measured real ear unaided gain</param>
        /// <returns>The final measured unaided gain</returns>
        Spectrum ProcessMeasuredRealEarUnaidedGain(Spectrum measuredRealEarUnaidedGain);

        /// <summary>
        /// Determines if a given measured real ear unaided gain spectrum passes the tolerance test
        /// given the stored estimate for the estimated real ear unaided gain for the specified condition
        /// </summary>
        /// <param name="measuredRealEarUnaidedGain">The measured real ear unaided gain to validate</param>
        /// <returns>True if the given measurement passes the tolerance test; otherwise false</returns>
        bool IsMeasuredRealEarUnaidedGainWithinTolerance(Spectrum measuredRealEarUnaidedGain);

        /// <summary>
        /// Validates the error from auto-calculated measured real ear performance
        /// according to the estimate given for the unaided gain
        /// </summary>
        /// <param name="autoRealEarModelError">The input modeling error</param>
        /// <returns>A value indicating whether the given modeling error is in tolerance</returns>
        bool IsModelErrorWithinTolerance(Spectrum autoRealEarModelError);
    }
}
