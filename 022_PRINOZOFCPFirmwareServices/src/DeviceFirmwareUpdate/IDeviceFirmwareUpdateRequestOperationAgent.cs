/*
 * Requests an update operation and waits until the agent reaches a target state, or waits for
 * pending work and returns the resulting status. AgentStatusChanged is tied to the subscription
 * that ReadAgentStatusAndModifyEventSubscriptionsAsync switches on or off.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdateRequestOperationAgent : System.IDisposable
    {
        Task RequestOperationAndWaitForTargetStateTransitionAsync(DfuRequestsV1 operation, DfuStatesV1 targetFinalState, CancellationToken cancellationToken = default(CancellationToken));
        
        Task<IDfuGetStatusV1aResponse> WaitForDfuAgentToFinishPendingWorkAndReturnAgentStatusAsync(CancellationToken cancellationToken = default(CancellationToken));

        Task ReadAgentStatusAndModifyEventSubscriptionsAsync (bool subscribeToEvents);
        event EventHandler<IDfuGetStatusV1aResponse> AgentStatusChanged; 
    }
}
