/*
 * Turns maximum-stable-gain inputs into results, optionally limiting feedback on curves.
 */
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

public interface IFBCInitAndMSGCalculator
{
    MaxStableGainResults GenerateCurvesFiltersAndBulkDelay(bool limitFeedbackOnCurve, MaxStableGainInputs maxStableGainInputData);
}
