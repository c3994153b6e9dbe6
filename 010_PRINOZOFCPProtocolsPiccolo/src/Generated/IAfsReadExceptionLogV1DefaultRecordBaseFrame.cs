/*
 * Declares the default exception log record. It adds timing, battery voltage and clock fields to
 * the boot and exception counts it inherits. The attributes let a data-provider generator publish
 * each property under the given name.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The Source path selects this layout for default records. Among the exception log record
    /// layouts here, only this one sets NoProtocolClass.
    /// </summary>
    [GenerateDataProvider(Name = "ReadExceptionLogFrame", Description = "Default generic exception log frame.", Source = ".frame.Default", NoProtocolClass = true)]
    public interface IAfsReadExceptionLogV1DefaultRecordBaseFrame : IAfsReadExceptionLogV1BaseFrame, IAfsReadExceptionLogV1Frame
    {
        [GenerateDataProvider(Name = "ExceptionCode", Description = "Contains the exception code of the first exception.")]
        ushort ExceptionCode { get; }
        [GenerateDataProvider(Name = "UpTime", Description = "Contains the duration (in seconds) the device had been powered up when the exception occurred.")]
        uint UpTime { get; }
        [GenerateDataProvider(Name = "OnTime", Description = "Contains the duration (in seconds) the device had been powered on when the exception occurred.")]
        uint OnTime { get; }
        /// <summary>
        /// Both voltage properties are ushort millivolts here, but they are published to the data
        /// provider as short.
        /// </summary>
        [GenerateDataProvider(Name = "MinVoltage", Description = "Contains the battery voltage minimum (in mV) since the device was powered up.", Type = typeof(short))]
        ushort MinVoltage { get; }
        [GenerateDataProvider(Name = "Voltage", Description = "Contains the battery voltage (in mV) when the exception occurred.", Type = typeof(short))]
        ushort Voltage { get; }
        [GenerateDataProvider(Name = "Date/time", Description = "Contains the RTC date and time when the exception occurred.")]
        DateTimeOffset? DateTime { get; }
    }
}
