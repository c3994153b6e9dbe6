/*
 * Value type naming one parameter index and its element requests; an empty Elements list makes the
 * bit-stream writer copy the whole parameter.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public struct ProtocolParameterRequest
    {
        public ushort Index { get; }

        public IList<ProtocolElementRequest> Elements { get; }

        // Usage internal allows us to calculate the count on Attempt Read Contexts in the Programmer
        internal ushort Count { get; }

        public ProtocolParameterRequest(ushort index, IList<ProtocolElementRequest> elements = null)
        {
            Count = 0;
            Index = index;
            Elements = elements;
        }

        /// <summary>
        /// Keeps Index and the same Elements list reference; only Count changes.
        /// </summary>
        internal ProtocolParameterRequest(ProtocolParameterRequest protocolParameterRequest, ushort count)
        {
            Count = count;
            Index = protocolParameterRequest.Index;
            Elements = protocolParameterRequest.Elements;
        }

        public override string ToString()
        {
            // Elements must be non-null, as this reads its Count.
            return FormattableString.Invariant($"Parameter {Index}, {Elements.Count} Elements");
        }
    }
}
