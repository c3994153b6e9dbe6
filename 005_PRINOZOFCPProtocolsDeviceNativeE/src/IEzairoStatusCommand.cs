namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    /// <summary>
    /// The status last read from the chip, without asking it again.
    /// </summary>
    public interface IEzairoStatusCommand
    {
        EzairoStatus GetLastStatus();
    }
}
