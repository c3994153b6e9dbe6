/*
 * Holds fixed thresholds and identifiers as named numbers. Because each is const, its value is
 * copied into referencing code at compile time, so changing one means rebuilding those callers.
 */
namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;

/// <summary>
/// A set of useful constants, thresholds, and other configuration settings.
/// </summary>
public static class ParameterScriptConstants
{
    public const int SmallContextThreshold = 50;
    public const int SmallGroupThreshold = 75;
    public const int SaveParameterInsteadOfUpdatingByteThreshold = 128;
    public const int SaveParameterInsteadOfUpdatingElementCountThreshold = 64;
    public const int LargeContextThreshold = 150;
    /// <summary>
    /// Keep this warning value below TargetScriptSizeErrorThreshold (12000 against 15000).
    /// </summary>
    public const int TargetScriptSizeWarnThreshold = 12000;
    public const int TargetScriptSizeErrorThreshold = 15000;
    public const ushort ManufacturerDataAreaParameterId = 851;
    public const ushort ManufacturerDataGroupId = 85;
    public const ushort ManufacturerContextId = 67;
    public const ushort BootloaderContextId = 11;
}
