/*
 * Members that every system event record shares: the event group, an optional date and time, a
 * boot count byte and the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "SystemEventFields", Description = "Possible system events.")]
    public interface IAfsReadSystemEventLogV1Frame
    {
        SystemEventGroups Group { get; }
        System.DateTimeOffset? DateTime { get; }
        byte BootCount { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
