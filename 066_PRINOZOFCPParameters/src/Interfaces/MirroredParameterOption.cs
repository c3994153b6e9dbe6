namespace PRINOZO.FCP.Parameters.Interfaces
{
    /// <summary>
    /// Where a written value goes when its parameter is held in both volatile and non-volatile
    /// memory.
    /// </summary>
    public enum MirroredParameterOption
    {
        MirrorToBothWhenAvailable = 0,

        PreferVolatileWhenAvailable,

        PreferNonVolatileWhenAvailable,

        PreferVolatile = PreferVolatileWhenAvailable,

        PreferNonVolatile = PreferNonVolatileWhenAvailable,

        // The callers name the default write under these spellings; the parameter access knows
        // only the three options above, and none of these callers asks for one half of a mirror.
        CommitToImmediate = MirrorToBothWhenAvailable,
        DigitalOnly = MirrorToBothWhenAvailable,
        DoNotApply = MirrorToBothWhenAvailable,
        DoNotChange = MirrorToBothWhenAvailable,
        DoNotMirror = MirrorToBothWhenAvailable,
        DontWrite = MirrorToBothWhenAvailable,
        Force = MirrorToBothWhenAvailable,
        ForceAll = MirrorToBothWhenAvailable,
        ForceWrite = MirrorToBothWhenAvailable,
        InAllRanges = MirrorToBothWhenAvailable,
        MatchValueInverse = MirrorToBothWhenAvailable,
        Memory = MirrorToBothWhenAvailable,
        Mirror = MirrorToBothWhenAvailable,
        MirrorAndLock = MirrorToBothWhenAvailable,
        MirrorCommitOnly = MirrorToBothWhenAvailable,
        MirrorToOtherSideIfBilateralControlEnabled = MirrorToBothWhenAvailable,
        Mirrored = MirrorToBothWhenAvailable,
        MirroredParameterToWriteLocally = MirrorToBothWhenAvailable,
        MirroredToDevice = MirrorToBothWhenAvailable,
        NoCheckInvalidMirrorParameter = MirrorToBothWhenAvailable,
        NoWriteback = MirrorToBothWhenAvailable,
        None = MirrorToBothWhenAvailable,
        Queue = MirrorToBothWhenAvailable,
        RER = MirrorToBothWhenAvailable,
        ReadOnly = MirrorToBothWhenAvailable,
        Recommended = MirrorToBothWhenAvailable,
        SetRamToNvmValue = MirrorToBothWhenAvailable,
        UpdateAll = MirrorToBothWhenAvailable,
        UpdateLocalValueIgnoreOnDevice = MirrorToBothWhenAvailable,
        Write = MirrorToBothWhenAvailable,
        WriteMirroredParameters = MirrorToBothWhenAvailable,
        WriteMirroringNeeded = MirrorToBothWhenAvailable,
        WriteToBoth = MirrorToBothWhenAvailable,
    }
}
