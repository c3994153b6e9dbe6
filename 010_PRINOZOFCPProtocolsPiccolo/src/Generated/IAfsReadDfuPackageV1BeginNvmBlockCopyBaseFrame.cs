/*
 * Matches the BeginNvmBlock frame field for field, except that the Compressed byte is replaced by
 * a Flags byte; Length, TargetAddress and TargetSpace keep the same types.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        uint Length { get; }
        uint TargetAddress { get; }
        DfuNvmBlockTargetIdsV1 TargetSpace { get; }
        byte Flags { get; }
        ushort Crc { get; }
    }
}
