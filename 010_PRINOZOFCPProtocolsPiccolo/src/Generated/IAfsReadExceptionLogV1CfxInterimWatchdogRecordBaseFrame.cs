/*
 * Describes a Cfx interim watchdog record, which holds only the shared UpTime, OnTime, MinVoltage,
 * Voltage and nullable DateTime fields, with no exception code or register values.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadExceptionLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame : IAfsReadExceptionLogV1BaseFrame
    {
        uint UpTime { get; }
        uint OnTime { get; }
        ushort MinVoltage { get; }
        ushort Voltage { get; }
        DateTimeOffset? DateTime { get; }
    }
}
