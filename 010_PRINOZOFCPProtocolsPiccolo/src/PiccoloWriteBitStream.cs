/*
 * Serialises a request tree of contexts, groups, parameters and elements into the underlying bit
 * stream, copying selected data bits wherever the tree stops descending. The compressed path sizes
 * each span from a per-element bit-count dictionary, while the other path uses sizes that
 * IContextProperties reports. Each level writes its first index. Then, for each request, it writes
 * an increment when the index is not adjacent to the previous one, a count when Count is nonzero,
 * and either its child list or an all bit followed by the whole span. A done bit closes each list.
 * The _dataBitIndex field carries the data read position across all levels and across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class PiccoloWriteBitStream : PiccoloBitStream
    {
        /// <summary>
        /// Bit offset into data of the next span to copy. Every copied span advances it by that
        /// span's size, and nothing in this class resets it, so a second encode on the same
        /// instance keeps reading from where the first one stopped.
        /// </summary>
        private int _dataBitIndex;

        public PiccoloWriteBitStream()
        {
        }

        public PiccoloWriteBitStream(IBitStream bitStream) : base(bitStream)
        {
        }

        /// <summary>
        /// Compressed entry point: span sizes come from elementBitCounts, keyed per element,
        /// instead of from context properties. An empty request list means all contexts: one all
        /// bit, then the sum of every dictionary entry, read from bit 0 of data. Otherwise each
        /// context is written in list order.
        /// </summary>
        public void EncodeAndAppendCompressedContexts(IList<ProtocolContextRequest> contextRequests, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider)
        {
            contextRequests.ThrowIfNull(nameof(contextRequests));

            if (contextRequests.Count > 0)
            {
                // Runs before any index or count is written, and the Count values read in the loop
                // below are taken from the list after this call.
                CalculateRequestCounts(contextRequests);

                // The first index is written once up front; later contexts add an increment only
                // when they do not directly follow the previous one.
                EncodeAndAppendInitialIndex(contextRequests[0].Index);

                for (int i = 0; i < contextRequests.Count(); ++i)
                {
                    // An increment is needed only when this index is not exactly one past the
                    // previous one. For example, indices 3, 4, 7 write a single increment, from 4
                    // to 7, before the third request. The first request never writes one.
                    bool incrementEncodingIsRequired = i != 0 && contextRequests[i].Index - 1 != contextRequests[i - 1].Index;
                    // Requests built with the public constructor carry Count 0, so they write no
                    // count.
                    bool countEncodingIsRequired = contextRequests[i].Count != 0;

                    // Fetched for every context, though this compressed path uses only its Index,
                    // to filter elementBitCounts at every lower level.
                    IContextProperties contextProperties = contextPropertyProvider.GetProperties(contextRequests[i].Index);

                    if (incrementEncodingIsRequired)
                    {
                        EncodeAndAppendIndexIncrement(contextRequests[i].Index, contextRequests[i - 1].Index);
                    }

                    if (countEncodingIsRequired)
                    {
                        EncodeAndAppendCount(contextRequests[i].Count);
                    }

                    if (contextRequests[i].Groups.Count > 0)
                    {
                        EncodeAndAppendCompressedGroups(contextRequests[i].Groups, data, elementBitCounts, contextProperties);
                    }
                    else // All
                    {
                        // An empty Groups list selects the whole context, marked by an all bit
                        // before its data.
                        AppendAllBit();

                        // The bits copied are the sum of the element bit counts for this context,
                        // and the read position moves by the same number of bits.
                        int sizeInBits = GetContextSizeInBits(elementBitCounts, contextProperties.Index);
                        AppendDataInBits(data, _dataBitIndex, sizeInBits);
                        
                        _dataBitIndex += sizeInBits;
                    }
                }
            }
            else // ALL
            {
                // The whole-memory case reads from bit 0 of data and leaves _dataBitIndex
                // untouched.
                int dataBitIndex = 0;

                // Adds every entry across all contexts; an empty dictionary gives 0 bits to copy.
                int sizeInBits = GetSizeOfAllContextsInBits(elementBitCounts);

                AppendAllBit();

                AppendDataInBits(data, dataBitIndex, sizeInBits);
            }

            // Closes the context list in both branches.
            AppendDoneBit();
        }

        /// <summary>
        /// Reads groupRequests[0] at once, so it needs at least one group; the caller only invokes
        /// it when Groups.Count &gt; 0. Mirrors the context loop one level down, filtering sizes by
        /// context and group index.
        /// </summary>
        private void EncodeAndAppendCompressedGroups(IList<ProtocolGroupRequest> groupRequests, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextProperties contextProperties)
        {
            EncodeAndAppendInitialIndex(groupRequests[0].Index);

            for (int i = 0; i < groupRequests.Count(); ++i)
            {
                bool incrementEncodingIsRequired = i != 0 && groupRequests[i].Index - 1 != groupRequests[i - 1].Index;
                bool countEncodingIsRequired = groupRequests[i].Count != 0;

                if (incrementEncodingIsRequired)
                {
                    EncodeAndAppendIndexIncrement(groupRequests[i].Index, groupRequests[i - 1].Index);
                }

                if (countEncodingIsRequired)
                {
                    EncodeAndAppendCount(groupRequests[i].Count);
                }

                if (groupRequests[i].Parameters.Count > 0)
                {
                    EncodeAndAppendCompressedParameters(groupRequests[i].Parameters, data, elementBitCounts, groupRequests[i].Index, contextProperties);
                }
                else // ALL
                {
                    // No parameters listed means the whole group: its size is the sum of all
                    // element bit counts with this context and group index.
                    AppendAllBit();

                    int sizeInBits = GetGroupSizeInBits(elementBitCounts, contextProperties.Index, groupRequests[i].Index);
                    AppendDataInBits(data, _dataBitIndex, sizeInBits);

                    _dataBitIndex += sizeInBits;
                }
            }

            // Ends this context's group list before the loop above writes the next context's
            // increment or count.
            AppendDoneBit();
        }

        /// <summary>
        /// Same scheme for the parameters of one group; groupIndex comes from the caller because
        /// parameter requests do not carry their group.
        /// </summary>
        private void EncodeAndAppendCompressedParameters(IList<ProtocolParameterRequest> parameterRequests, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, int groupIndex, IContextProperties contextProperties)
        {
            EncodeAndAppendInitialIndex(parameterRequests[0].Index);

            for (int i = 0; i < parameterRequests.Count(); ++i)
            {
                bool incrementEncodingIsRequired = i != 0 && parameterRequests[i].Index - 1 != parameterRequests[i - 1].Index;
                bool countEncodingIsRequired = parameterRequests[i].Count != 0;

                if (incrementEncodingIsRequired)
                {
                    EncodeAndAppendIndexIncrement(parameterRequests[i].Index, parameterRequests[i - 1].Index);
                }

                if (countEncodingIsRequired)
                {
                    EncodeAndAppendCount(parameterRequests[i].Count);
                }

                if (parameterRequests[i].Elements.Count > 0)
                {
                    EncodeAndAppendCompressedElements(parameterRequests[i].Elements, data, elementBitCounts, groupIndex, parameterRequests[i].Index, contextProperties);
                }
                else // ALL
                {
                    AppendAllBit();

                    // An empty Elements list, such as one the request factory builds from a key
                    // with a negative ElementIndex, copies the whole parameter: the sum of every
                    // element of this context, group and parameter.
                    int sizeInBits = GetParameterSizeInBits(elementBitCounts, contextProperties.Index, groupIndex, parameterRequests[i].Index);
                    AppendDataInBits(data, _dataBitIndex, sizeInBits);

                    _dataBitIndex += sizeInBits;
                }
            }

            AppendDoneBit();
        }
       
        /// <summary>
        /// Innermost level: every element request copies exactly one element's bits, so there is no
        /// all-bit branch here.
        /// </summary>
        private void EncodeAndAppendCompressedElements(IList<ProtocolElementRequest> elementRequests, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, int groupIndex, int parameterIndex, IContextProperties contextProperties)
        {
            EncodeAndAppendInitialIndex(elementRequests[0].Index);

            for (int i = 0; i < elementRequests.Count(); ++i)
            {
                bool incrementEncodingIsRequired = i != 0 && elementRequests[i].Index - 1 != elementRequests[i - 1].Index;
                bool countEncodingIsRequired = elementRequests[i].Count != 0;

                if (incrementEncodingIsRequired)
                {
                    EncodeAndAppendIndexIncrement(elementRequests[i].Index, elementRequests[i - 1].Index);
                }

                if (countEncodingIsRequired)
                {
                    EncodeAndAppendCount(elementRequests[i].Count);
                }

                // Throws if the exact element key is absent, rather than copying zero bits.
                int sizeInBits = GetElementSizeInBits(elementBitCounts, contextProperties.Index, groupIndex, parameterIndex, elementRequests[i].Index);
                AppendDataInBits(data, _dataBitIndex, sizeInBits);
                _dataBitIndex += sizeInBits;
            }

            AppendDoneBit();
        }

        /// <summary>
        /// Sums every bit count in the dictionary; for example, entries 8, 16 and 1 give 25.
        /// </summary>
        private static int GetSizeOfAllContextsInBits(IDictionary<ElementKey, byte> elementBitCounts)
        {
            int size = 0;
            foreach (ElementKey key in elementBitCounts.Keys)
            {
                size += elementBitCounts[key];
            }

            return size;
        }

        /// <summary>
        /// Each of these size helpers scans the whole dictionary and sums the entries whose key
        /// matches every given index; no match yields 0.
        /// </summary>
        private static int GetContextSizeInBits(IDictionary<ElementKey, byte> elementBitCounts, ushort contextIndex)
        {
            int size = 0;
            foreach (ElementKey key in elementBitCounts.Keys)
            {
                if (key.ContextIndex == contextIndex)
                {
                    size += elementBitCounts[key];
                }
            }
            return size;
        }

        /// <summary>
        /// Matches both ContextIndex and GroupIndex.
        /// </summary>
        private static int GetGroupSizeInBits(IDictionary<ElementKey, byte> elementBitCounts, ushort contextIndex, int groupIndex)
        {
            int size = 0;
            foreach (ElementKey key in elementBitCounts.Keys)
            {
                if (key.ContextIndex == contextIndex && key.GroupIndex == groupIndex)
                {
                    size += elementBitCounts[key];
                }
            }
            return size;
        }

        /// <summary>
        /// Matches ContextIndex, GroupIndex and ParameterIndex together.
        /// </summary>
        private static int GetParameterSizeInBits(IDictionary<ElementKey, byte> elementBitCounts, ushort contextIndex, int groupIndex, int parameterIndex)
        {
            int size = 0;
            foreach (ElementKey key in elementBitCounts.Keys)
            {
                if (key.ContextIndex == contextIndex && key.GroupIndex == groupIndex && key.ParameterIndex == parameterIndex)
                {
                    size += elementBitCounts[key];
                }
            }
            return size;
        }

        /// <summary>
        /// Builds the exact key and throws InvalidOperationException when it is missing, so an
        /// element request with no recorded bit count stops the encoding.
        /// </summary>
        private static int GetElementSizeInBits(IDictionary<ElementKey, byte> elementBitCounts, ushort contextIndex, int groupIndex, int parameterIndex, int elementIndex)
        {
            ElementKey key = new ElementKey(contextIndex, (ushort)groupIndex, (ushort)parameterIndex, elementIndex);

            if (!elementBitCounts.ContainsKey(key))
            {
                throw new InvalidOperationException($"Element {key} was not found in the {nameof(elementBitCounts)} dictionary");
            }

            return elementBitCounts[key];
        }

        /// <summary>
        /// Uncompressed counterpart: context and group spans are byte sizes times 8, so they are
        /// whole bytes, while parameters and elements use bit sizes from IContextProperties.
        /// </summary>
        public void EncodeAndAppendContexts(IList<ProtocolContextRequest> contextRequests, byte[] data, IContextPropertyProvider contextPropertyProvider)
        {
            contextRequests.ThrowIfNull(nameof(contextRequests));

            if (contextRequests.Count > 0)
            {
                CalculateRequestCounts(contextRequests);

                EncodeAndAppendInitialIndex(contextRequests[0].Index);

                for (int i = 0; i < contextRequests.Count(); ++i)
                {
                    bool incrementEncodingIsRequired = i != 0 && contextRequests[i].Index - 1 != contextRequests[i - 1].Index;
                    bool countEncodingIsRequired = contextRequests[i].Count != 0;

                    IContextProperties contextProperties = contextPropertyProvider.GetProperties(contextRequests[i].Index);

                    if (incrementEncodingIsRequired)
                    {
                        EncodeAndAppendIndexIncrement(contextRequests[i].Index, contextRequests[i - 1].Index);
                    }

                    if (countEncodingIsRequired)
                    {
                        EncodeAndAppendCount(contextRequests[i].Count);
                    }

                    if (contextRequests[i].Groups.Count > 0)
                    {
                        EncodeAndAppendGroups(contextRequests[i].Groups, data, contextProperties);
                    }
                    else // ALL
                    {
                        AppendAllBit();

                        // Example: ContextSizeInBytes 5 copies 40 bits and advances the read
                        // position by 40.
                        int sizeInBits = contextProperties.ContextSizeInBytes * 8;
                        AppendDataInBits(data, _dataBitIndex, sizeInBits);

                        _dataBitIndex += contextProperties.ContextSizeInBytes * 8;
                    }
                }
            }
            else // ALL
            {
                int dataBitIndex = 0;

                // Sums the byte sizes of every context the provider reports, then converts to
                // bits; for example, contexts of 4 and 6 bytes give 80 bits.
                int sizeInBits = contextPropertyProvider.GetAllContextProperties().Sum(c => c.ContextSizeInBytes) * 8;

                AppendAllBit();

                AppendDataInBits(data, dataBitIndex, sizeInBits);
            }

            AppendDoneBit();
        }

        /// <summary>
        /// Group level of the uncompressed path; a whole group copies its byte size times 8 bits.
        /// </summary>
        private void EncodeAndAppendGroups(IList<ProtocolGroupRequest> groupRequests, byte[] data, IContextProperties contextProperties)
        {
            EncodeAndAppendInitialIndex(groupRequests[0].Index);

            for (int i = 0; i < groupRequests.Count(); ++i)
            {
                bool incrementEncodingIsRequired = i != 0 && groupRequests[i].Index - 1 != groupRequests[i - 1].Index;
                bool countEncodingIsRequired = groupRequests[i].Count != 0;

                if (incrementEncodingIsRequired)
                {
                    EncodeAndAppendIndexIncrement(groupRequests[i].Index, groupRequests[i - 1].Index);
                }

                if (countEncodingIsRequired)
                {
                    EncodeAndAppendCount(groupRequests[i].Count);
                }

                if (groupRequests[i].Parameters.Count > 0)
                {
                    EncodeAndAppendParameters(groupRequests[i].Parameters, data, groupRequests[i].Index, contextProperties);
                }
                else // ALL
                {
                    AppendAllBit();

                    int sizeInBits = contextProperties.GetGroupSizeInBytes(groupRequests[i].Index) * 8;
                    AppendDataInBits(data, _dataBitIndex, sizeInBits);

                    _dataBitIndex += sizeInBits;
                }
            }

            AppendDoneBit();
        }

        /// <summary>
        /// Parameter sizes come directly in bits from contextProperties. The size is fetched before
        /// the index and count are written but is used only when the whole parameter is copied.
        /// </summary>
        private void EncodeAndAppendParameters(IList<ProtocolParameterRequest> parameterRequests, byte[] data, int groupIndex, IContextProperties contextProperties)
        {
            EncodeAndAppendInitialIndex(parameterRequests[0].Index);

            for (int i = 0; i < parameterRequests.Count(); ++i)
            {
                bool incrementEncodingIsRequired = i != 0 && parameterRequests[i].Index - 1 != parameterRequests[i - 1].Index;
                bool countEncodingIsRequired = parameterRequests[i].Count != 0;

                int sizeInBits = contextProperties.GetParameterSizeInBits(groupIndex, parameterRequests[i].Index);

                if (incrementEncodingIsRequired)
                {
                    EncodeAndAppendIndexIncrement(parameterRequests[i].Index, parameterRequests[i - 1].Index);
                }

                if (countEncodingIsRequired)
                {
                    EncodeAndAppendCount(parameterRequests[i].Count);
                }

                if (parameterRequests[i].Elements.Count > 0)
                {
                    EncodeAndAppendElements(parameterRequests[i].Elements, data, groupIndex, parameterRequests[i].Index, contextProperties);
                }
                else // ALL
                {
                    AppendAllBit();
                    
                    AppendDataInBits(data, _dataBitIndex, sizeInBits);

                    _dataBitIndex += sizeInBits;
                }
            }

            AppendDoneBit();
        }

        /// <summary>
        /// Each element's index, increment and count precede its data bits, whose size comes from
        /// contextProperties.
        /// </summary>
        private void EncodeAndAppendElements(IList<ProtocolElementRequest> elementRequests, byte[] data, int groupIndex, int parameterIndex, IContextProperties contextProperties)
        {
            EncodeAndAppendInitialIndex(elementRequests[0].Index);

            for (int i = 0; i < elementRequests.Count(); ++i)
            {
                bool incrementEncodingIsRequired = i != 0 && elementRequests[i].Index - 1 != elementRequests[i - 1].Index;
                bool countEncodingIsRequired = elementRequests[i].Count != 0;

                int sizeInBits = contextProperties.GetElementSizeInBits(groupIndex, parameterIndex, elementRequests[i].Index);

                if (incrementEncodingIsRequired)
                {
                    EncodeAndAppendIndexIncrement(elementRequests[i].Index, elementRequests[i - 1].Index);
                }

                if (countEncodingIsRequired)
                {
                    EncodeAndAppendCount(elementRequests[i].Count);
                }
                
                AppendDataInBits(data, _dataBitIndex, sizeInBits);

                _dataBitIndex += sizeInBits;
            }

            AppendDoneBit();
        }

        /// <summary>
        /// Forwards to the base class's _stream.AppendBits. It does not move _dataBitIndex; the
        /// encoders advance that themselves.
        /// </summary>
        public void AppendDataInBits(byte[] data, int dataBitIndex, int countOfBits)
        {
            _stream.AppendBits(data, dataBitIndex, countOfBits);
        }
    }
}
