/*
 * Exposes a parsed read-image-segment-log response: its header counts, minor version, the records
 * as frames, a text form and the raw response bytes.
 */
#pragma warning disable 109, 114, 219, 429, 168, 162

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System.Collections.Generic;
    
    public interface IAfsReadImageSegmentLogV1Response
    {
        ushort RecordsRead { get; }
        
        ushort RecordSize { get; }
        
        byte Minor { get; }
        
        IReadOnlyList<IAfsReadImageSegmentLogV1Frame> Frame { get; }
        
        string ToString(bool includeFrames);
        
        IReadOnlyList<byte> GetBytes();
    }
}
