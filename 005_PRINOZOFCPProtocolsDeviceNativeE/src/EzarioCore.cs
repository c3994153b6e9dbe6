namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    /// <summary>
    /// The processing cores of the chip that a boot loader can load.
    /// </summary>
    public enum EzarioCore
    {
        Cfx
    }
}
