/*
 * Describes a Cm3NvmWriteError record: a 32-bit Address, a MemoryTargetIdsV1 SpaceId and a 16-bit
 * Retries count, followed by UpTime, OnTime, MinVoltage, Voltage and a nullable DateTime.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Helper interface for the ReadExceptionLogV1 A&F applet.
    /// </summary>
    public interface IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame : IAfsReadExceptionLogV1BaseFrame
    {
        uint Address { get; }
        MemoryTargetIdsV1 SpaceId { get; }
        ushort Retries { get; }
        uint UpTime { get; }
        uint OnTime { get; }
        ushort MinVoltage { get; }
        ushort Voltage { get; }
        DateTimeOffset? DateTime { get; }
    }
}
