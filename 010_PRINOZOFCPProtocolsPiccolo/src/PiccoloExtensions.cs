using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo {
    /// <summary>
    /// Extension methods for working with the Piccolo protocol.
    /// </summary>
    public static class PiccoloExtensions {

        /// <summary>
        /// Decodes the response bytes of a single command.
        /// </summary>
        /// <param name="responseFromAid">
        /// The full response packet data from the FCP aid after executing the command.
        /// This may also contain the responses from previous commands.
        /// </param>
        /// <param name="command">
        /// The command that was executed to get to this point.
        /// </param>
        /// <param name="result">
        /// The decoded response from the command.
        /// </param>
        /// <param name="responseBytesMayBeIncomplete">
        /// True if incomplete response bytes may be provided; false if the response must be fully and completely decoded.
        /// </param>
        /// <returns>
        /// The results of executing the command, including any remaining unused bytes from the response packet.
        /// </returns>
        public static RemainingBytesAndChainedResponseResults DecodeCommandResponse<T>(this byte[] responseFromAid, IPiccoloCommand<T> command, bool responseBytesMayBeIncomplete, out T result) {
            // Starts a fresh chain at response index 0 over the whole packet.
            return DecodeCommandResponse(new RemainingBytesAndChainedResponseResults {
                RemainingResponseBytes = new ArraySegment<byte>(responseFromAid),
                NextResponseIndex = 0,
                IndexOfFirstIncompleteResponse = null,
            }, command, responseBytesMayBeIncomplete, out result);
        }

        /// <summary>
        /// Decodes the response bytes of a single command.
        /// </summary>
        /// <param name="remainingChainedResponses">
        /// The results of a previous command execution call containing the remaining response bytes.
        /// </param>
        /// <param name="command">
        /// The command that was executed to get to this point.
        /// </param>
        /// <param name="result">
        /// The decoded response from the command.
        /// </param>
        /// <param name="responseBytesMayBeIncomplete">
        /// True if incomplete response bytes may be provided; false if the response must be fully and completely decoded.
        /// </param>
        /// <returns>
        /// The results of executing the command.
        /// </returns>
        public static RemainingBytesAndChainedResponseResults DecodeCommandResponse<T>(this RemainingBytesAndChainedResponseResults remainingChainedResponses, IPiccoloCommand<T> command, bool responseBytesMayBeIncomplete, out T result) {
            // An empty segment here means a failed but tolerated decode leaves no remaining bytes.
            var remainingBytes = new ArraySegment<byte>();
            result = default;
            var responseIndex = remainingChainedResponses.NextResponseIndex;
            // The index moves forward even when decoding is skipped, so NextResponseIndex keeps
            // counting every command in the chain.
            remainingChainedResponses.NextResponseIndex++;
            if (remainingChainedResponses.IndexOfFirstIncompleteResponse != null) {
                // After the first incomplete response, later commands are not decoded and get
                // default results, because their byte positions can no longer be known.
                return remainingChainedResponses;
            }
            try {
                // Returns the decoded value and gives back the bytes after this command's
                // response, which become the start of the next command's response.
                result = command.DecodeResponse(remainingChainedResponses.RemainingResponseBytes, out remainingBytes);
            } catch {
                //any errors here are likely due to the incomplete response bytes
                result = default;
                if (responseBytesMayBeIncomplete) {
                    // Records where the chain broke instead of throwing; the caller uses this
                    // index to skip the leftover-byte check and to log the truncation.
                    remainingChainedResponses.IndexOfFirstIncompleteResponse = responseIndex;
                } else {
                    throw;
                }
            }
            remainingChainedResponses.RemainingResponseBytes = remainingBytes;
            return remainingChainedResponses;
        }

        /// <summary>
        /// Throws when any byte is left after every response has been decoded; an empty segment
        /// passes.
        /// </summary>
        public static void EnsureEntireResponseWasDecoded(this ArraySegment<byte> remainingBytesAfterDecoding) {
            if (remainingBytesAfterDecoding.Count > 0) {
                throw new InvalidOperationException("The aid returned more data than expected for the Piccolo commands that were executed.");
            }
        }
    }
}
