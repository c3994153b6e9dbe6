namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    /// <summary>
    /// Why a NOAHlink programmer switched itself off.
    /// </summary>
    public enum PowerOffReason : byte
    {
        Invalid,
        IdleTimeElapsed,
        InsertedInCharger,
        PowerKeyPressed,
        SystemPowerOffCalled,
        AttachedToProgrammer
    }
}
