/*
 * Adds an extension method that lets any IFBCInitAndMSGCalculation produce max stable gain results
 * by passing its own LimitFeedbackOnCurve and the given inputs to its FBCInitAndMSGCalculator.
 */
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces
{
    public static class FBCInitAndMSGCalculationExtensions
    {
        public static MaxStableGainResults GenerateCurvesFiltersAndBulkDelay(
            this IFBCInitAndMSGCalculation calculation,
            MaxStableGainInputs maxStableGainInputData)
        {
            return calculation.FBCInitAndMSGCalculator.GenerateCurvesFiltersAndBulkDelay(calculation.LimitFeedbackOnCurve, maxStableGainInputData);
        }
    }
}
