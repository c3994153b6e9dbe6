/*
 * Reports whether an update type includes the Firmware flag.
 */
namespace ProFit.Framework.Utils;


public static class UpdateTypeExtensions
{
    public static bool DisposesDeviceConnection(this UpdateTypes updateType)
    {
        return updateType.HasFlag(UpdateTypes.Firmware);
    }
}
