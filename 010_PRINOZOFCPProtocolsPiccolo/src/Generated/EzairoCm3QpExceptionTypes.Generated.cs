/*
 * Two exception types: line number at 0x00 and error id at 0x01.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum EzairoCm3QpExceptionTypes
    {
        LineNumber = 0x00,
        ErrorId = 0x01,
    }
}
