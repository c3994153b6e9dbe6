using System;
using System.Runtime.Serialization;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    /// <summary>
    /// The Device Firmware Update agent reported an error either:
    ///   1) at the start of the operation request (i.e. no work started)
    /// -or-
    ///   2) during the operation update in progress, switching to a new unexpected state.
    /// In the latter case, the requested operation did not return an error,
    /// but the end state was different than expected.
    /// </summary>
    public class DfuAgentRequestedOperationFailedException : Exception
    {
        /// <summary>
        /// The operation the agent was requested to start.
        /// </summary>
        public DfuRequestsV1 RequestedOperation { get; }

        /// <summary>
        /// The agent's initial state.
        /// </summary>
        public DfuStatesV1 InitialState { get; }

        /// <summary>
        /// The agent's final state. May be the same as the initial state.
        /// </summary>
        public DfuStatesV1 FinalState { get; }

        /// <summary>
        /// If non-zero, the DFU agent returned an error code.
        /// If this value is zero, the agent went into an unexpected final state reported by
        /// <see cref="FinalState"/> and the expected final state is implied by the initial
        /// requested operation.
        /// </summary>
        public DfuErrors ErrorCode { get; }

        /// <summary>
        /// If true, the initial request briefly acknowledged an error condition and refused to
        /// start work. If false, the work startup was acknowledged successfully, but the final
        /// state was not returned.
        /// </summary>
        public bool InitialRequestReturnedAnError { get; }

        /// <summary>
        /// For a refused request, the initial and final states are both taken from the agent's own
        /// state reports; for a wrong end state, the error code is the one the agent reported in
        /// its last status and can be NoError.
        /// </summary>
        public DfuAgentRequestedOperationFailedException(DfuRequestsV1 requestedOperation, DfuStatesV1 initialState, DfuStatesV1 finalState, DfuErrors errorCode, bool initialRequestReturnedAnError)
        {
            RequestedOperation = requestedOperation;
            InitialState = initialState;
            FinalState = finalState;
            ErrorCode = errorCode;
            InitialRequestReturnedAnError = initialRequestReturnedAnError;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The message depends on the error code first. A non-zero code with
            // InitialRequestReturnedAnError false means the agent finished in some state and
            // reported an error; a zero code means the only failure was reaching the wrong final
            // state.
            if (ErrorCode != DfuErrors.NoError)
            {
                if (InitialRequestReturnedAnError)
                {
                    return $"DFU Agent failed to begin operation {RequestedOperation} requested from initial state {InitialState} and returned error code {ErrorCode}.";
                }
                return $"DFU Agent failed to complete operation {RequestedOperation} requested from initial state {InitialState} and returned error code {ErrorCode} while ending in state {FinalState}.";
            }
            return $"DFU Agent ended requested operation {RequestedOperation} in unexpected final state {FinalState}, starting from initial state {InitialState}. The operation did not return an error.";
        }

        /// <summary>
        /// Serialization constructor. The DFU-specific properties are not restored from the
        /// serialization info, so they hold default values after deserialization.
        /// </summary>
        protected DfuAgentRequestedOperationFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
