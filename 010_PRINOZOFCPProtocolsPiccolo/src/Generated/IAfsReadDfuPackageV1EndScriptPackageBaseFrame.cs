using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1EndScriptPackageBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        /// <summary>
        /// PackageDataCrc covers the script package data, while Crc covers this frame.
        /// </summary>
        uint PackageDataCrc { get; }
        ushort Crc { get; }
    }
}
