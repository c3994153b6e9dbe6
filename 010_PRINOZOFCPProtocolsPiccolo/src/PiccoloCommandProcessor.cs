using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Defines a class that processes <see cref="PiccoloCommand"/> objects.
    /// </summary>
    public class PiccoloCommandProcessor : IPiccoloCommandProcessor
    {
        #region Fields

        private readonly IPacketFactory _packetFactory;
        private readonly IPacketTransport _packetTransport;
        private readonly ICategorizedLogger _logger;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PiccoloCommandProcessor"/> class.
        /// </summary>
        /// <param name="packetTransport">The object that will be used to send/receive Piccolo command packets.</param>
        /// <param name="packetFactory">The object that will be used to convert Piccolo commands into packets that can be sent by the specified transport.</param>
        /// <param name="logger">The logger that will be used to report detailed Piccolo command execution information.</param>
        public PiccoloCommandProcessor(IPacketTransport packetTransport, IPacketFactory packetFactory, ICategorizedLogger logger)
        {
            // Each dependency is checked at construction, so a missing one fails here and not on
            // the first command.
            _packetFactory = packetFactory.ThrowIfNull(nameof(packetFactory));
            _packetTransport = packetTransport.ThrowIfNull(nameof(packetTransport));
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the specified <see cref="PiccoloCommand{T}"/> and returns its result.
        /// </summary>
        /// <typeparam name="T">The return type of the asynchronous operation.</typeparam>
        /// <param name="command">The <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<T> ExecuteCommandAsync<T>(IPiccoloCommand<T> command, CancellationToken cancellationToken = default)
        {
            // A single command uses the same chained path with a one-element array. A disconnect
            // is not caught here, so it reaches the caller without any partial decoding.
            byte[] responseFromAid = await ExecuteCommandsAsync(new IPiccoloCommand[] { command }, cancellationToken).ConfigureAwait(false);
            T decodedResponse = command.DecodeResponse(responseFromAid);
            // A null decoded value is returned but not logged.
            if (decodedResponse != null)
            {
                _logger.Debug(() => $"Decoded response: {ObjectToString(decodedResponse)}");
            }
            return decodedResponse;
        }

        /// <summary>
        /// Executes the specified chained <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(T1, T2)> ExecuteCommandsAsync<T1, T2>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, CancellationToken cancellationToken = default)
        {
            // The results are declared up front because each one is filled by an out argument in
            // the decode chain below, and all of them are read again when logging and returning.
            T1 result1;
            T2 result2;
            byte[] responseFromAid = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionDispatchInfo = null;
            try
            {
                responseFromAid = await ExecuteCommandsAsync(new IPiccoloCommand[] { command1, command2 }, cancellationToken).ConfigureAwait(false);
            }
            catch (PiccoloClientDisconnectedException ex)
            {
                // If the device disconnects partway, the replies that did arrive are looked up
                // under the Service of the first command. When that entry is missing, or there is
                // no dictionary at all, nothing can be decoded, so the original exception is
                // rethrown unchanged.
                if (ex.ReceivedResponses?.TryGetValue(command1.Service, out responseFromAid) != true)
                {
                    throw;
                }
                // Capturing the exception keeps its original stack trace. It is rethrown only
                // after the partial replies have been decoded and logged, so a disconnect still
                // reaches the caller while the replies that did arrive are not lost.
                exceptionDispatchInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            // The disconnect flag goes to every decoder. A reply cut short by the disconnect is
            // then recorded as incomplete instead of failing the whole chain.
            bool clientDisconnected = (exceptionDispatchInfo != null);
            // The replies share one byte buffer and are decoded strictly in command order. Each
            // step consumes its own bytes and passes the rest on, so reordering these calls would
            // hand a decoder bytes that belong to another command.
            RemainingBytesAndChainedResponseResults decodedChainedResponseResults = responseFromAid
                .DecodeCommandResponse(command1, clientDisconnected, out result1)
                .DecodeCommandResponse(command2, clientDisconnected, out result2);
            ArraySegment<byte> remainingResponseBytes = decodedChainedResponseResults.RemainingResponseBytes;
            // Leftover bytes are only an error when every reply was complete. After a disconnect,
            // the bytes of the first incomplete reply are expected to remain, so the check is
            // skipped.
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse == null)
            {
                remainingResponseBytes.EnsureEntireResponseWasDecoded();
            }
            // An incomplete chain is logged at Info so that partial results stay visible at normal
            // log levels. A complete chain is logged only at Debug.
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse != null)
            {
                // The count passed here is the index of the first incomplete reply, which equals
                // the number of replies decoded before it. For example, with three commands where
                // the second is cut short, the index is 1 and only result1 is listed. If no reply
                // is incomplete, NextResponseIndex gives the count instead.
                _logger.Info(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2));
            }
            else
            {
                _logger.Debug(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2));
            }
            // This rethrows only when a disconnect was recovered above. In that case the return
            // below is never reached, and the caller sees the exception with its original stack
            // trace.
            exceptionDispatchInfo?.Throw();
            return (result1, result2);
        }

        /// <summary>
        /// Executes the specified chained <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(T1, T2, T3)> ExecuteCommandsAsync<T1, T2, T3>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, CancellationToken cancellationToken = default)
        {
            // Same flow as the two-command overload. The results are out targets for the decode
            // chain, and the order of the decode calls must match the order of the commands array.
            T1 result1;
            T2 result2;
            T3 result3;
            byte[] responseFromAid = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionDispatchInfo = null;
            try
            {
                responseFromAid = await ExecuteCommandsAsync(new IPiccoloCommand[] { command1, command2, command3 }, cancellationToken).ConfigureAwait(false);
            }
            catch (PiccoloClientDisconnectedException ex)
            {
                // Partial replies are keyed by the Service of the first command. Without them the
                // disconnect is rethrown as is.
                if (ex.ReceivedResponses?.TryGetValue(command1.Service, out responseFromAid) != true)
                {
                    throw;
                }
                // The exception is captured so it can be rethrown after decoding and logging,
                // keeping its original stack trace.
                exceptionDispatchInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            bool clientDisconnected = (exceptionDispatchInfo != null);
            RemainingBytesAndChainedResponseResults decodedChainedResponseResults = responseFromAid
                .DecodeCommandResponse(command1, clientDisconnected, out result1)
                .DecodeCommandResponse(command2, clientDisconnected, out result2)
                .DecodeCommandResponse(command3, clientDisconnected, out result3);
            ArraySegment<byte> remainingResponseBytes = decodedChainedResponseResults.RemainingResponseBytes;
            // The leftover-byte check applies only when every reply was complete.
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse == null)
            {
                remainingResponseBytes.EnsureEntireResponseWasDecoded();
            }
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse != null)
            {
                _logger.Info(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3));
            }
            else
            {
                _logger.Debug(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3));
            }
            // This rethrows the captured disconnect after logging, so the return below runs only
            // when no disconnect occurred.
            exceptionDispatchInfo?.Throw();
            return (result1, result2, result3);
        }

        /// <summary>
        /// Executes the specified chained <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(T1, T2, T3, T4)> ExecuteCommandsAsync<T1, T2, T3, T4>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, CancellationToken cancellationToken = default)
        {
            // Same flow as the smaller overloads, extended to four commands. The decode order must
            // match the array order.
            T1 result1;
            T2 result2;
            T3 result3;
            T4 result4;
            byte[] responseFromAid = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionDispatchInfo = null;
            try
            {
                responseFromAid = await ExecuteCommandsAsync(new IPiccoloCommand[] { command1, command2, command3, command4 }, cancellationToken).ConfigureAwait(false);
            }
            catch (PiccoloClientDisconnectedException ex)
            {
                // Partial replies are found under the first command's Service. Otherwise the
                // disconnect is rethrown.
                if (ex.ReceivedResponses?.TryGetValue(command1.Service, out responseFromAid) != true)
                {
                    throw;
                }
                exceptionDispatchInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            bool clientDisconnected = (exceptionDispatchInfo != null);
            RemainingBytesAndChainedResponseResults decodedChainedResponseResults = responseFromAid
                .DecodeCommandResponse(command1, clientDisconnected, out result1)
                .DecodeCommandResponse(command2, clientDisconnected, out result2)
                .DecodeCommandResponse(command3, clientDisconnected, out result3)
                .DecodeCommandResponse(command4, clientDisconnected, out result4);
            ArraySegment<byte> remainingResponseBytes = decodedChainedResponseResults.RemainingResponseBytes;
            // The leftover-byte check is skipped once any reply is incomplete.
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse == null)
            {
                remainingResponseBytes.EnsureEntireResponseWasDecoded();
            }
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse != null)
            {
                _logger.Info(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4));
            }
            else
            {
                _logger.Debug(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4));
            }
            // This rethrows a recovered disconnect only after its partial results have been
            // logged.
            exceptionDispatchInfo?.Throw();
            return (result1, result2, result3, result4);
        }

        /// <summary>
        /// Executes the specified chained <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth asynchronous operation.</typeparam>
        /// <typeparam name="T5">The return type of the fifth asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command5">The fifth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(T1, T2, T3, T4, T5)> ExecuteCommandsAsync<T1, T2, T3, T4, T5>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, IPiccoloCommand<T5> command5, CancellationToken cancellationToken = default)
        {
            // Same flow as the smaller overloads, extended to five commands. The decode order must
            // match the array order.
            T1 result1;
            T2 result2;
            T3 result3;
            T4 result4;
            T5 result5;
            byte[] responseFromAid = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionDispatchInfo = null;
            try
            {
                responseFromAid = await ExecuteCommandsAsync(new IPiccoloCommand[] { command1, command2, command3, command4, command5 }, cancellationToken).ConfigureAwait(false);
            }
            catch (PiccoloClientDisconnectedException ex)
            {
                // Partial replies are found under the first command's Service. Otherwise the
                // disconnect is rethrown.
                if (ex.ReceivedResponses?.TryGetValue(command1.Service, out responseFromAid) != true)
                {
                    throw;
                }
                exceptionDispatchInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            bool clientDisconnected = (exceptionDispatchInfo != null);
            RemainingBytesAndChainedResponseResults decodedChainedResponseResults = responseFromAid
                .DecodeCommandResponse(command1, clientDisconnected, out result1)
                .DecodeCommandResponse(command2, clientDisconnected, out result2)
                .DecodeCommandResponse(command3, clientDisconnected, out result3)
                .DecodeCommandResponse(command4, clientDisconnected, out result4)
                .DecodeCommandResponse(command5, clientDisconnected, out result5);
            ArraySegment<byte> remainingResponseBytes = decodedChainedResponseResults.RemainingResponseBytes;
            // The leftover-byte check is skipped once any reply is incomplete.
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse == null)
            {
                remainingResponseBytes.EnsureEntireResponseWasDecoded();
            }
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse != null)
            {
                _logger.Info(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4, result5));
            }
            else
            {
                _logger.Debug(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4, result5));
            }
            // This rethrows a recovered disconnect only after its partial results have been
            // logged.
            exceptionDispatchInfo?.Throw();
            return (result1, result2, result3, result4, result5);
        }

        /// <summary>
        /// Executes the specified chained <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth asynchronous operation.</typeparam>
        /// <typeparam name="T5">The return type of the fifth asynchronous operation.</typeparam>
        /// <typeparam name="T6">The return type of the sixth asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command5">The fifth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command6">The sixth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(T1, T2, T3, T4, T5, T6)> ExecuteCommandsAsync<T1, T2, T3, T4, T5, T6>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, IPiccoloCommand<T5> command5, IPiccoloCommand<T6> command6, CancellationToken cancellationToken = default)
        {
            // Same flow as the smaller overloads, extended to six commands. The decode order must
            // match the array order.
            T1 result1;
            T2 result2;
            T3 result3;
            T4 result4;
            T5 result5;
            T6 result6;
            byte[] responseFromAid = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionDispatchInfo = null;
            try
            {
                responseFromAid = await ExecuteCommandsAsync(new IPiccoloCommand[] { command1, command2, command3, command4, command5, command6 }, cancellationToken).ConfigureAwait(false);
            }
            catch (PiccoloClientDisconnectedException ex)
            {
                // Partial replies are found under the first command's Service. Otherwise the
                // disconnect is rethrown.
                if (ex.ReceivedResponses?.TryGetValue(command1.Service, out responseFromAid) != true)
                {
                    throw;
                }
                exceptionDispatchInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            bool clientDisconnected = (exceptionDispatchInfo != null);
            RemainingBytesAndChainedResponseResults decodedChainedResponseResults = responseFromAid
                .DecodeCommandResponse(command1, clientDisconnected, out result1)
                .DecodeCommandResponse(command2, clientDisconnected, out result2)
                .DecodeCommandResponse(command3, clientDisconnected, out result3)
                .DecodeCommandResponse(command4, clientDisconnected, out result4)
                .DecodeCommandResponse(command5, clientDisconnected, out result5)
                .DecodeCommandResponse(command6, clientDisconnected, out result6);
            ArraySegment<byte> remainingResponseBytes = decodedChainedResponseResults.RemainingResponseBytes;
            // The leftover-byte check is skipped once any reply is incomplete.
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse == null)
            {
                remainingResponseBytes.EnsureEntireResponseWasDecoded();
            }
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse != null)
            {
                _logger.Info(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4, result5, result6));
            }
            else
            {
                _logger.Debug(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4, result5, result6));
            }
            // This rethrows a recovered disconnect only after its partial results have been
            // logged.
            exceptionDispatchInfo?.Throw();
            return (result1, result2, result3, result4, result5, result6);
        }

        /// <summary>
        /// Executes the specified chained <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth asynchronous operation.</typeparam>
        /// <typeparam name="T5">The return type of the fifth asynchronous operation.</typeparam>
        /// <typeparam name="T6">The return type of the sixth asynchronous operation.</typeparam>
        /// <typeparam name="T7">The return type of the seventh asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command5">The fifth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command6">The sixth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command7">The seventh <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(T1, T2, T3, T4, T5, T6, T7)> ExecuteCommandsAsync<T1, T2, T3, T4, T5, T6, T7>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, IPiccoloCommand<T5> command5, IPiccoloCommand<T6> command6, IPiccoloCommand<T7> command7, CancellationToken cancellationToken = default)
        {
            // Same flow as the smaller overloads, extended to seven commands. The decode order
            // must match the array order.
            T1 result1;
            T2 result2;
            T3 result3;
            T4 result4;
            T5 result5;
            T6 result6;
            T7 result7;
            byte[] responseFromAid = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionDispatchInfo = null;
            try
            {
                responseFromAid = await ExecuteCommandsAsync(new IPiccoloCommand[] { command1, command2, command3, command4, command5, command6, command7 }, cancellationToken).ConfigureAwait(false);
            }
            catch (PiccoloClientDisconnectedException ex)
            {
                // Partial replies are found under the first command's Service. Otherwise the
                // disconnect is rethrown.
                if (ex.ReceivedResponses?.TryGetValue(command1.Service, out responseFromAid) != true)
                {
                    throw;
                }
                exceptionDispatchInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            bool clientDisconnected = (exceptionDispatchInfo != null);
            RemainingBytesAndChainedResponseResults decodedChainedResponseResults = responseFromAid
                .DecodeCommandResponse(command1, clientDisconnected, out result1)
                .DecodeCommandResponse(command2, clientDisconnected, out result2)
                .DecodeCommandResponse(command3, clientDisconnected, out result3)
                .DecodeCommandResponse(command4, clientDisconnected, out result4)
                .DecodeCommandResponse(command5, clientDisconnected, out result5)
                .DecodeCommandResponse(command6, clientDisconnected, out result6)
                .DecodeCommandResponse(command7, clientDisconnected, out result7);
            ArraySegment<byte> remainingResponseBytes = decodedChainedResponseResults.RemainingResponseBytes;
            // The leftover-byte check is skipped once any reply is incomplete.
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse == null)
            {
                remainingResponseBytes.EnsureEntireResponseWasDecoded();
            }
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse != null)
            {
                _logger.Info(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4, result5, result6, result7));
            }
            else
            {
                _logger.Debug(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4, result5, result6, result7));
            }
            // This rethrows a recovered disconnect only after its partial results have been
            // logged.
            exceptionDispatchInfo?.Throw();
            return (result1, result2, result3, result4, result5, result6, result7);
        }

        /// <summary>
        /// Executes the specified chained <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth asynchronous operation.</typeparam>
        /// <typeparam name="T5">The return type of the fifth asynchronous operation.</typeparam>
        /// <typeparam name="T6">The return type of the sixth asynchronous operation.</typeparam>
        /// <typeparam name="T7">The return type of the seventh asynchronous operation.</typeparam>
        /// <typeparam name="T8">The return type of the eighth asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command5">The fifth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command6">The sixth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command7">The seventh <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command8">The eighth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(T1, T2, T3, T4, T5, T6, T7, T8)> ExecuteCommandsAsync<T1, T2, T3, T4, T5, T6, T7, T8>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, IPiccoloCommand<T5> command5, IPiccoloCommand<T6> command6, IPiccoloCommand<T7> command7, IPiccoloCommand<T8> command8, CancellationToken cancellationToken = default)
        {
            // Same flow as the smaller overloads, extended to eight commands. The decode order
            // must match the array order.
            T1 result1;
            T2 result2;
            T3 result3;
            T4 result4;
            T5 result5;
            T6 result6;
            T7 result7;
            T8 result8;
            byte[] responseFromAid = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionDispatchInfo = null;
            try
            {
                responseFromAid = await ExecuteCommandsAsync(new IPiccoloCommand[] { command1, command2, command3, command4, command5, command6, command7, command8 }, cancellationToken).ConfigureAwait(false);
            }
            catch (PiccoloClientDisconnectedException ex)
            {
                // Partial replies are found under the first command's Service. Otherwise the
                // disconnect is rethrown.
                if (ex.ReceivedResponses?.TryGetValue(command1.Service, out responseFromAid) != true)
                {
                    throw;
                }
                exceptionDispatchInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            bool clientDisconnected = (exceptionDispatchInfo != null);
            RemainingBytesAndChainedResponseResults decodedChainedResponseResults = responseFromAid
                .DecodeCommandResponse(command1, clientDisconnected, out result1)
                .DecodeCommandResponse(command2, clientDisconnected, out result2)
                .DecodeCommandResponse(command3, clientDisconnected, out result3)
                .DecodeCommandResponse(command4, clientDisconnected, out result4)
                .DecodeCommandResponse(command5, clientDisconnected, out result5)
                .DecodeCommandResponse(command6, clientDisconnected, out result6)
                .DecodeCommandResponse(command7, clientDisconnected, out result7)
                .DecodeCommandResponse(command8, clientDisconnected, out result8);
            ArraySegment<byte> remainingResponseBytes = decodedChainedResponseResults.RemainingResponseBytes;
            // The leftover-byte check is skipped once any reply is incomplete.
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse == null)
            {
                remainingResponseBytes.EnsureEntireResponseWasDecoded();
            }
            if (decodedChainedResponseResults.IndexOfFirstIncompleteResponse != null)
            {
                _logger.Info(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4, result5, result6, result7, result8));
            }
            else
            {
                _logger.Debug(() => ResponsesToString(decodedChainedResponseResults.IndexOfFirstIncompleteResponse ?? decodedChainedResponseResults.NextResponseIndex, result1, result2, result3, result4, result5, result6, result7, result8));
            }
            // This rethrows a recovered disconnect only after its partial results have been
            // logged.
            exceptionDispatchInfo?.Throw();
            return (result1, result2, result3, result4, result5, result6, result7, result8);
        }

        /// <summary>
        /// Executes the specified chained <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <param name="commands">The <see cref="PiccoloCommand{T}"/>'s to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public Task<byte[]> ExecuteCommandsAsync(IEnumerable<IPiccoloCommand> commands, CancellationToken cancellationToken = default)
        {
            // All the commands are turned into packets in one call and sent as a single batch. The
            // transport returns one combined byte array, which callers split by decoding in order.
            IReadOnlyCollection<Packet> packets = _packetFactory.CreatePackets(commands);
            return _packetTransport.ProcessPacketsAsync(packets, cancellationToken);
        }

        /// <summary>
        /// Executes the specified chained optional <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first optional asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second optional asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(OptionalResult<T1>, OptionalResult<T2>)> ExecuteOptionalCommandsAsync<T1, T2>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, CancellationToken cancellationToken = default)
        {
            // Null commands are allowed here, because the array-based overload skips them. Each
            // result is looked up by its command, so a left-out command yields an empty
            // OptionalResult.
            IPiccoloExecutedCommandsResponses result = await ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { command1, command2 }, cancellationToken).ConfigureAwait(false);
            return (result.GetOptionalCommandResponse(command1), result.GetOptionalCommandResponse(command2));
        }

        /// <summary>
        /// Executes the specified chained optional <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first optional asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second optional asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third optional asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>)> ExecuteOptionalCommandsAsync<T1, T2, T3>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, CancellationToken cancellationToken = default)
        {
            // Each command's result is fetched from the shared response object by the command
            // itself, not by position.
            IPiccoloExecutedCommandsResponses result = await ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { command1, command2, command3 }, cancellationToken).ConfigureAwait(false);
            return (result.GetOptionalCommandResponse(command1), result.GetOptionalCommandResponse(command2), result.GetOptionalCommandResponse(command3));
        }

        /// <summary>
        /// Executes the specified chained optional <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first optional asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second optional asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third optional asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth optional asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, CancellationToken cancellationToken = default)
        {
            // Null entries are skipped when the commands are sent, and each result is looked up by
            // its command.
            IPiccoloExecutedCommandsResponses result = await ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { command1, command2, command3, command4 }, cancellationToken).ConfigureAwait(false);
            return (result.GetOptionalCommandResponse(command1), result.GetOptionalCommandResponse(command2), result.GetOptionalCommandResponse(command3), result.GetOptionalCommandResponse(command4));
        }

        /// <summary>
        /// Executes the specified chained optional <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first optional asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second optional asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third optional asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth optional asynchronous operation.</typeparam>
        /// <typeparam name="T5">The return type of the fifth optional asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command5">The fifth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>, OptionalResult<T5>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4, T5>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, IPiccoloCommand<T5> command5, CancellationToken cancellationToken = default)
        {
            // Null entries are skipped when the commands are sent, and each result is looked up by
            // its command.
            IPiccoloExecutedCommandsResponses result = await ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { command1, command2, command3, command4, command5 }, cancellationToken).ConfigureAwait(false);
            return (result.GetOptionalCommandResponse(command1), result.GetOptionalCommandResponse(command2), result.GetOptionalCommandResponse(command3), result.GetOptionalCommandResponse(command4), result.GetOptionalCommandResponse(command5));
        }

        /// <summary>
        /// Executes the specified chained optional <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first optional asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second optional asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third optional asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth optional asynchronous operation.</typeparam>
        /// <typeparam name="T5">The return type of the fifth optional asynchronous operation.</typeparam>
        /// <typeparam name="T6">The return type of the sixth optional asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command5">The fifth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command6">The sixth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>, OptionalResult<T5>, OptionalResult<T6>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4, T5, T6>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, IPiccoloCommand<T5> command5, IPiccoloCommand<T6> command6, CancellationToken cancellationToken = default)
        {
            // Null entries are skipped when the commands are sent, and each result is looked up by
            // its command.
            IPiccoloExecutedCommandsResponses result = await ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { command1, command2, command3, command4, command5, command6 }, cancellationToken).ConfigureAwait(false);
            return (result.GetOptionalCommandResponse(command1), result.GetOptionalCommandResponse(command2), result.GetOptionalCommandResponse(command3), result.GetOptionalCommandResponse(command4), result.GetOptionalCommandResponse(command5), result.GetOptionalCommandResponse(command6));
        }

        /// <summary>
        /// Executes the specified chained optional <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first optional asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second optional asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third optional asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth optional asynchronous operation.</typeparam>
        /// <typeparam name="T5">The return type of the fifth optional asynchronous operation.</typeparam>
        /// <typeparam name="T6">The return type of the sixth optional asynchronous operation.</typeparam>
        /// <typeparam name="T7">The return type of the seventh optional asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command5">The fifth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command6">The sixth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command7">The seventh <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public async Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>, OptionalResult<T5>, OptionalResult<T6>, OptionalResult<T7>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4, T5, T6, T7>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, IPiccoloCommand<T5> command5, IPiccoloCommand<T6> command6, IPiccoloCommand<T7> command7, CancellationToken cancellationToken = default)
        {
            // Null entries are skipped when the commands are sent, and each result is looked up by
            // its command.
            IPiccoloExecutedCommandsResponses result = await ExecuteOptionalCommandsAsync(new IPiccoloCommand[] { command1, command2, command3, command4, command5, command6, command7 }, cancellationToken).ConfigureAwait(false);
            return (result.GetOptionalCommandResponse(command1), result.GetOptionalCommandResponse(command2), result.GetOptionalCommandResponse(command3), result.GetOptionalCommandResponse(command4), result.GetOptionalCommandResponse(command5), result.GetOptionalCommandResponse(command6), result.GetOptionalCommandResponse(command7));
        }

        /// <summary>
        /// Executes the specified chained optional <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <typeparam name="T1">The return type of the first optional asynchronous operation.</typeparam>
        /// <typeparam name="T2">The return type of the second optional asynchronous operation.</typeparam>
        /// <typeparam name="T3">The return type of the third optional asynchronous operation.</typeparam>
        /// <typeparam name="T4">The return type of the fourth optional asynchronous operation.</typeparam>
        /// <typeparam name="T5">The return type of the fifth optional asynchronous operation.</typeparam>
        /// <typeparam name="T6">The return type of the sixth optional asynchronous operation.</typeparam>
        /// <typeparam name="T7">The return type of the seventh optional asynchronous operation.</typeparam>
        /// <typeparam name="T8">The return type of the eighth optional asynchronous operation.</typeparam>
        /// <param name="command1">The first <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command2">The second <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command3">The third <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command4">The fourth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command5">The fifth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command6">The sixth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command7">The seventh <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="command8">The eighth <see cref="PiccoloCommand{T}"/> to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>, OptionalResult<T5>, OptionalResult<T6>, OptionalResult<T7>, OptionalResult<T8>)> ExecuteOptionalCommandsAsync<T1, T2, T3, T4, T5, T6, T7, T8>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, IPiccoloCommand<T5> command5, IPiccoloCommand<T6> command6, IPiccoloCommand<T7> command7, IPiccoloCommand<T8> command8, CancellationToken cancellationToken = default)
        {
            // The public eight-command entry point always rejects duplicate commands.
            return ExecuteOptionalCommandsPrivateAsync(command1, command2, command3, command4, command5, command6, command7, command8, cancellationToken, allowDuplicates: false);
        }

        private async Task<(OptionalResult<T1>, OptionalResult<T2>, OptionalResult<T3>, OptionalResult<T4>, OptionalResult<T5>, OptionalResult<T6>, OptionalResult<T7>, OptionalResult<T8>)> ExecuteOptionalCommandsPrivateAsync<T1, T2, T3, T4, T5, T6, T7, T8>(IPiccoloCommand<T1> command1, IPiccoloCommand<T2> command2, IPiccoloCommand<T3> command3, IPiccoloCommand<T4> command4, IPiccoloCommand<T5> command5, IPiccoloCommand<T6> command6, IPiccoloCommand<T7> command7, IPiccoloCommand<T8> command8, CancellationToken cancellationToken, bool allowDuplicates)
        {
            // Nulls stay in this array. The private overload drops them before sending but keeps
            // the original positions.
            IPiccoloCommand[] commands = { command1, command2, command3, command4, command5, command6, command7, command8 };
            IPiccoloExecutedCommandsResponses result = await ExecuteOptionalCommandsPrivateAsync(commands, cancellationToken, allowDuplicates).ConfigureAwait(false);
            // Results are looked up per command after all the replies have been received, so the
            // order of these lookups does not affect decoding.
            var returnValue1 = result.GetOptionalCommandResponse(command1);
            var returnValue2 = result.GetOptionalCommandResponse(command2);
            var returnValue3 = result.GetOptionalCommandResponse(command3);
            var returnValue4 = result.GetOptionalCommandResponse(command4);
            var returnValue5 = result.GetOptionalCommandResponse(command5);
            var returnValue6 = result.GetOptionalCommandResponse(command6);
            var returnValue7 = result.GetOptionalCommandResponse(command7);
            var returnValue8 = result.GetOptionalCommandResponse(command8);
            return (returnValue1, returnValue2, returnValue3, returnValue4, returnValue5, returnValue6, returnValue7, returnValue8);
        }

        /// <summary>
        /// Executes the specified chained optional <see cref="PiccoloCommand{T}"/>'s and returns their results.
        /// </summary>
        /// <param name="commands">The <see cref="PiccoloCommand{T}"/>'s to execute.</param>
        /// <param name="cancellationToken">The token that can be used to cancel the command execution.</param>
        /// <returns>A task representing the result of the asynchronous operation.</returns>
        public Task<IPiccoloExecutedCommandsResponses> ExecuteOptionalCommandsAsync(IEnumerable<IPiccoloCommand> commands, CancellationToken cancellationToken = default)
        {
            return ExecuteOptionalCommandsPrivateAsync(commands, cancellationToken, allowDuplicates: false);
        }

        private async Task<IPiccoloExecutedCommandsResponses> ExecuteOptionalCommandsPrivateAsync(IEnumerable<IPiccoloCommand> commands, CancellationToken cancellationToken, bool allowDuplicates)
        {
            // The remaining commands stay in their original order, since the SortedList is keyed
            // by their original index. For example, [a, null, b] sends [a, b].
            IList<IPiccoloCommand> nonNullCommands = GetNonNullCommands(commands).Values;
            // Nothing would be sent if every entry were null, so that case is rejected before any
            // packet is built.
            if (nonNullCommands.Count == 0)
            {
                throw new InvalidOperationException("At least one non-null command must be specified");
            }
            if (!allowDuplicates)
            {
                // Duplicates are checked only among the non-null commands. Two nulls never count
                // as duplicates.
                nonNullCommands.ThrowIfHasDuplicate(nameof(commands));
            }
            byte[] responseFromAid = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionDispatchInfo = null;
            try
            {
                responseFromAid = await ExecuteCommandsAsync(nonNullCommands, cancellationToken).ConfigureAwait(false);
            }
            catch (PiccoloClientDisconnectedException exception)
            {
                // After a disconnect, the partial replies are looked up under the Service of the
                // first non-null command, which is the first one actually sent.
                if (exception.ReceivedResponses?.TryGetValue(nonNullCommands.First().Service, out responseFromAid) != true)
                {
                    throw;
                }
                exceptionDispatchInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception);
            }
            // The original sequence, nulls included, is passed on so the response object can match
            // results to the caller's positions. Any captured disconnect is handed over with it,
            // and raising it is left to that object.
            return new PiccoloCommandProcessorExecutedCommandsResponses(commands, responseFromAid, exceptionDispatchInfo, _logger);
        }

        /// <summary>
        /// The keys are the positions in the input sequence, and the counter advances for nulls
        /// too. For example, [null, a, null, b] gives the keys 1 and 3.
        /// </summary>
        private static SortedList<int, IPiccoloCommand> GetNonNullCommands(IEnumerable<IPiccoloCommand> commands)
        {
            SortedList<int, IPiccoloCommand> nonNullCommands = new SortedList<int, IPiccoloCommand>();
            int i = 0;
            foreach (IPiccoloCommand command in commands)
            {
                // Skip over nulls
                if (command != null)
                {
                    // Each position is written only once, so the indexer never overwrites an
                    // entry.
                    nonNullCommands[i] = command;
                }
                i++;
            }
            return nonNullCommands;
        }

        /// <summary>
        /// Returns a <see cref="string"/> which represents the specified decoded <see cref="IPiccoloCommand"/> responses.
        /// </summary>
        /// <param name="decodedResponseCount">The number of <see cref="IPiccoloCommand"/> responses that were successfully decoded.</param>
        /// <param name="decodedResponses">The decoded <see cref="IPiccoloCommand"/> responses.</param>
        /// <returns>A <see cref="string"/> which represents the specified decoded <see cref="IPiccoloCommand"/> responses.</returns>
        public static string ResponsesToString(int decodedResponseCount, params object[] decodedResponses)
        {
            return ResponsesToStringInternal(decodedResponseCount, decodedResponses);
        }

        /// <summary>
        /// Returns a <see cref="string"/> which represents the specified decoded <see cref="IPiccoloCommand"/> responses.
        /// </summary>
        /// <typeparam name="T">The return type of <see cref="IPiccoloCommand"/> responses.</typeparam>
        /// <param name="decodedResponseCount">The number of <see cref="IPiccoloCommand"/> responses that were successfully decoded.</param>
        /// <param name="decodedResponses">The decoded <see cref="IPiccoloCommand"/> responses.</param>
        /// <returns>A <see cref="string"/> which represents the specified decoded <see cref="IPiccoloCommand"/> responses.</returns>
        public static string ResponsesToString<T>(int decodedResponseCount, IReadOnlyList<T> decodedResponses)
        {
            // A null list is passed through as null so that the shared check below reports it.
            return ResponsesToStringInternal(decodedResponseCount, decodedResponses?.Select(x => (object)x)?.AsReadOnlyList());
        }

        private static string ResponsesToStringInternal(int decodedResponseCount, IReadOnlyList<object> decodedResponses)
        {
            decodedResponses.ThrowIfNull(nameof(decodedResponses));
            // The count must not exceed the number of responses given. For example, a count of 2
            // with three responses prints "Successfully decoded 2 of 3 expected chained
            // responses:" followed by two lines.
            decodedResponseCount.ThrowIfGreaterThan(nameof(decodedResponseCount), decodedResponses.Count);
            StringBuilder builder = new StringBuilder();
            // Invariant formatting keeps the numbers in the log independent of the current
            // culture.
            builder.AppendLine(FormattableString.Invariant($"Successfully decoded {decodedResponseCount} of {decodedResponses.Count} expected chained responses:"));
            // Only the first decodedResponseCount entries are printed. Later entries may hold
            // default values left by incomplete replies.
            for (int i = 0; i < decodedResponseCount; i++)
            {
                // The numbering is one-based for display, so entry 0 prints as "Decoded response
                // 1".
                builder.AppendLine(FormattableString.Invariant($"\tDecoded response {i + 1}: {ObjectToString(decodedResponses[i])}"));
            }
            return builder.ToString();
        }

        private static string ObjectToString(object input)
        {
            if (input == null)
            {
                // A null response is shown as the text "null" rather than causing an exception.
                return "null";
            }
            // Collections are printed as their elements joined by ", ", not as the collection type
            // name.
            if (input is System.Collections.IEnumerable enumerable)
            {
                return string.Join(", ", enumerable.Cast<object>());
            }
            return input.ToString();
        }

        #endregion
    }
}
