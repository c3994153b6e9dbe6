/*
 * Nine indicator graph themes with implicit values from zero, so LowBattery is 0 and VolumeControl
 * is 8.
 */
namespace ProFit.Resources.GlobalResources
{
    public enum IndicatorGraphTheme
    {
        LowBattery,
        MemoryChange,
        Reminder,
        SelfCheckFail,
        SelfCheckPass,
        Shutdown,
        Standby,
        Telephone,
        VolumeControl
    }
}
