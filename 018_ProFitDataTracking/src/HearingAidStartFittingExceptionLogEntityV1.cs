/*
 * Defines the JSON shape of the start-fitting exception record built by the logger. The explicit
 * JsonProperty names fix the keys, so renaming a property does not change the file format.
 */
namespace ProFit.DataTracking;

using Newtonsoft.Json;

public class HearingAidStartFittingExceptionLogEntityV1
{
    [JsonProperty("Version")]
    public const int Version = 1;

    /// <summary>
    /// This and ProFitVersion are filled from VersionNumberProvider when the record is built.
    /// </summary>
    [JsonProperty("Dormerex2Version")]
    public string Dormerex2Version { get; set; }

    [JsonProperty("ProFitVersion")]
    public string ProFitVersion { get; set; }

    // Startup info

    [JsonProperty("DesktopOperatingSystemName")]
    public string DesktopOperatingSystemName { get; set; }

    [JsonProperty("DesktopOperatingSystemVersion")]
    public string DesktopOperatingSystemVersion { get; set; }

    [JsonProperty("DesktopOperatingSystemLocale")]
    public string DesktopOperatingSystemLocale { get; set; }

    // Hearing aid info

    [JsonProperty("SerialNumber")]
    public string SerialNumber { get; set; }

    [JsonProperty("Side")]
    public string Side { get; set; }

    [JsonProperty("FirmwareVersion")]
    public string FirmwareVersion { get; set; }

    /// <summary>
    /// Holds the read time formatted with the "u" universal sortable pattern.
    /// </summary>
    [JsonProperty("TimeExceptionWasRead")]
    public string TimeExceptionWasRead { get; set; }

    [JsonProperty("AidBootCount")]
    public int AidBootCount { get; set; }

    /// <summary>
    /// Already rounded to three decimal places by the logger.
    /// </summary>
    [JsonProperty("AidUptimeInSeconds")]
    public double AidUptimeInSeconds { get; set; }

    [JsonProperty("AidLogVersionMajor")]
    public int AidLogVersionMajor { get; set; }

    [JsonProperty("AidLogVersionMinor")]
    public int AidLogVersionMinor { get; set; }

    /// <summary>
    /// A null value is left out of the output, so a record without this data has no key rather than
    /// a null one. When read back, the key may be missing but may not hold null.
    /// </summary>
    [JsonProperty("ExceptionLogBase64String", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public string ExceptionLogBase64String { get; set; }

    /// <summary>
    /// The frame count is always written, including zero, even when the payload key is absent.
    /// </summary>
    [JsonProperty("ExceptionLogRecordCount")]
    public int ExceptionLogRecordCount { get; set; }

    /// <summary>
    /// Set only when there are exception frames and the trace response is longer than five bytes.
    /// </summary>
    [JsonProperty("ExceptionTraceBase64String", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public string ExceptionTraceBase64String { get; set; }

    [JsonProperty("BleFaultLogBase64String", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public string BleFaultLogBase64String { get; set; }

    // General product info

    [JsonProperty("Style")]
    public string Style { get; set; }

    [JsonProperty("ProductProfile")]
    public string ProductProfile { get; set; }

    [JsonProperty("HearingAidConfigurationId")]
    public int HearingAidConfigurationId { get; set; }

    [JsonProperty("ProductTier")]
    public string ProductTier { get; set; }

    /// <summary>
    /// Holds the integer value of the configuration's enum, not its name.
    /// </summary>
    [JsonProperty("CrosDeviceType")]
    public int CrosDeviceType { get; set; }

    [JsonProperty("PairedAidSerialNumber")]
    public string PairedAidSerialNumber { get; set; }
}
