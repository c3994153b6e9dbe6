using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1EndImagePackageBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        /// <summary>
        /// PackageDataCrc is 32 bits and covers the whole package data, while Crc covers this
        /// frame.
        /// </summary>
        uint PackageDataCrc { get; }
        ushort Crc { get; }
    }
}
