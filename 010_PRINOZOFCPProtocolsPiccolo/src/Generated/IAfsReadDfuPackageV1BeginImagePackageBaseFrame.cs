using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BeginImagePackageBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        /// <summary>
        /// VersionMajor and VersionMinor are one byte each, so each ranges from 0 to 255.
        /// </summary>
        byte VersionMajor { get; }
        byte VersionMinor { get; }
        ushort Crc { get; }
    }
}
