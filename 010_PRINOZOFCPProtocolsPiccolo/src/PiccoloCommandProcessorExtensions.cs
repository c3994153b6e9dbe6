using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Extension helpers that send commands through an IPiccoloCommandProcessor and decode batches
    /// whose commands share one response type.
    /// </summary>
    public static class PiccoloCommandProcessorExtensions
    {
        /// <summary>
        /// Asynchronously executes a single Piccolo command.
        /// </summary>
        /// <remarks>
        /// <para>Serializes the specified command request into an array of bytes, sends it to the Piccolo, waits for a
        /// response to the command (including chained responses, if applicable), and returns the response bytes.</para>
        /// <para>Specifying a valid <paramref name="cancellationToken"/> can be used to cancel an in-progress
        /// communication attempt.</para>
        /// </remarks>
        /// <param name="commandProcessor">
        /// The Piccolo command processor implementation on which to execute the command.
        /// </param>
        /// <param name="command">
        /// <para>The command to send.</para>
        /// </param>
        /// <exception cref="PiccoloClientCommunicationTimeoutException">
        /// A response to the Piccolo command was not received from the Piccolo within the configured timeout
        /// (<see cref="PiccoloClientMessageHandler.MaximumWaitForResponseCompleteTime"/>).
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// A cancellation request was made for the <paramref name="cancellationToken"/>.
        /// </exception>
        /// <exception cref="PiccoloClientDisconnectedException">
        /// <para>The Piccolo client disconnected from the Piccolo while it was processing the command.</para>
        /// <para>If this exception is thrown, it suggests that the Piccolo crashed sometime before or while processing
        /// the command and that it re-entered boot mode to load its application firmware.</para>
        /// </exception>
        /// <exception cref="PiccoloClientStateException">
        /// The piccolo client instance is in an unexpected state due to an irregularity triggered by this class.
        /// </exception>
        /// <example>
        /// <code>
        /// var commonCommandProcessor = ...;
        /// var getHwVersionResult = await commonCommandProcessor.ExecuteCommandAsync(new GeneralGetHardwareVersionV1Command());
        /// </code>
        /// </example>
        /// <returns>
        /// A task that will return an array of bytes containing the Piccolo's response to the query.
        /// </returns>
        public static Task<byte[]> ExecuteCommandAsync(this IPiccoloCommandProcessor commandProcessor, IPiccoloCommand command, CancellationToken cancellationToken = default)
            => commandProcessor.ExecuteCommandsAsync(new[] { command }, cancellationToken);

        /// <summary>
        /// Asynchronously executes a series of Piccolo commands.
        /// </summary>
        /// <remarks>
        /// <para>Serializes each of the <em>commands</em>, sends them to the Piccolo, waits for a response to the
        /// single command (including chained responses, within one command response), waits for a single response to
        /// all of the commands (including chained responses, with multiple commands response), and returns the response
        /// bytes.</para>
        /// <para>Specifying a valid <paramref name="cancellationToken"/> can be used to cancel an in-progress
        /// communication attempt.</para>
        /// </remarks>
        /// <exception cref="PiccoloClientCommunicationTimeoutException">
        /// A response to the Piccolo command was not received from the Piccolo within the configured timeout
        /// (<see cref="PiccoloClientMessageHandler.MaximumWaitForResponseCompleteTime"/>).
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// A cancellation request was made for the <paramref name="cancellationToken"/>.
        /// </exception>
        /// <exception cref="PiccoloClientDisconnectedException">
        /// The Piccolo client disconnected from the Piccolo while it was processing the command.
        /// </exception>
        /// <exception cref="PiccoloClientStateException">
        /// The piccolo client instance is in an unexpected state due to an irregularity triggered by this class.
        /// </exception>
        /// <example>
        /// <code>
        /// var commonCommandProcessor = ...;
        /// var getHwVersionResult = await commonCommandProcessor.ExecuteCommandAsync(new GeneralGetHardwareVersionV1Command());
        /// </code>
        /// </example>
        /// <returns>
        /// A task that will return an array of bytes containing all of the Piccolo's responses for each of the commands
        /// such that <see cref="PiccoloExtensions.DecodeCommandResponse{TCommandResult}"/> could be used to
        /// successively decode each command's response.
        /// </returns>
        public static async Task<IList<T>> ExecuteCommandsOfSameResponseTypeAsync<T>(this IPiccoloCommandProcessor commandProcessor, IEnumerable<IPiccoloCommand<T>> commands, CancellationToken cancellationToken = default, ICategorizedLogger? log = null)
        {
            // Set only when the link dropped after a response for the first command's service had
            // arrived; its presence switches decoding into tolerant mode and defers the rethrow
            // until after logging.
            ExceptionDispatchInfo? disconnectedExceptionDispatchInfo = null;
            // Stays null only if ExecuteCommandsAsync throws something other than a disconnect, in
            // which case control never reaches the decode loop.
            byte[]? resultBytes = null;
            // Only the disconnect exception is caught here; timeouts, cancellation and state
            // exceptions propagate unchanged before any decoding or logging happens.
            try
            {
                // The returned bytes hold every command's response back to back, so they are
                // decoded in command order below.
                resultBytes = await commandProcessor.ExecuteCommandsAsync(commands, cancellationToken).ConfigureAwait(false);
            }
            catch (PiccoloClientDisconnectedException ex)
            {
                // Partial data is looked up under the first command's service only, so every
                // command in the batch is assumed to share that service. A null ReceivedResponses,
                // or no entry for that service, yields a result other than true and rethrows with
                // the original stack.
                if (ex.ReceivedResponses?.TryGetValue(commands.First().Service, out resultBytes) != true)
                {
                    // We didn't get any response back, let the exception propagate
                    throw;
                }
                // We successfully got back a response from the command(s)
                disconnectedExceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);
            }

            // The capacity is taken from a collection view of commands; commands is enumerated
            // again by First above and by the loop below, so it has to yield the same sequence
            // each time.
            var commandResults = new List<T>(commands.AsCollection().Count);
            // The segment starts over the whole response buffer with no response consumed and no
            // incomplete response found yet.
            var remainingBytes = new RemainingBytesAndChainedResponseResults()
            {
                RemainingResponseBytes = new ArraySegment<byte>(resultBytes),
                NextResponseIndex = 0,
                IndexOfFirstIncompleteResponse = null,
            };
            // Each decode consumes one command's bytes from the front of the segment and returns
            // the rest, so commands must be visited in the order they were sent.
            foreach (var command in commands)
            {
                // The flag tells the decoder the link dropped, so a truncated response is reported
                // through IndexOfFirstIncompleteResponse rather than failing the decode.
                remainingBytes = PiccoloExtensions.DecodeCommandResponse(remainingBytes, command, disconnectedExceptionDispatchInfo != null, out T commandResult);

                // From the first incomplete response on, the byte boundaries are unknown, so the
                // loop stops and that command's result is left out. A drop during the third of
                // five commands therefore yields two results.
                if (remainingBytes.IndexOfFirstIncompleteResponse != null)
                {
                    // Rest of the bytes aren't necessarily the same format as the previous bytes and thus this method would decode them incorrectly.
                    break;
                }

                // Only fully decoded results are added, so the list can be shorter than the
                // command count when the link dropped.
                commandResults.Add(commandResult);
            }

            // Callers that pass no logger get the shared Common logger bound to the "Piccolo"
            // category.
            log ??= ((Logger)Logger.Common()).BindCategory("Piccolo");
            // This branch runs when every command decoded, whether or not the link dropped after
            // the last full response.
            if (remainingBytes.IndexOfFirstIncompleteResponse == null)
            {
                // Leftover bytes after the last expected response mean the batch and the response
                // disagree, so this check runs before anything is logged or returned.
                remainingBytes.RemainingResponseBytes.EnsureEntireResponseWasDecoded();
                // The lambda defers building the string until debug output is enabled. Here the
                // incomplete index is always null, so the count passed is NextResponseIndex.
                log.Debug(() => PiccoloCommandProcessor
                    .ResponsesToString(remainingBytes.IndexOfFirstIncompleteResponse ?? remainingBytes.NextResponseIndex, commandResults));
            }
            else
            {
                // A truncated batch is logged at Info level and built eagerly, so partial results
                // stay visible under normal logging. The trailing-bytes check is skipped on this
                // path because the remainder is knowingly unparsed.
                log.Info(PiccoloCommandProcessor
                    .ResponsesToString(remainingBytes.IndexOfFirstIncompleteResponse ?? remainingBytes.NextResponseIndex, commandResults));
            }

            // We're at the end of the bytes and so hopefully we've decoded the correct number of command responses.
            // Rethrow the disconnected exception now that we've decoded/logged the data properly.
            disconnectedExceptionDispatchInfo?.Throw();

            // This point is reached only without a disconnect; otherwise Throw above has already
            // rethrown the original exception with its stack.
            return commandResults;
        }
    }
}
