namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    /// <summary>
    /// The channel of a NOAHlink programmer that a controller logs in to.
    /// </summary>
    public enum NoahlinkWiredI2cSide : byte
    {
        Left = 1,
        Right = 2
    }
}
