/*
 * Exposes the V3 layout of a ReadBleFaultLogV1 reply. It follows V2 field for field, except that
 * ResetStatus narrows to a byte and five fields (AdditionalArg1, AdditionalArg2 and three stream
 * fields) sit between BodResetCount and the watchdog register values.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadBleFaultLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadBleFaultLogV1FaultLogV3Response
    {
        uint StandbyPreventAllowed { get; }
        uint StandbyPreventRequest { get; }
        uint StandbyAllowAllowed { get; }
        uint StandbyAllowRequesst { get; }
        string Filename { get; }
        uint Location { get; }
        /// <summary>
        /// ResetStatus is a byte here but a uint in V2, so code that handles both layouts must
        /// widen it.
        /// </summary>
        byte ResetStatus { get; }
        uint WatchdogResetCount { get; }
        uint BodResetCount { get; }
        byte AdditionalArg1 { get; }
        byte AdditionalArg2 { get; }
        /// <summary>
        /// StreamIsActive is a bool, while StreamProtocol and StreamProductId stay raw bytes.
        /// </summary>
        bool StreamIsActive { get; }
        byte StreamProtocol { get; }
        byte StreamProductId { get; }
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
        ushort BleFaultLogCrc { get; }
        IReadOnlyList<byte> GetBytes();
    }
}
