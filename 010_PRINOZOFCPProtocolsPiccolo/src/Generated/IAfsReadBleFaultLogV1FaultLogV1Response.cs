/*
 * Exposes the V1 layout of a ReadBleFaultLogV1 reply as fixed-width numeric fields: four standby
 * allow and prevent values, a FileNum and LineNum pair, reset status values and per-cause reset
 * counters, Lr and Pc register values, a HardFault word list, Ecc counters and a single
 * MfiChipFaultLog byte.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleFaultLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleFaultLogV1FaultLogV1Response
    {
        uint Version { get; }
        uint StandbyPreventAllowed { get; }
        uint StandbyPreventRequest { get; }
        uint StandbyAllowAllowed { get; }
        uint StandbyAllowRequest { get; }
        ushort FileNum { get; }
        ushort LineNum { get; }
        uint MiscInfo { get; }
        ushort ActiveImage { get; }
        uint DigResetStatus { get; }
        uint AcsResetStatus { get; }
        uint AcsResetCount { get; }
        uint Cm3SwResetCount { get; }
        uint WatchdogResetCount { get; }
        uint LockupResetCount { get; }
        uint PorResetCount { get; }
        uint VddcResetCount { get; }
        uint VddmResetCount { get; }
        uint VddaResetCount { get; }
        uint ClkDetResetCount { get; }
        uint TimeoutResetCount { get; }
        uint Lr { get; }
        uint Pc { get; }
        /// <summary>
        /// HardFault is the only multi-value field in this layout: a read-only list of 32-bit words
        /// rather than a single uint.
        /// </summary>
        IReadOnlyList<uint> HardFault { get; }
        uint EccAddr { get; }
        uint EccUncorrectedCount { get; }
        uint EccCorrectedCount { get; }
        uint EccStoredCount { get; }
        byte MfiChipFaultLog { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
