using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters
{
    /// <summary>
    /// Same as the variant without receiver linearity, plus the stored CalReceiverLinearity array.
    /// </summary>
    public class FeedbackCancellationParametersGaltetoTD : FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity
    {
        /// <summary>
        /// Custom neutralised transducer responses, to be initialised as part of Feedback Cancellation calculations and stored.
        /// Used for zero receiver linearity calculations
        /// </summary>
        [ParameterAssociation("CalReceiverLinearity")]
        public double[] CalReceiverLinearity;
    }
}
