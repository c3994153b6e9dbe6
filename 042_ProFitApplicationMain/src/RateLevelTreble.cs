namespace ProFit.Application.Main
{
    /// <summary>
    /// The three input levels (soft, average, loud) whose targets and responses the real-time
    /// display options show.
    /// </summary>
    public enum RateLevelTreble
    {
        Soft,
        Average,
        Loud,
    }
}
