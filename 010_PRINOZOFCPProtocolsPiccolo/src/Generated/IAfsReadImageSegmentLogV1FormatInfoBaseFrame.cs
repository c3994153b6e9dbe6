/*
 * Format-info record of the image segment log, which carries a format version in two bytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadImageSegmentLogV1FormatInfoBaseFrame : IAfsReadImageSegmentLogV1BaseFrame, IAfsReadImageSegmentLogV1Frame
    {
        byte FormatMinor { get; }
        byte FormatMajor { get; }
    }
}
