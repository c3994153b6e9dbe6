/*
 * Builds MaxStableGainInputs, through its single exec method, from the read-only calculation
 * results an adapter exposes.
 */
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies;

public interface IReadCalculationResultStrategy
{
    MaxStableGainInputs exec(IReadCalculationResultAdapter adapter);
}
