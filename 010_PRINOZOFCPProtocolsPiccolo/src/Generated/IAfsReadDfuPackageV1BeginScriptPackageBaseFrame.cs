using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BeginScriptPackageBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        /// <summary>
        /// DfuId pairs this frame with the End Script Package frame.
        /// </summary>
        uint DfuId { get; }
        byte VersionMajor { get; }
        byte VersionMinor { get; }
        ushort Crc { get; }
    }
}
