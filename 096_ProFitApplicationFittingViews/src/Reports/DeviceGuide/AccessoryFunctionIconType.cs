namespace ProFit.Application.FittingViews.Reports.DeviceGuide;

/// <summary>
/// Represents currently used icon element within <see cref="AccessoryFunctionViewModel"/> section of <see cref="AccessoryFunctionsReportPageTemplateSelector"/> Device Guide report.
/// </summary>
public enum AccessoryFunctionIconType
{
    /// <summary>
    /// Selects the icon shown for an accessory function.
    /// </summary>
    Bluetooth,
    DirectAudioInput,
    LineIn,
    Loop,
    Microphone
}
