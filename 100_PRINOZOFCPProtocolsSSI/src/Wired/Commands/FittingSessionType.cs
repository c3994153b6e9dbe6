namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    /// <summary>
    /// Fitting session modes; the wire commands send the value as one byte.
    /// </summary>
    public enum FittingSessionType : byte
    {
        None = 0,
        PC = 1,
        MobileBasic = 2,
        MobileProgramming = 3,
        Default,
        DefaultFreeAccess,
        Menu,
        DSP,
        DualSession,
        NormalFirmwareUpdate,
        Unknown,
    }
}
