// Stand-in: the processing of a measured real-ear unaided gain and its tolerance tests are an algorithm
// no file holds (no tolerances, no smoothing, no calibration rule is given). Every call refuses, so the
// real-ear measurement branch that needs it fails at run time (see README).
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.MeasuredRealEar.Implementation
{
    public class MeasuredRealEarService : IMeasuredRealEarService
    {
        public Spectrum ProcessMeasuredRealEarUnaidedGain(Spectrum measuredRealEarUnaidedGain)
            => throw new NotSupportedException("The measured real-ear unaided gain processing is not available.");

        public bool IsMeasuredRealEarUnaidedGainWithinTolerance(Spectrum measuredRealEarUnaidedGain)
            => throw new NotSupportedException("The measured real-ear unaided gain tolerance test is not available.");

        public bool IsModelErrorWithinTolerance(Spectrum autoRealEarModelError)
            => throw new NotSupportedException("The real-ear model error tolerance test is not available.");
    }
}
