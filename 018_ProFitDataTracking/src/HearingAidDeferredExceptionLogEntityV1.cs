/*
 * Holds one hearing aid's identity, firmware version and battery level, plus its battery-usage and
 * wireless-performance logs, each as a Base64 string beside its record count, with JSON key names
 * set through Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace ProFit.DataTracking;

/* 
    DeferredExceptionLog from firmware: HA_DeferredExceptionLog.h   
    BatteryInformation_t from firmware: BatteryInformation.h 
    WirelessPerformanceInformation from firmware: WirelessPerformanceLog.h
*/
public class HearingAidDeferredExceptionLogEntityV1
{
    /// <summary>
    /// Being const, the version is the same for every instance, and no setter or JSON input can
    /// change it.
    /// </summary>
    [JsonProperty("Version")]
    public const int Version = 1;

    [JsonProperty("SerialNumber")]
    public string? SerialNumber { get; set; }

    [JsonProperty("Side")]
    public string? Side { get; set; }

    [JsonProperty("FirmwareVersion")]
    public string? FirmwareVersion { get; set; }

    [JsonProperty("BatteryLevel")]
    public int BatteryLevel { get; set; }

    [JsonProperty("BatteryUsageLogMajorVersion")]
    public int BatteryUsageLogMajorVersion { get; set; }

    [JsonProperty("BatteryUsageLogMinorVersion")]
    public int BatteryUsageLogMinorVersion { get; set; }

    [JsonProperty("BatteryUsageLogRecordCount")]
    public int BatteryUsageLogRecordCount { get; set; }

    /// <summary>
    /// AllowNull makes deserializing fail when this key is absent from the JSON, though an explicit
    /// null value is accepted.
    /// </summary>
    [JsonProperty("BatteryUsageLogBase64String", Required = Required.AllowNull)]
    public string? BatteryUsageLogBase64String { get; set; }

    [JsonProperty("WirelessPerformanceLogRecordCount")]
    public int WirelessPerformanceLogRecordCount { get; set; }

    [JsonProperty("WirelessPerformanceLogBase64String", Required = Required.AllowNull)]
    public string? WirelessPerformanceLogBase64String { get; set; }
}
