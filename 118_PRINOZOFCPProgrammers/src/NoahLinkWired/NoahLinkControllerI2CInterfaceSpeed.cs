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
        // The connection's name for the fastest of the three (Pt 4 of the controller's timings:
        // 100, 250 and 400 kbps)
        I2CInterfaceSpeed400Kbps = HIGH
    }
}
