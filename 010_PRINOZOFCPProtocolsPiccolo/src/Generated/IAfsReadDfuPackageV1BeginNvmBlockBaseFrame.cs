/*
 * Carries the decoded fields of a BeginNvmBlock frame: DfuId, Length, TargetAddress, a
 * DfuNvmBlockTargetIdsV1 TargetSpace, a Compressed byte and a 16-bit Crc.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BeginNvmBlockBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        uint Length { get; }
        uint TargetAddress { get; }
        DfuNvmBlockTargetIdsV1 TargetSpace { get; }
        byte Compressed { get; }
        ushort Crc { get; }
    }
}
