/*
 * Holds the responses to a batch of Piccolo commands and decodes them lazily, in execution order,
 * from the single byte array returned by the aid. Every lookup shares a cursor over the command
 * list and a chain state made of the remaining bytes, the next response index and the first
 * incomplete index. Each request decodes forward to its command, consuming the bytes of any
 * skipped null-response commands along the way. Once every non-null command is decoded, leftover
 * bytes are checked, the responses are logged, and any exception captured during execution is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo {

    /// <summary>
    /// Responses must be requested in the order the commands ran. Trace with commands [A, N, B],
    /// where N is a null-response command: asking for A decodes slot 0, then asking for B decodes N
    /// to consume its bytes and decodes B at slot 2. Asking for B first throws at A.
    /// </summary>
    internal class PiccoloCommandProcessorExecutedCommandsResponses : IPiccoloExecutedCommandsResponses {
        private readonly ExceptionDispatchInfo _exceptionDispatchInfo;
        private readonly ICategorizedLogger _logger;
        private readonly IReadOnlyList<IPiccoloCommand> _commands;
        /// <summary>
        /// One entry per command slot, in execution order. The flag starts true for null slots and
        /// null-response commands so they never hold back the all-decoded check; other entries
        /// become true once their response is decoded.
        /// </summary>
        private readonly List<(IPiccoloCommand Command, object Response, bool ResponseWasDecoded)> _parsedResults = new List<(IPiccoloCommand Command, object Response, bool ResponseWasDecoded)>();
        /// <summary>
        /// Reassigned with the value each DecodeCommandResponse call returns, which carries the
        /// unread bytes forward to the next command.
        /// </summary>
        private RemainingBytesAndChainedResponseResults _decodedChainedResponseResults;
        /// <summary>
        /// True when execution failed with an exception; decoding then records the first response
        /// that fails to decode instead of throwing.
        /// </summary>
        private readonly bool _possibleIncompleteResponseChain;
        /// <summary>
        /// Target count for the all-decoded check; null slots have no response and are excluded.
        /// </summary>
        private readonly int _nonNullCommandCount;
        /// <summary>
        /// Cursor into _parsedResults that only ever moves forward.
        /// </summary>
        private int _nextResponseIndex;

        public PiccoloCommandProcessorExecutedCommandsResponses(IEnumerable<IPiccoloCommand> commands, byte[] responseFromAid, ExceptionDispatchInfo exceptionDispatchInfo, ICategorizedLogger logger) {
            _exceptionDispatchInfo = exceptionDispatchInfo;
            _logger = logger;
            _commands = commands.ToList();
            Count = _commands.Count;
            _nonNullCommandCount = _commands.Count(c => c != null);
            for (var i = 0; i < _commands.Count; i++) {
                var warmupCommand = _commands[i] == null || _commands[i] is IPiccoloCommand<INullResponse>;
                _parsedResults.Add((_commands[i], null, warmupCommand));
            }
            _decodedChainedResponseResults = new RemainingBytesAndChainedResponseResults {
                RemainingResponseBytes = new ArraySegment<byte>(responseFromAid),
                NextResponseIndex = 0,
                IndexOfFirstIncompleteResponse = null,
            };
            _exceptionDispatchInfo = exceptionDispatchInfo;
            _possibleIncompleteResponseChain = _exceptionDispatchInfo != null;
        }

        public int Count { get; }

        /// <summary>
        /// Tests list membership with default equality only; it neither decodes anything nor shows
        /// whether reply bytes for the command arrived.
        /// </summary>
        public bool HasCommandResponse(IPiccoloCommand command) {
            if (command == null) {
                return false;
            }
            return _commands.Contains(command);
        }

        public T GetCommandResponse<T>(IPiccoloCommand<T> command) {
            if (command == null) {
                throw new InvalidOperationException("No results are returned for a null command instance.");
            }
            if (TryGetCommandResponse(command, out var result)) {
                return result;
            }
            throw new InvalidOperationException("Invalid command.");
        }

        public bool TryGetCommandResponse<T>(IPiccoloCommand<T> command, out T commandResponse) {
            commandResponse = default;
            if (command == null) {
                return false;
            }
            // Reference equality ties the request to its own slot, even when two equal command
            // objects share one batch.
            while (_nextResponseIndex < _parsedResults.Count && !ReferenceEquals(_parsedResults[_nextResponseIndex].Command, command)) {
                var cmd = _parsedResults[_nextResponseIndex].Command;
                // A skipped null-response command still occupies bytes in the reply, so it is
                // decoded to move past them, while a null slot consumes no bytes.
                if (cmd is IPiccoloCommand<INullResponse> tCmd) {
                    _decodedChainedResponseResults = _decodedChainedResponseResults.DecodeCommandResponse(tCmd, _possibleIncompleteResponseChain, out var resp);
                    _parsedResults[_nextResponseIndex] = (command, resp, true);
                } else if (cmd != null && !ReferenceEquals(cmd, command)) {
                    throw new InvalidOperationException("Results must be decoded in the order in which the commands were executed.");
                }
                _nextResponseIndex++;
            }
            // A miss leaves the cursor at the end of the list, so every later request on this
            // instance also returns false.
            if (_nextResponseIndex >= _parsedResults.Count) {
                return false; //maybe the requested command result was not executed
            }
            _decodedChainedResponseResults = _decodedChainedResponseResults.DecodeCommandResponse(command, _possibleIncompleteResponseChain, out var decodedResult);
            _parsedResults[_nextResponseIndex] = (command, decodedResult, true);
            commandResponse = decodedResult;
            _nextResponseIndex++;
            // Runs after each successful decode, but returns early until the last non-null command
            // has been decoded.
            CheckForAllResponsesDecodedAndMaybeThrowException();
            return true;
        }

        /// <summary>
        /// Only a false return gives an empty result, as for a null or unknown command; an
        /// out-of-order request still throws.
        /// </summary>
        public OptionalResult<T> GetOptionalCommandResponse<T>(IPiccoloCommand<T> command) {
            if (TryGetCommandResponse(command, out var result)) {
                return new OptionalResult<T>(result);
            }
            return new OptionalResult<T>();
        }

        private void CheckForAllResponsesDecodedAndMaybeThrowException() {
            var nonNullCommandResults = new List<object>(_nonNullCommandCount);
            foreach (var (cmd, response, responseDecoded) in _parsedResults) {
                if (cmd == null) {
                    continue;
                }
                if (!responseDecoded) {
                    return;
                }
                nonNullCommandResults.Add(response);
                if (nonNullCommandResults.Count == _nonNullCommandCount) {
                    break;
                }
            }
            // The null-response commands after the last one requested still have their reply
            // bytes; they are decoded on a copy for this check, so a later request still gets them.
            var decoded = _decodedChainedResponseResults;
            for (var i = _nextResponseIndex; i < _parsedResults.Count; i++) {
                if (_parsedResults[i].Command is IPiccoloCommand<INullResponse> trailingCmd) {
                    decoded = decoded.DecodeCommandResponse(trailingCmd, _possibleIncompleteResponseChain, out _);
                }
            }
            var remaining = decoded.RemainingResponseBytes;
            // Leftover bytes are an error only when every response decoded fully; after a
            // truncated reply the remainder is not checked.
            if (!decoded.IndexOfFirstIncompleteResponse.HasValue) {
                remaining.EnsureEntireResponseWasDecoded();
            }
            if (decoded.IndexOfFirstIncompleteResponse.HasValue) {
                _logger.Info(() => PiccoloCommandProcessor.ResponsesToString(decoded.IndexOfFirstIncompleteResponse ?? decoded.NextResponseIndex, nonNullCommandResults.ToArray()));
            } else {
                _logger.Debug(() => PiccoloCommandProcessor.ResponsesToString(decoded.IndexOfFirstIncompleteResponse ?? decoded.NextResponseIndex, nonNullCommandResults.ToArray()));
            }
            // Rethrows the captured execution exception with its original stack trace, only after
            // the responses have been logged.
            _exceptionDispatchInfo?.Throw();
        }
    }
}
