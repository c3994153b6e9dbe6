/*
 * Gives each frame of a ReadDfuPackageV1 reply a set of typed views: seventeen As...Frame
 * conversions and seventeen matching As...BaseFrame conversions, one pair per frame kind from
 * BeginFile to EndScriptPackage. The interface extends IAfsReadDfuPackageV1Frame, so every frame
 * also offers GetBytes. Base-frame interfaces such as BeginFileBaseFrame and BookmarkBaseFrame
 * extend this interface in turn, so a view that has already been converted still carries all
 * thirty-four conversion methods.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDfuPackageV1 A&F applet.
    /// </summary>
    public interface IAfsReadDfuPackageV1BaseFrame : IAfsReadDfuPackageV1Frame
    {
        /// <summary>
        /// These return the per-kind frame interfaces. Neither this interface nor
        /// IAfsReadDfuPackageV1Frame declares a field that names a frame's kind, so the caller must
        /// know which conversion applies before calling one.
        /// </summary>
        IAfsReadDfuPackageV1BeginFileFrame AsBeginFileFrame();
        IAfsReadDfuPackageV1BeginImagePackageFrame AsBeginImagePackageFrame();
        IAfsReadDfuPackageV1BeginNvmBlockFrame AsBeginNvmBlockFrame();
        IAfsReadDfuPackageV1BeginNvmBlockCopyFrame AsBeginNvmBlockCopyFrame();
        IAfsReadDfuPackageV1BeginNvmBlockDiffFrame AsBeginNvmBlockDiffFrame();
        IAfsReadDfuPackageV1BeginScriptFrame AsBeginScriptFrame();
        IAfsReadDfuPackageV1BeginScriptPackageFrame AsBeginScriptPackageFrame();
        IAfsReadDfuPackageV1BookmarkFrame AsBookmarkFrame();
        IAfsReadDfuPackageV1DfuPackageFrame AsDfuPackageFrame();
        IAfsReadDfuPackageV1EmptyFrame AsEmptyFrame();
        IAfsReadDfuPackageV1EndFileFrame AsEndFileFrame();
        IAfsReadDfuPackageV1EndImagePackageFrame AsEndImagePackageFrame();
        IAfsReadDfuPackageV1EndNvmBlockFrame AsEndNvmBlockFrame();
        IAfsReadDfuPackageV1EndNvmBlockCopyFrame AsEndNvmBlockCopyFrame();
        IAfsReadDfuPackageV1EndNvmBlockDiffFrame AsEndNvmBlockDiffFrame();
        IAfsReadDfuPackageV1EndScriptFrame AsEndScriptFrame();
        IAfsReadDfuPackageV1EndScriptPackageFrame AsEndScriptPackageFrame();
        /// <summary>
        /// These return the same seventeen kinds as base-frame interfaces, which carry the decoded
        /// fields, for example DfuId, Length, FileId, FileTypeId and Crc on BeginFileBaseFrame.
        /// </summary>
        IAfsReadDfuPackageV1BeginFileBaseFrame AsBeginFileBaseFrame();
        IAfsReadDfuPackageV1BeginImagePackageBaseFrame AsBeginImagePackageBaseFrame();
        IAfsReadDfuPackageV1BeginNvmBlockBaseFrame AsBeginNvmBlockBaseFrame();
        IAfsReadDfuPackageV1BeginNvmBlockCopyBaseFrame AsBeginNvmBlockCopyBaseFrame();
        IAfsReadDfuPackageV1BeginNvmBlockDiffBaseFrame AsBeginNvmBlockDiffBaseFrame();
        IAfsReadDfuPackageV1BeginScriptBaseFrame AsBeginScriptBaseFrame();
        IAfsReadDfuPackageV1BeginScriptPackageBaseFrame AsBeginScriptPackageBaseFrame();
        IAfsReadDfuPackageV1BookmarkBaseFrame AsBookmarkBaseFrame();
        IAfsReadDfuPackageV1DfuPackageBaseFrame AsDfuPackageBaseFrame();
        IAfsReadDfuPackageV1EmptyBaseFrame AsEmptyBaseFrame();
        IAfsReadDfuPackageV1EndFileBaseFrame AsEndFileBaseFrame();
        IAfsReadDfuPackageV1EndImagePackageBaseFrame AsEndImagePackageBaseFrame();
        IAfsReadDfuPackageV1EndNvmBlockBaseFrame AsEndNvmBlockBaseFrame();
        IAfsReadDfuPackageV1EndNvmBlockCopyBaseFrame AsEndNvmBlockCopyBaseFrame();
        IAfsReadDfuPackageV1EndNvmBlockDiffBaseFrame AsEndNvmBlockDiffBaseFrame();
        IAfsReadDfuPackageV1EndScriptBaseFrame AsEndScriptBaseFrame();
        IAfsReadDfuPackageV1EndScriptPackageBaseFrame AsEndScriptPackageBaseFrame();
    }
}
