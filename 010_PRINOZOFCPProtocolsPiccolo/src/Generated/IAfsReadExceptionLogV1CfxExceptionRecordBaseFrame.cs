/*
 * Describes a Cfx exception record: its EzairoCfxExceptionCodes code, Pc and Lr register values,
 * UpTime, OnTime, MinVoltage and Voltage, and a nullable DateTime that callers must check before
 * use.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Base interface for the ReadExceptionLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame : IAfsReadExceptionLogV1BaseFrame
    {
        EzairoCfxExceptionCodes ExceptionCode { get; }
        uint Pc { get; }
        uint Lr { get; }
        uint UpTime { get; }
        uint OnTime { get; }
        ushort MinVoltage { get; }
        ushort Voltage { get; }
        DateTimeOffset? DateTime { get; }
    }
}
