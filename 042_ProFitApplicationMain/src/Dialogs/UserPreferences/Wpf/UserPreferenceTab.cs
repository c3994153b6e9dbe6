/*
 * Nine user preference tabs, General through DeviceGuideTips, numbered 0 to 8 in declaration
 * order.
 */
namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    public enum UserPreferenceTab
    {
        General,
        Target,
        AutoRealEar,
        Shipping,
        AudioFileManagement,
        Reports,
        Connect,
        Configuration,
        DeviceGuideTips
    }
}
