/*
 * Produces MaxStableGainResults from jagged time-domain filter arrays and receiver linearity,
 * optionally limiting feedback on curves.
 */
namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

using PRINOZO.Common.ComponentFramework.Data;

public interface IMaxStableGainCalculator
{
    MaxStableGainResults GenerateCurvesFiltersAndBulkDelay(
        bool limitFeedbackOnCurve,
        double[][] timeDomainFilters,
        double[] calReceiverLinearity);
}
