using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    ///     An implementation of <see cref="IBitStream"/> to provide concrete bit stream APIs useful for constructing Piccolo
    ///     protocol read requests.
    /// </summary>
    public class PiccoloReadBitStream : PiccoloBitStream
    {
        /// <summary>
        ///     Constructs a new instance of this class.
        /// </summary>
        public PiccoloReadBitStream()
        { }

        /// <summary>
        ///     Constructs a new instance of this class from another instance of <see cref="IBitStream"/>.
        /// </summary>
        /// <param name="bitStream">The <see cref="IBitStream"/> to use for this class's backing data storage.</param>
        public PiccoloReadBitStream(IBitStream bitStream)
            :
                base(bitStream)
        { }

        /// <summary>
        ///     Encodes and appends a series of contexts, groups, parameters, and elements to build a Piccolo read request.
        /// </summary>
        /// <param name="contextRequests">
        ///     A list of <see cref="ProtocolContextRequest"/> objects to encode and append to the end of this bit stream object.
        /// </param>
        public void EncodeAndAppendContexts(IList<ProtocolContextRequest> contextRequests)
        {
            // A null list throws here, but an empty list is allowed and still produces a single
            // done bit.
            contextRequests.ThrowIfNull(nameof(contextRequests));

            // With no contexts there is no primary index to encode, so only the terminating done
            // bit gets appended.
            if (contextRequests.Count > 0)
            {
                // Counts are filled in before anything is encoded, because the count checks below
                // read them from every context.
                CalculateRequestCounts(contextRequests);

                // Encode primary index first
                EncodeAndAppendInitialIndex(contextRequests[0].Index);

                // Encode each context
                for (var c = 0; c < contextRequests.Count; c++)
                {
                    // Index increment for non-consecutive entries, never for the first
                    var shouldIncrementIndex = (c == 0) ? false : contextRequests[c].Index - 1 != contextRequests[c - 1].Index;

                    // A zero count is treated as "not set", so nothing is encoded for that entry.
                    var shouldEncodeCount = contextRequests[c].Count != 0;

                    if (shouldIncrementIndex)
                    {
                        // Example: indexes 2 then 5 emit an increment computed from 5 and 2, while
                        // 2 then 3 emit nothing because consecutive entries are implied.
                        EncodeAndAppendIndexIncrement(contextRequests[c].Index, contextRequests[c - 1].Index);
                    }

                    if (shouldEncodeCount)
                    {
                        EncodeAndAppendCount(contextRequests[c].Count);
                    }

                    // Groups or A/DONE bit
                    if (contextRequests[c].Groups.Count > 0)
                    {
                        // Nesting recurses one level down, and each lower level writes its own
                        // done bit before control returns here.
                        EncodeAndAppendGroups(contextRequests[c].Groups);
                    }
                    else
                    {
                        // An entry with no children is sent as an "all" bit, meaning every child
                        // under that index is requested.
                        AppendAllBit();
                    }
                }
            }

            // End of contexts
            AppendDoneBit();
        }

        /// <summary>
        /// The caller only invokes this with a non-empty list, so indexing the first item is valid.
        /// </summary>
        private void EncodeAndAppendGroups(IList<ProtocolGroupRequest> groupRequests)
        {
            // Encode primary index first
            EncodeAndAppendInitialIndex(groupRequests[0].Index);

            // Encode each group
            for (var g = 0; g < groupRequests.Count; g++)
            {
                // Index increment for non-consecutive entries, never for the first
                var shouldIncrementIndex = (g == 0) ? false : groupRequests[g].Index - 1 != groupRequests[g - 1].Index;

                // Count and increment follow the same rules as at the context level; the bit order
                // index, count, children must stay the same at every level.
                var shouldEncodeCount = groupRequests[g].Count != 0;

                if (shouldIncrementIndex)
                {
                    EncodeAndAppendIndexIncrement(groupRequests[g].Index, groupRequests[g - 1].Index);
                }

                if (shouldEncodeCount)
                {
                    EncodeAndAppendCount(groupRequests[g].Count);
                }

                // Parameters or A/DONE bit
                if (groupRequests[g].Parameters.Count > 0)
                {
                    // Parameters are encoded before this group's entry is finished, so the
                    // parameter done bit lands before the next group's bits.
                    EncodeAndAppendParameters(groupRequests[g].Parameters);
                }
                else
                {
                    AppendAllBit();
                }
            }

            // End of groups
            AppendDoneBit();
        }

        /// <summary>
        /// This is only reached with at least one parameter, because the caller checks the count
        /// first.
        /// </summary>
        private void EncodeAndAppendParameters(IList<ProtocolParameterRequest> parameterRequests)
        {
            // Encode primary index first
            EncodeAndAppendInitialIndex(parameterRequests[0].Index);

            // Encode each parameter
            for (var p = 0; p < parameterRequests.Count; p++)
            {
                // Index increment for non-consecutive entries, never for the first
                var shouldIncrementIndex = (p == 0) ? false : parameterRequests[p].Index - 1 != parameterRequests[p - 1].Index;

                var shouldEncodeCount = parameterRequests[p].Count != 0;

                if (shouldIncrementIndex)
                {
                    EncodeAndAppendIndexIncrement(parameterRequests[p].Index, parameterRequests[p - 1].Index);
                }

                if (shouldEncodeCount)
                {
                    EncodeAndAppendCount(parameterRequests[p].Count);
                }

                // Elements or A/DONE bit
                if (parameterRequests[p].Elements.Count > 0)
                {
                    // Elements form the deepest level, so they have no children of their own and
                    // no "all" bit.
                    EncodeAndAppendElements(parameterRequests[p].Elements);
                }
                else
                {
                    AppendAllBit();
                }
            }

            // End of parameters
            AppendDoneBit();
        }

        /// <summary>
        /// This is only reached with at least one element; each element contributes only an
        /// optional increment and count.
        /// </summary>
        private void EncodeAndAppendElements(IList<ProtocolElementRequest> elementRequests)
        {
            // Encode primary index first
            EncodeAndAppendInitialIndex(elementRequests[0].Index);

            // Encode each element
            for (var e = 0; e < elementRequests.Count; e++)
            {
                // Index increment for non-consecutive entries, never for the first
                var shouldIncrementIndex = (e == 0) ? false : elementRequests[e].Index - 1 != elementRequests[e - 1].Index;

                var shouldEncodeCount = elementRequests[e].Count != 0;

                if (shouldIncrementIndex)
                {
                    EncodeAndAppendIndexIncrement(elementRequests[e].Index, elementRequests[e - 1].Index);
                }

                if (shouldEncodeCount)
                {
                    EncodeAndAppendCount(elementRequests[e].Count);
                }
            }

            // End of elements
            AppendDoneBit();
        }
    }
}
