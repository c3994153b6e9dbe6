/*
 * Formats buffer segments into one command buffer for a target memory, listing the memories it
 * supports and the byte length of its slave command header.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    public interface ISetParametersCommandFormattingStrategy
    {
        IEnumerable<MemoryIdentifier> SupportedMemories { get; }
        int SlaveCommandHeaderByteLength { get; }
        byte[] GetCommandBuffer(MemoryIdentifier targetMemory, BufferSegmentCollection bufferSegments);
    }
}
