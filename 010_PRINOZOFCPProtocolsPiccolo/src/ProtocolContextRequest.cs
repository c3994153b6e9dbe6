/*
 * Value type naming one context index and the group requests under it, with a Count that only the
 * internal constructor can set.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public struct ProtocolContextRequest
    {
        public ushort Index { get; }

        public IList<ProtocolGroupRequest> Groups { get; }

        // Usage internal allows us to calculate the count on Attempt Read Contexts in the Programmer
        internal ushort Count { get; }

        public ProtocolContextRequest(ushort index, IList<ProtocolGroupRequest> groups = null)
        {
            Count = 0;
            Index = index;
            Groups = groups;
        }

        /// <summary>
        /// Copies Index and the same Groups list reference, changing only Count.
        /// </summary>
        internal ProtocolContextRequest(ProtocolContextRequest protocolContextRequest, ushort count)
        {
            Count = count;
            Index = protocolContextRequest.Index;
            Groups = protocolContextRequest.Groups;
        }

        public override string ToString()
        {
            // Reads Groups.Count, so Groups must be set.
            return FormattableString.Invariant($"Context {Index}, {Groups.Count} Groups");
        }
    }
}
