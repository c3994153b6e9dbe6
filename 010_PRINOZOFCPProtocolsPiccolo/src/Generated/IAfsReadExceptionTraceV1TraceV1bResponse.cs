/*
 * Trace layout V1b: the same members as V1a, with Partition and NfmiError declared first. It has
 * no base interface in common with V1a.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadExceptionTraceV1TraceV1bResponse
    {
        byte Partition { get; }
        NfmiErrors NfmiError { get; }
        string Filename { get; }
        ushort StackDepth { get; }
        IReadOnlyList<uint> Stack { get; }
        IReadOnlyList<uint> FsmStates { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
