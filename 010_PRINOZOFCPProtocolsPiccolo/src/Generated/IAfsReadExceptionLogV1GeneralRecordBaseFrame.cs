
/*
 * Describes the general exception record, whose exception code uses the GeneralExceptionCodes
 * enumeration instead of the raw ushort of the default layout.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "ReadExceptionLogFrame", Description = "General exception log entry.", Source = ".frame.General")]
    public interface IAfsReadExceptionLogV1GeneralRecordBaseFrame : IAfsReadExceptionLogV1BaseFrame, IAfsReadExceptionLogV1Frame
    {
        [GenerateDataProvider(Name = nameof(ExceptionCode), Description = "Contains the exception code.")]
        GeneralExceptionCodes ExceptionCode { get; }
    }
}
