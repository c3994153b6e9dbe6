/*
 * Describes the exception log record for a QP exception. It gives the exception's type as an
 * EzairoCm3QpExceptionTypes value and its platform code as a raw ushort. It also holds power-up
 * and power-on seconds, two battery voltages, the queue, the signal and the clock time. Unlike the
 * assertion and error records it has no filename hash, and it inherits the boot and exception
 * counts of the shared frame.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "ReadExceptionLogFrame", Description = "Contains the exception code of the QP exception.", Source = ".frame.QPException")]
    public interface IAfsReadExceptionLogV1QpExceptionRecordBaseFrame : IAfsReadExceptionLogV1BaseFrame, IAfsReadExceptionLogV1Frame
    {
        [GenerateDataProvider(Name = nameof(QpExceptionType), Description = "Contains the QP exception type.")]
        EzairoCm3QpExceptionTypes QpExceptionType { get; }
        /// <summary>
        /// This code stays a raw ushort, unlike the enumerated type above it.
        /// </summary>
        [GenerateDataProvider(Name = nameof(QpExceptionCode), Description = "Contains the exception code as specified by the QP platform.")]
        ushort QpExceptionCode { get; }
        [GenerateDataProvider(Name = nameof(UpTime), Description = "Contains the duration (in seconds) the device had been powered up when the exception occurred.")]
        uint UpTime { get; }
        [GenerateDataProvider(Name = nameof(OnTime), Description = "Contains the duration (in seconds) the device had been powered on when the exception occurred.")]
        uint OnTime { get; }
        [GenerateDataProvider(Name = nameof(MinVoltage), Description = "Contains the battery voltage minimum (in mV) since the device was powered up.", Type = typeof(short))]
        ushort MinVoltage { get; }
        /// <summary>
        /// Both voltages are ushort millivolts here but are published to the data provider as
        /// short.
        /// </summary>
        [GenerateDataProvider(Name = nameof(Voltage), Description = "Contains the battery voltage (in mV) when the exception occurred.", Type = typeof(short))]
        ushort Voltage { get; }
        [GenerateDataProvider(Name = nameof(Queue), Description = "Contains the lower 32 bits of the active object queue.")]
        uint Queue { get; }
        [GenerateDataProvider(Name = nameof(Signal), Description = "Contains the signal at the head of the active event queue.")]
        ushort Signal { get; }
        [GenerateDataProvider(Name = nameof(DateTime), Description = "Contains the RTC date and time when the exception occurred.")]
        DateTimeOffset? DateTime { get; }
    }
}
