using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BeginScriptBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        uint Length { get; }
        /// <summary>
        /// TargetScriptId is 16 bits wide.
        /// </summary>
        ushort TargetScriptId { get; }
        ushort Crc { get; }
    }
}
