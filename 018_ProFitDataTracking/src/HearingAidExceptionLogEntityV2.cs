/*
 * Holds one hearing aid's identity, firmware version, read time, boot count, uptime and log
 * version, plus its exception records as a list of strings and a Base64 fault log, with JSON key
 * names set through Newtonsoft.Json attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProFit.DataTracking;

/* 
    AidExceptionLog from firmware: AidExceptionLog.h
*/
public class HearingAidExceptionLogEntityV2
{
    /// <summary>
    /// Fixed at 2 by const, unlike the value 1 in the deferred-log entity.
    /// </summary>
    [JsonProperty("Version")]
    public const int Version = 2;

    [JsonProperty("SerialNumber")]
    public string? SerialNumber { get; set; }

    [JsonProperty("Side")]
    public string? Side { get; set; }

    [JsonProperty("FirmwareVersion")]
    public string? FirmwareVersion { get; set; }

    [JsonProperty("TimeExceptionWasRead")]
    public string? TimeExceptionWasRead { get; set; }

    [JsonProperty("AidBootCount")]
    public int AidBootCount { get; set; }

    [JsonProperty("AidUptimeInSeconds")]
    public double AidUptimeInSeconds { get; set; }

    [JsonProperty("AidLogVersionMajor")]
    public int AidLogVersionMajor { get; set; }

    [JsonProperty("AidLogVersionMinor")]
    public int AidLogVersionMinor { get; set; }

    [JsonProperty("ExceptionRecords")]
    public List<string>? ExceptionRecords { get; set; }

    /// <summary>
    /// The key must appear in incoming JSON, but its value may be null.
    /// </summary>
    [JsonProperty("BleFaultLogBase64String", Required = Required.AllowNull)]
    public string? BleFaultLogBase64String { get; set; }
}
