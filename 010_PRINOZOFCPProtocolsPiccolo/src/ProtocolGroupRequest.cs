/*
 * Value type naming one group index and its parameter requests, with a Count settable only through
 * the internal constructor.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public struct ProtocolGroupRequest
    {
        public ushort Index { get; }

        public IList<ProtocolParameterRequest> Parameters { get; }

        // Usage internal allows us to calculate the count on Attempt Read Contexts in the Programmer
        internal ushort Count { get; }

        public ProtocolGroupRequest(ushort index, IList<ProtocolParameterRequest> parameters = null)
        {
            Count = 0;
            Index = index;
            Parameters = parameters;
        }

        /// <summary>
        /// Keeps Index and the same Parameters list reference; only Count changes.
        /// </summary>
        internal ProtocolGroupRequest(ProtocolGroupRequest protocolGroupRequest, ushort count)
        {
            Count = count;
            Index = protocolGroupRequest.Index;
            Parameters = protocolGroupRequest.Parameters;
        }

        public override string ToString()
        {
            // Parameters must be non-null, as this reads its Count.
            return FormattableString.Invariant($"Group {Index}, {Parameters.Count} Parameters");
        }
    }
}
