/*
 * Describes the exception log record written for a QP assertion. It holds a hashed source filename
 * and a line number, power-up and power-on durations, two battery voltages, the active object
 * queue, the event signal and the clock time. It extends the shared exception log frame, so each
 * record also carries the boot and exception counts. The data provider picks this layout through
 * its Source path.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "ReadExceptionLogFrame", Description = "Contains the exception information about the QP assertion exception.", Source = ".frame.QPAssertion")]
    public interface IAfsReadExceptionLogV1QpAssertionRecordBaseFrame : IAfsReadExceptionLogV1BaseFrame, IAfsReadExceptionLogV1Frame
    {
        /// <summary>
        /// Only a hash of the name is stored, so the value is a uint, not a string, and cannot be
        /// turned back into a filename.
        /// </summary>
        [GenerateDataProvider(Name = nameof(Filename), Description = "Contains the filename of the exception, but limited from the full path to 20 bits and then run through a hash.")]
        uint Filename { get; }
        [GenerateDataProvider(Name = nameof(QpExceptionLine), Description = "Contains the QPC line number of the exception.")]
        ushort QpExceptionLine { get; }
        [GenerateDataProvider(Name = nameof(UpTime), Description = "Contains the duration (in seconds) the device had been powered up when the exception occurred.")]
        uint UpTime { get; }
        [GenerateDataProvider(Name = nameof(OnTime), Description = "Contains the duration (in seconds) the device had been powered on when the exception occurred.")]
        uint OnTime { get; }
        /// <summary>
        /// Both voltages are ushort here but are published to the data provider as short.
        /// </summary>
        [GenerateDataProvider(Name = nameof(MinVoltage), Description = "Contains the battery voltage minimum (in mV) since the device was powered up.", Type = typeof(short))]
        ushort MinVoltage { get; }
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
