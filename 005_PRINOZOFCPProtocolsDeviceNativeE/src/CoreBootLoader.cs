namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    /// <summary>
    /// The boot loader of one processing core, among the protocol's commands; nothing in this source asks it for more yet.
    /// </summary>
    public class CoreBootLoader
    {
    }
}
