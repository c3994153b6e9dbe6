using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation
{
    /// <summary>
    /// Class which represents the feedback cancellation sensitivity options.
    /// </summary>
    public class FeedbackCancellationSensitivity : StringEnumerationBase<FeedbackCancellationSensitivity>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackCancellationSensitivity" /> class.
        /// </summary>
        public FeedbackCancellationSensitivity()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackCancellationSensitivity" /> class.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public FeedbackCancellationSensitivity(string setting)
            : base(setting)
        {
        }

        /// <summary>
        /// Gets the <see cref="FeedbackCancellationSensitivity"/> instance representing the <see cref="FeedbackCancellationSensitivity.Low"/> Parameter value.
        /// </summary>
        public static FeedbackCancellationSensitivity Low { get; } = new FeedbackCancellationSensitivity("Low");

        /// <summary>
        /// Gets the <see cref="FeedbackCancellationSensitivity"/> instance representing the <see cref="FeedbackCancellationSensitivity.High"/> Parameter value.
        /// </summary>
        public static FeedbackCancellationSensitivity High { get; } = new FeedbackCancellationSensitivity("High");
    }
}
