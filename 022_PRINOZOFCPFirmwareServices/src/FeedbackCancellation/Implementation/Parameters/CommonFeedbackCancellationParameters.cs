using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    /// <summary>
    /// Bulk delay bookkeeping shared by every chip family. Each field is mapped by its
    /// ParameterAssociation name, so renaming the field is safe but changing the string breaks
    /// storage mapping.
    /// </summary>
    public class CommonFeedbackCancellationParameters
    {
        /// <summary>
        /// Calculated Feedback Canceler bulk delay from previous mean calculation
        /// </summary>
        [ParameterAssociation("CalFBCBulkDelayPrevMean")]
        public int CalFBCBulkDelayPrevMean;

        /// <summary>
        /// Calculated Feedback Canceler bulk delay from current mean calculation
        /// </summary>
        [ParameterAssociation("CalFBCBulkDelayCurrentMean")]
        public int CalFBCBulkDelayCurrentMean;

        /// <summary>
        /// Number of bulk delay calculations performed in the field
        /// </summary>
        [ParameterAssociation("CalFBCBulkDelayInFieldCount")]
        public int CalFBCBulkDelayInFieldCount;

        /// <summary>
        /// Total number of bulk delay calculations performed in the field (including while in cal mode)
        /// </summary>
        [ParameterAssociation("CalFBCBulkDelayOverallInFieldCount")]
        public int CalFBCBulkDelayOverallInFieldCount;
    }
}
