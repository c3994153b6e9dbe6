/*
 * Feedback-cancellation mode; Off, being 0, is the default value.
 */
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation;

public enum FeedbackCancellationMode
{
    Off,
    Static,
    Adaptive
}
