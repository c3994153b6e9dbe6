/*
 * Exposes two uint values, Pc and Lr, for a hardware watchdog report, plus the raw bytes.
 */
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevGetExceptionV1Cm3HardwareWatchdogResponse
    {
        uint Pc { get; }
        uint Lr { get; }

        IReadOnlyList<byte> GetBytes();
    }
}
