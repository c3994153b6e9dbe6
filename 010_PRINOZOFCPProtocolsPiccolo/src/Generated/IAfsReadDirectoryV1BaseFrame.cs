/*
 * Lets each ReadDirectoryV1 entry be viewed as a generic file or a log file. FileTypeId, inherited
 * from IAfsReadDirectoryV1Frame, is available to check before picking a conversion.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadDirectoryV1 A&F applet.
    /// </summary>
    public interface IAfsReadDirectoryV1BaseFrame : IAfsReadDirectoryV1Frame
    {
        IAfsReadDirectoryV1GenericFileFrame AsGenericFileFrame();
        IAfsReadDirectoryV1LogFileFrame AsLogFileFrame();
        IAfsReadDirectoryV1GenericFileBaseFrame AsGenericFileBaseFrame();
        IAfsReadDirectoryV1LogFileBaseFrame AsLogFileBaseFrame();
    }
}
