/*
 * Mode sensitivity with explicit values; NA (0) is the default.
 */
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation;

public enum FeedbackCancellationModeSensitivity
{
    NA = 0,
    High = 1,
    Low = 2
}
