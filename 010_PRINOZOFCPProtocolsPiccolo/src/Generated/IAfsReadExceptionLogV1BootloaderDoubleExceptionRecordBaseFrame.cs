using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadExceptionLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame : IAfsReadExceptionLogV1BaseFrame
    {
        /// <summary>
        /// Bootloader double exception records carry only the code of the earlier exception.
        /// </summary>
        GeneralExceptionCodes PreviousExceptionCode { get; }
    }
}
