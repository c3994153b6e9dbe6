using System.Collections.Generic;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// Struct holds the data to be tracked for auto real ear measurement results.
    /// </summary>
    public struct AutoRealEarMeasurementData
    {
        /// <summary>
        /// Gets or sets the average REU curve.
        /// </summary>
        public SortedList<int, double> AverageRealEarUnaidedGain { get; set; }

        /// <summary>
        /// Gets or sets the raw REU curve.
        /// </summary>
        public SortedList<int, double> RawRealEarUnaidedGain { get; set; }

        /// <summary>
        /// Gets or sets the measured REU curve.
        /// </summary>
        public SortedList<int, double> MeasuredRealEarUnaidedGain { get; set; }

        /// <summary>
        /// Gets or sets the measured model error curve.
        /// </summary>
        public SortedList<int, double> MeasuredModelError { get; set; }

        /// <summary>
        /// Gets or sets the moderate pre REU curve.
        /// </summary>
        public SortedList<int, double> ModerateTargetPreMeasuredRealEarUnaidedGain { get; set; }

        /// <summary>
        /// Gets or sets the moderate post REU curve.
        /// </summary>
        public SortedList<int, double> ModerateTargetPostMeasuredRealEarUnaidedGain { get; set; }

        /// <summary>
        /// Gets or sets the moderate post REA curve.
        /// </summary>
        public SortedList<int, double> ModerateTargetPostRealEarAidedResponse { get; set; }

        /// <summary>
        /// Gets or sets the moderate pre REA curve.
        /// </summary>
        public SortedList<int, double> ModeratePreAdjustmentRealEarAidedResponse { get; set; }


        /// <summary>
        /// Gets or sets the moderate post REA curve.
        /// </summary>
        public SortedList<int, double> ModeratePostAdjustmentRealEarAidedResponse { get; set; }


        /// <summary>
        /// Gets or sets the moderate manual adjust validation curve.
        /// </summary>
        public SortedList<int, double> ModerateManualAdjustValidationResponse { get; set; }


    }
}
