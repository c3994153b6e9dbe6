using System;
using System.Threading;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
    /// <summary>
    ///     An asynchronous transaction completion condition based on receiving a fixed number of responses.
    /// </summary>
    public class CountBasedAsynchronousTransactionCompletionCondition<TEvent> : IStateAwareAsynchronousTransactionCompletionCondition
        where TEvent : IBluegigaEventResponse
    {
        /// <summary>
        ///     The command object this object was created to consume completions for.
        /// </summary>
        private readonly IAsynchronousCommand<TEvent> _command;

        /// <summary>
        ///     The number of responses of <typeparamref name="TEvent" /> to wait for.
        /// </summary>
        private int _count;

        /// <summary>
        ///     Initializes an instance of the <see cref="CountBasedAsynchronousTransactionCompletionCondition{TEvent}" />
        ///     class.
        /// </summary>
        public CountBasedAsynchronousTransactionCompletionCondition(
            IAsynchronousCommand<TEvent> command)
        {
            _command = command.ThrowIfNull(nameof(command));
        }

        /// <summary>
        ///     Checks whether the command is finished waiting for a response.
        /// </summary>
        /// <param name="eventResponse">The response to the original command.</param>
        /// <param name="finalStatusCode">Set to zero once the transaction is complete.</param>
        /// <returns>A value indicating whether this conditions needed event has been seen.</returns>
        public bool CheckIsTransactionCompleteOnEventReceived(in BluegigaMessage eventResponse,
            out int? finalStatusCode)
        {
            finalStatusCode = default;

            // Return true if we've hit our number of events; false otherwise.
            if (Interlocked.Decrement(ref _count) <= 0)
            {
                finalStatusCode = 0;
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Initializes the completion condition from a command's response, in case the command succeeded.
        /// </summary>
        /// <param name="immediateResponse">The immediate response received from the command.</param>
        /// <returns>
        ///     A value indicating whether the command reported a non-zero number of responses to wait for.
        /// </returns>
        public bool InitializeCompletionConditionCheckFromResponse(in BluegigaMessage immediateResponse)
        {
            // The command's parse of the immediate response gives the expected event count and
            // whether the operation is in progress.
            var responseCount = _command.ParseImmediateResponseReturnValues(in immediateResponse, out var operationInProgress, out _);

            // If the command did not start, this throws rather than returning false. False is
            // reserved for a zero event count.
            if (!operationInProgress)
            {
                throw new InvalidOperationException(
                    $"Cannot initialize a count-based transaction completion condition for {_command}, the request did not succeed.");
            }

            // Each initialization replaces the count instead of adding to it.
            Interlocked.Exchange(ref _count, responseCount);

            return responseCount > 0;
        }

        #region Explicit Interface Implementation

        bool IStateAwareAsynchronousTransactionCompletionCondition.InitializeCompletionConditionCheckFromResponse(in BluegigaMessage immediateResponse)
        {
            return InitializeCompletionConditionCheckFromResponse(in immediateResponse);
        }

        bool IStateAwareAsynchronousTransactionCompletionCondition.CheckIsTransactionCompleteOnEventReceived(in BluegigaMessage eventResponse, out int? finalStatusCode)
        {
            return CheckIsTransactionCompleteOnEventReceived(in eventResponse, out finalStatusCode);
        }

        #endregion // Explicit Interface Implementation
    }
}
