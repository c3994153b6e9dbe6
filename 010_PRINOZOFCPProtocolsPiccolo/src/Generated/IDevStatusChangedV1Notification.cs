/*
 * Status-changed notification exposing readiness and programming-mode flags, NVM-write and
 * exception error flags, three one-byte identifiers (client, granted, previous) and the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevStatusChangedV1Notification
    {
        bool Ready { get; }

        bool ProgrammingMode { get; }

        bool NvmWriteError { get; }

        bool Exception { get; }

        bool ProgrammingModeForceReinit { get; }

        bool ProgrammingModeForceExit { get; }

        byte ClientId { get; }

        byte GrantedId { get; }

        byte PreviousId { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
