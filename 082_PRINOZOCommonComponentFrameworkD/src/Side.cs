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

        // 096 Reports: the device guide's spellings of the sides above (a mono fitting stands on its one side)
        LeftSide = Left,
        RightSide = Right,
        LeftOrMono = Left,
        RightOrMono = Right,
        L = Left,
        R = Right,
    }
}
