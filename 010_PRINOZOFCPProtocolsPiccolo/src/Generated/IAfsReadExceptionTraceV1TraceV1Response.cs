/*
 * Trace layout V1: the source filename as text, the stack depth and stack words, a partition byte,
 * and the FsmStates list.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadExceptionTraceV1TraceV1Response
    {
        string Filename { get; }
        ushort StackDepth { get; }
        IReadOnlyList<uint> Stack { get; }
        byte Partition { get; }
        IReadOnlyList<uint> FsmStates { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
