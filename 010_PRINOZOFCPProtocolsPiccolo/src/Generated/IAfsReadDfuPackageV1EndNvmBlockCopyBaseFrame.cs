using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1EndNvmBlockCopyBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        uint BlockCrc { get; }
        /// <summary>
        /// The End Copy frame carries SourceAddress, but the Begin Copy frame does not.
        /// </summary>
        uint SourceAddress { get; }
        ushort Crc { get; }
    }
}
