using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    /// <summary>
    /// Turns element values into the LPI bitstream that a parameter script carries, either in full
    /// or trimmed.
    /// </summary>
    public class LpiBitstreamScriptDataFactory : ILpiBitstreamScriptDataFactory
    {
        private readonly ICategorizedLogger _log;
        private readonly IProtocolContextRequestFactory _requestFactory;

        public LpiBitstreamScriptDataFactory(ICategorizedLogger log, IProtocolContextRequestFactory requestFactory)
        {
            _log = log.ThrowIfNull(nameof(log));
            _requestFactory = requestFactory.ThrowIfNull(nameof(requestFactory));
        }

        /// <summary>
        /// Returns the LPI bitstream to be used for the migration script.
        /// </summary>
        /// <param name="compressed">If true, each LPI bit stream will have its leading zero elements removed to make the bitstream shorter, and will insert a ScriptUncMaskElement into the PSM. If false, each LPI bit stream will contain the full LPI data bits</param>
        /// <param name="elementKeys">Element Keys for which bitstream data has been requested.</param>
        /// <param name="data">Value of data associated with each of the elements requested.</param>
        /// <param name="elementBitCounts">Number of bits associated with each element key in <paramref name="elementKeys"/>.</param>
        /// <param name="contextPropertyProvider">The context lookup service to use when establishing addressing and other protocol format information.</param>
        /// <returns>LPI bitstream, which must be stored in XML as a hex-escaped string.</returns>
        public byte[] GetLpiBitstreamForParameterScript(bool compressed, IReadOnlyList<ElementKey> elementKeys, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider)
        {
            // All four inputs are validated before any request or stream is created, so a null
            // fails fast with the argument's name.
            elementKeys.ThrowIfNull(nameof(elementKeys));
            data.ThrowIfNull(nameof(data));
            elementBitCounts.ThrowIfNull(nameof(elementBitCounts));
            contextPropertyProvider.ThrowIfNull(nameof(contextPropertyProvider));

            // One context request is built for each element key. The encoder pairs these requests
            // with the bytes in data.
            IList<ProtocolContextRequest> contextRequestsList = _requestFactory.CreateProtocolContextRequests(elementKeys);
              
            PiccoloWriteBitStream writeBitStream = new PiccoloWriteBitStream();
            
            // Only the trimmed encoding uses elementBitCounts. The full encoding ignores it,
            // although it must still be non-null.
            if (compressed)
            {
                writeBitStream.EncodeAndAppendCompressedContexts(contextRequestsList, data, elementBitCounts, contextPropertyProvider);
            }
            else
            {
                writeBitStream.EncodeAndAppendContexts(contextRequestsList, data, contextPropertyProvider);
            }
                
            // The lambda defers building the hex dump, so the stream is only formatted if the
            // logger evaluates the message.
            _log.Info(() => FormattableString.Invariant($"Compressed: {compressed}, VLC bitstream: {writeBitStream.Stream.ToHexString(" ")}."));

            // The caller gets a plain byte array of the encoded stream. The documented contract
            // says it must be stored in XML as a hex-escaped string.
            return writeBitStream.Stream.AsArray();
        }

    }
}
