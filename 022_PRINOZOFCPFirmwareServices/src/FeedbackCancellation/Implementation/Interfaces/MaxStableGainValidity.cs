/*
 * Validity of a gain result; Invalid is 0, so it is the default.
 */
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

public enum MaxStableGainValidity
{
    Invalid = 0,
    Valid = 1
}
