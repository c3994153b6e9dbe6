namespace PRINOZO.FCP.Protocols.Piccolo.Devices.Firmware
{
    /// <summary>
    /// Firmware components whose version gates what a device offers.
    /// </summary>
    public enum Firmware
    {
        PiccoloMessagingStack
    }
}
