using System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// An interface about counting communication between Piccolo packet transport and hearing aid
  /// </summary>
  public interface IPacketTransportCommunicationCounter
  {
    /// <summary>
    /// Updates the count of writes that are in progress and indicates whether a request has started
    /// </summary>
    void AddPendingWriteAndRequestInProgress();

    /// <summary>
    /// Indicates we are no longer processing a request, and decrement
    /// the counter of write in WriteInProgressCount.
    /// </summary>
    void RequestWasCompleted();

    /// <summary>
    /// Indicates whether any request is currently being processed by the packet transport.
    /// </summary>
    bool IsRequestInProgress { get; }

    /// <summary>
    /// Decrements the count of writes that are in progress
    /// </summary>
    void DecrementWriteInProgressCount();

    /// <summary>
    /// Waits for any write in progress to complete
    /// </summary>
    void WaitForPendingWritesToComplete();

    /// <summary>
    /// Waits in dispose until any read requests have completed
    /// </summary>
    void InvokeDisposeStartingCallback();

    /// <summary>
    /// Waits in dispose until any read requests have completed following and confirming the request is no longer in progress
    /// </summary>
    void InvokeRequestsInProgressCheckedInDisposeCallback();

    /// <summary>
    /// Asserts if a request is in progress in dispose but another
    /// method is already waiting for requests to complete.
    /// </summary>
    void InvokeRequestsInProgressCheckPendingInDisposeCallback();

    /// <summary>
    /// Indicates the requests in progress check in dispose is complete
    /// </summary>
    void CompletedRequestsInProgressCheckInDisposeCallback();

    /// <summary>
    /// Gets the response timeout to use in dispose.
    /// </summary>
    /// <param name="originalDuration">The original duration that is used to wait for any request to complete in dispose.</param>
    /// <returns>The original duration if the IgnoreResetInGetDrainTimeout test override is set to false or the hidden 
    /// IgnoreResetInGetDrainTimeout environment variable is unset.  Otherwise returns the AuthFailureResponseTimeoutInMilliseconds 
    /// plus one second.</returns>
    /// <remarks>When the IgnoreResetInGetDrainTimeout is false, when an invalid secret key is used during authenticated request,
    /// a reset is issued by the pacerBoard.  This causes any IsolationCharsDrainedAndReset() callback to wait for the reset to be
    /// acknowledged rather than returning when drain is detected.  The delay for this to be acknowledged can be longer than the
    /// ACK timeout (which is set at 10ms by default).  Therefore IsolationCharsDrainedAndReset() should be waited on for 
    /// AuthFailureResponseTimeoutInMilliseconds plus an extra second to allow for the reset to be issued and acknowledged.  This
    /// allows the read source to be Dispose() after a reset has been issued to the hearing aid.</remarks>
    TimeSpan GetResponseTimeoutDurationToUseInDispose(TimeSpan originalDuration);

    /// <summary>
    /// Wait for a request to complete with a specified timeout duration
    /// </summary>
    /// <param name="timeout"></param>
    /// <returns></returns>
    bool TryWaitForRequestToComplete(TimeSpan timeout);
  }
}
