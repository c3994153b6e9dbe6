/*
 * Trace layout V1a: the same members as V1, plus an NfmiError field typed by the NfmiErrors
 * enumeration.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadExceptionTraceV1TraceV1aResponse
    {
        string Filename { get; }
        ushort StackDepth { get; }
        IReadOnlyList<uint> Stack { get; }
        byte Partition { get; }
        IReadOnlyList<uint> FsmStates { get; }
        NfmiErrors NfmiError { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
