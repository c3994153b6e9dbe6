/*
 * An audio quality test result: block and error counts as unsigned 32-bit values, plus the raw
 * bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiGetAudioQualityTestResultsV1Response
    {
        uint Blocks { get; }
        uint Errors { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
