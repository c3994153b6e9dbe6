namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    /// <summary>
    /// Status byte of the NFMI radio, 0 to 4 as the device reports it.
    /// </summary>
    public enum NfmiRadioStatus : byte
    {
    }
}
