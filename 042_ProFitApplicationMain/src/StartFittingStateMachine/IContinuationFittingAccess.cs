/*
 * Holds a pending continuation fitting request, letting callers set its parameters, read them back
 * through ContinuationFittingRequest, or cancel it.
 */
namespace ProFit.Application.Main.StartFittingStateMachine
{
    public interface IContinuationFittingAccess
    {
        ContinuationFittingRequestInfo ContinuationFittingRequest { get; }

        void CancelContinuationFitting();

        void SetContinuationFittingParameters(ContinuationFittingRequestInfo continuationFittingRequest);
    }
}
