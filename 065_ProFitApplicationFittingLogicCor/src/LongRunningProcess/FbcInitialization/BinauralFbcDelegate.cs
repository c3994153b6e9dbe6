/*
 * The signature for running feedback cancellation on an instrument for the given sides. It can be
 * cancelled and yields a pair of results.
 */
using ProFit.Framework.Components;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public delegate Task<IReadOnlyPair<FeedbackCancellationResult>> BinauralFbcDelegate(
        IFittingInstrument instrument,
        FittingSide sides,
        CancellationToken cancellation);
}
