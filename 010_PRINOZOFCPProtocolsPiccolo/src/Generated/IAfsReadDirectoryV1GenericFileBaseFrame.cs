using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadDirectoryV1 A&F applet.
    /// </summary>
    public interface IAfsReadDirectoryV1GenericFileBaseFrame : IAfsReadDirectoryV1BaseFrame
    {
        /// <summary>
        /// A generic file entry exposes FileId as a plain ushort.
        /// </summary>
        ushort FileId { get; }
    }
}
