/*
 * The default system event layout: a raw code byte, a flags byte and a list of data bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadSystemEventLogV1DefaultBaseFrame : IAfsReadSystemEventLogV1BaseFrame, IAfsReadSystemEventLogV1Frame
    {
        byte Code { get; }
        byte Flags { get; }
        IReadOnlyList<byte> Data { get; }
    }
}
