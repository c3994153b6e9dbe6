using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BeginFileBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        /// <summary>
        /// DfuId ties this Begin frame to its matching End frame.
        /// </summary>
        uint DfuId { get; }
        uint Length { get; }
        ushort FileId { get; }
        FileTypeIds FileTypeId { get; }
        /// <summary>
        /// Crc is a 16-bit check stored in this frame header.
        /// </summary>
        ushort Crc { get; }
    }
}
