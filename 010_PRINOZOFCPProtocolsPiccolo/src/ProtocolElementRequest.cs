using System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// A single element index. Count defaults to 0, which means no count field is encoded.
    /// </summary>
    public struct ProtocolElementRequest
    {
        public ushort Index { get; }

        // Usage internal allows us to calculate the count on Attempt Read Contexts in the Programmer
        internal ushort Count { get; }

        public ProtocolElementRequest(ushort index)
        {
            Count = 0;
            Index = index;
        }

        /// <summary>
        /// Keeps the index and replaces only the count.
        /// </summary>
        internal ProtocolElementRequest(ProtocolElementRequest protocolElementRequest, ushort count)
        {
            Index = protocolElementRequest.Index;
            Count = count;
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"Element {Index}");
        }
    }
}
