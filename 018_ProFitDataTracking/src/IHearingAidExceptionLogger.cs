using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.DataTracking
{
    /// <summary>
    /// Logs hearing aid exceptions during a fitting session
    /// </summary>
    public interface IHearingAidExceptionLogger
    {
        /// <summary>
        /// Log the device hearing aid exceptions in a background thread
        /// </summary>
        /// <remarks>
        /// Fire and forget, will spawn a background thread to handle logging tasks after letting
        /// the caller know they were successful.
        /// </remarks>
        /// <param name="hearingAidExceptionLog">The HA exception log instance</param>
        /// <param name="hearingAidConfiguration">The HA's configuration</param>
        /// <param name="serialNumber">The HA's serial number</param>
        /// <param name="side">The HA's side</param>
        /// <param name="firmwareVersion">The HA's firmware version</param>
        /// <param name="pairedAidSerialNumber">The paired aid's serial number</param>
        void LogStartFittingHearingAidExceptionsInBackground
        (
             IHearingAidExceptionLog hearingAidExceptionLog,
             IHearingAidConfiguration hearingAidConfiguration,
             string serialNumber,
             Side side,
             FirmwareVersion firmwareVersion,
             string? pairedAidSerialNumber = null
        );

        /// <summary>
        /// Log the hearing aid exceptions that occurred during a session which were deferred from logging at the time they occurred
        /// </summary>
        /// <remarks>
        /// These were deferred due to limitations with the datatracking API.  We need to be sending a session
        /// when logging exceptions, which is complicated in the case of wireless exceptions due to wifi adapters
        /// and the wireless connector being asynchronous.
        /// </remarks>
        /// <param name="serialNumber">The HA's serial number</param>
        /// <param name="side">The HA's side</param>
        /// <param name="firmwareVersion">The HA's firmware version</param>
        /// <param name="wirelessPerformanceLog">Contains information about delays encountered while in a File Transfer session, or null if this is not a wireless HA</param>
        /// <param name="batteryUsageLog">The battery usage log</param>
        /// <param name="batteryLevel">The current battery level</param>
        void LogDeferredHearingAidExceptions
        (
             string serialNumber,
             Side side,
             FirmwareVersion firmwareVersion,
             AfsLogRecords wirelessPerformanceLog,
             IAfsReadBatteryUsageLogV1BaseResponse batteryUsageLog,
             int batteryLevel
        );
    }
}
