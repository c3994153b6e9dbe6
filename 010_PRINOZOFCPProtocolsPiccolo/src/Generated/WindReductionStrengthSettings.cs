namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The wind reduction strength the device reports in the low three bits of its control state.
    /// </summary>
    public enum WindReductionStrengthSettings : byte
    {
    }
}
