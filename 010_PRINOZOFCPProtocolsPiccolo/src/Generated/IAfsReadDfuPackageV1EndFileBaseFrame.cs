using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1EndFileBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        /// <summary>
        /// BlockCrc is 32 bits and covers the block data, while Crc is 16 bits and covers this
        /// frame.
        /// </summary>
        uint BlockCrc { get; }
        ushort Crc { get; }
    }
}
