/*
 * A test modality record whose typed frames each hold a single byte Count and can serialize
 * themselves through GetBytes.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsTestModalityV1 : IMmsBaseModalityV1
    {
        IReadOnlyList<IMmsTestModalityV1Frame> Frame { get; }
        string ToString(bool includeFrames);
    }
    
    public interface IMmsTestModalityV1Frame
    {
        byte Count { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
