namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    /// <summary>
    /// The I2C clock a NOAHlink channel is set up for.
    /// </summary>
    public enum NoahLinkControllerI2CInterfaceSpeed : byte
    {
        SLOW,
        NORMAL,
        HIGH,
        I2CInterfaceSpeed400Kbps
    }
}
