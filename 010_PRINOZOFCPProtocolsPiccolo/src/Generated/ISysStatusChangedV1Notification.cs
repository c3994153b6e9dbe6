/*
 * Exposes a system status change notification as eight read-only flags, such as Ready, DfuMode and
 * WiredProgrammer. GetBytes returns its contents as a read-only byte list, and the interface has
 * no setters.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Extensions;

using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysStatusChangedV1Notification
    {
        bool Ready { get; }
        bool Shutdown { get; }
        bool FactoryMode { get; }
        bool LowPower { get; }
        bool DfuMode { get; }
        bool SecondPartition { get; }
        bool Authenticated { get; }
        bool WiredProgrammer { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
