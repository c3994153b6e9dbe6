/*
 * Describes the exception log record for a QP error. It names the error with a QpErrorIds value
 * and adds a hashed filename, power-up and power-on seconds, two battery voltages, the queue, the
 * signal and the clock time. It has the same shape as the QP assertion record, except that the
 * error identifier takes the place of the line number. Both inherit the shared boot and exception
 * counts.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [GenerateDataProvider(Name = "ReadExceptionLogFrame", Description = "Contains the exception questionnaire of the QP error exception.", Source = ".frame.QPError")]
    public interface IAfsReadExceptionLogV1QpErrorRecordBaseFrame : IAfsReadExceptionLogV1BaseFrame, IAfsReadExceptionLogV1Frame
    {
        [GenerateDataProvider(Name = nameof(Filename), Description = "Contains the filename of the exception, but limited from the full path to 20 bits and then run through a hash.")]
        uint Filename { get; }
        /// <summary>
        /// This is an enumeration, so a value outside QpErrorIds still prints as its plain number.
        /// </summary>
        [GenerateDataProvider(Name = nameof(QpErrorId), Description = "Contains the QP exception ID.")]
        QpErrorIds QpErrorId { get; }
        [GenerateDataProvider(Name = nameof(UpTime), Description = "Contains the duration (in seconds) the device had been powered up when the exception occurred.")]
        uint UpTime { get; }
        [GenerateDataProvider(Name = nameof(OnTime), Description = "Contains the duration (in seconds) the device had been powered on when the exception occurred.")]
        uint OnTime { get; }
        [GenerateDataProvider(Name = nameof(MinVoltage), Description = "Contains the battery voltage minimum (in mV) since the device was powered up.", Type = typeof(short))]
        ushort MinVoltage { get; }
        [GenerateDataProvider(Name = nameof(Voltage), Description = "Contains the battery voltage (in mV) when the exception occurred.", Type = typeof(short))]
        ushort Voltage { get; }
        [GenerateDataProvider(Name = nameof(Queue), Description = "Contains the lower 32 bits of the active object queue.")]
        uint Queue { get; }
        [GenerateDataProvider(Name = nameof(Signal), Description = "Contains the signal at the head of the active event queue.")]
        ushort Signal { get; }
        /// <summary>
        /// The date and time are nullable, so readers must handle a record that carries none.
        /// </summary>
        [GenerateDataProvider(Name = nameof(DateTime), Description = "Contains the RTC date and time when the exception occurred.")]
        DateTimeOffset? DateTime { get; }
    }
}
