using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDirectoryV1 A&F applet.
    /// </summary>
    public interface IAfsReadDirectoryV1LogFileBaseFrame : IAfsReadDirectoryV1BaseFrame
    {
        /// <summary>
        /// A log file entry exposes FileId as the LogFileIds enum instead of a number.
        /// </summary>
        LogFileIds FileId { get; }
    }
}
