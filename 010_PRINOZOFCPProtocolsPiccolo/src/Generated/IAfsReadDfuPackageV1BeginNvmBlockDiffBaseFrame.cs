/*
 * Declares the same fields as the BeginNvmBlockCopy frame plus a 32-bit SourceAddress, which sits
 * between TargetAddress and TargetSpace, and keeps the Flags byte and the 16-bit Crc.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame : IAfsReadDfuPackageV1BaseFrame
    {
        uint DfuId { get; }
        uint Length { get; }
        uint TargetAddress { get; }
        uint SourceAddress { get; }
        DfuNvmBlockTargetIdsV1 TargetSpace { get; }
        byte Flags { get; }
        ushort Crc { get; }
    }
}
