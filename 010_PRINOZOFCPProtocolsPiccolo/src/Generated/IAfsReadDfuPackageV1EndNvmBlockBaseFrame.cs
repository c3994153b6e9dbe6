using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1EndNvmBlockBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        /// <summary>
        /// BlockCrc covers the block data, while Crc covers this frame.
        /// </summary>
        uint BlockCrc { get; }
        ushort Crc { get; }
    }
}
