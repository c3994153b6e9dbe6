using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation
{
    /// <summary>
    /// Enumeration of product feedback cancellation modes.
    /// </summary>
    public class FeedbackCancellationMode : StringEnumerationBase<FeedbackCancellationMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackCancellationMode"/> class.
        /// </summary>
        public FeedbackCancellationMode()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackCancellationMode"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of the feedback cancellation mode.
        /// </param>
        public FeedbackCancellationMode(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets the <see cref="FeedbackCancellationMode"/> instance representing the feedback cancellation mode none.
        /// </summary>
        public static FeedbackCancellationMode None { get; } = new FeedbackCancellationMode("None");

        /// <summary>
        /// Gets the <see cref="FeedbackCancellationMode"/> instance representing the feedback cancellation mode off.
        /// </summary>
        public static FeedbackCancellationMode Off { get; } = new FeedbackCancellationMode("Off");

        /// <summary>
        /// Gets the <see cref="FeedbackCancellationMode"/> instance representing the feedback cancellation mode static.
        /// </summary>
        public static FeedbackCancellationMode Static { get; } = new FeedbackCancellationMode("Static");

        /// <summary>
        /// Gets the <see cref="FeedbackCancellationMode"/> instance representing the feedback cancellation mode adaptive.
        /// </summary>
        public static FeedbackCancellationMode Adaptive { get; } = new FeedbackCancellationMode("Adaptive");

        /// <summary>
        /// Gets the <see cref="FeedbackCancellationMode"/> instance representing the feedback cancellation mode SubtleAdaptation.
        /// </summary>
        public static FeedbackCancellationMode SubtleAdaptation { get; } = new FeedbackCancellationMode("SubtleAdaptation");

        /// <summary>
        /// Gets the <see cref="FeedbackCancellationMode"/> instance representing the feedback cancellation mode StrongAdaptation.
        /// </summary>
        public static FeedbackCancellationMode StrongAdaptation { get; } = new FeedbackCancellationMode("StrongAdaptation");
    }
}
