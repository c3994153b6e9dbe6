namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// The ear a hearing aid, programmer channel or value belongs to.
    /// </summary>
    public enum Side
    {
        Unknown = 0,
        None = Unknown,
        Left = 1,
        Right = 2,
        Both = 3,

        // 065 (Managers): the real-time manager's fallback side for a forced monaural side
        Monaural = 4,

    }
}
