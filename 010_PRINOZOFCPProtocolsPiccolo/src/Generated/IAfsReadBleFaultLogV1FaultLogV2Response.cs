/*
 * Exposes the V2 layout of a ReadBleFaultLogV1 reply: the four standby fields, a Filename string
 * and Location in place of V1's FileNum and LineNum, watchdog and Bod reset counts, register
 * values for the watchdog, app hard fault and LlCore, Ecc counters and MfiFault.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleFaultLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleFaultLogV1FaultLogV2Response
    {
        uint StandbyPreventAllowed { get; }
        uint StandbyPreventRequest { get; }
        uint StandbyAllowAllowed { get; }
        uint StandbyAllowRequest { get; }
        string Filename { get; }
        uint Location { get; }
        uint ResetStatus { get; }
        uint WatchdogResetCount { get; }
        uint BodResetCount { get; }
        uint WatchdogLr { get; }
        uint WatchdogPc { get; }
        uint AppHardfaultLr { get; }
        uint AppHardfaultPc { get; }
        uint LlCoreR0 { get; }
        uint LlCoreR1 { get; }
        uint LlCoreR2 { get; }
        uint LlCoreR3 { get; }
        uint LlCoreSp { get; }
        uint LlCoreLr { get; }
        uint LlCorePc { get; }
        uint LlCorePsr { get; }
        uint EccErrorCount { get; }
        uint EccCorrectionCount { get; }
        uint EccFirstEventAddress { get; }
        uint EccStoredCount { get; }
        uint MfiFault { get; }
        /// <summary>
        /// BleFaultLogCrc is 16 bits wide, and the V1 layout has no matching field.
        /// </summary>
        ushort BleFaultLogCrc { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
