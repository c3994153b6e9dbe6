/*
 * Describes a Cfx double-exception record: a PreviousExceptionCode as an EzairoCfxExceptionCodes
 * value, UpTime and OnTime as 32-bit values, two 16-bit voltage readings, and a DateTime that may
 * be null.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadExceptionLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame : IAfsReadExceptionLogV1BaseFrame
    {
        EzairoCfxExceptionCodes PreviousExceptionCode { get; }
        uint UpTime { get; }
        uint OnTime { get; }
        ushort MinVoltage { get; }
        ushort Voltage { get; }
        DateTimeOffset? DateTime { get; }
    }
}
