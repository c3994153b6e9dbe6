/*
 * Initialization state; NA, being 0, is the default and is distinct from NotInitialized.
 */
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation;

public enum FeedbackCancellationInitialized
{
    NA,
    Initialized,
    NotInitialized
}
