/*
 * Base of an image segment log record, with casts to the default and format-info layouts, each in
 * plain and base-frame form.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadImageSegmentLogV1BaseFrame : IAfsReadImageSegmentLogV1Frame
    {
        IAfsReadImageSegmentLogV1DefaultFrame AsDefaultFrame();
        IAfsReadImageSegmentLogV1FormatInfoFrame AsFormatInfoFrame();
        IAfsReadImageSegmentLogV1DefaultBaseFrame AsDefaultBaseFrame();
        IAfsReadImageSegmentLogV1FormatInfoBaseFrame AsFormatInfoBaseFrame();
    }
}
