namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Unit of the levels in a fitting spectrum.
    /// </summary>
    public enum LevelUnit
    {
        dBSPL,
        dBHL,
        Gain,
        SplSpec,
        HealthLevel,
        Db50Vsl,

        /// <summary>The spelling most feature files use for <see cref="dBSPL"/>.</summary>
        DbSpl = dBSPL,

        /// <summary>The gain-acclimation soft-sounds provider's spelling for <see cref="dBSPL"/>.</summary>
        Spl = dBSPL,

        /// <summary>Target match's spellings for <see cref="dBSPL"/> (its 2cc model responses and music target).</summary>
        DB = dBSPL,
        SPL = dBSPL,

        // Spellings of the fitting services (054) read as the declared units; DbSplI (004, gain acclimation) a distinct member.
        DBSPL = dBSPL,
        DecibelsSpl = dBSPL,
        Decibels = dBSPL,
        Db = dBSPL,
        DbHl = dBHL,
        DbSplI = 7,

        // 065: the fitting logic's spellings
        EarSPL = dBSPL,
        dBSpl = dBSPL,
        HearingLevel = dBHL,
        dBGain = Gain,

        // 096 fitting graphs: the sensation level unit of targets given above threshold
        SL = 6,

        // 042: a linear unit is the gain unit (the graph data provider picks gain curves for it)
        Linear = Gain,

        // 042's graph display mediator: the gain graph's unit and the output graph's (the start's EarSPL, the graph readers' dBSPL)
        FrequencyGain = Gain,
        FrequencyOutput = dBSPL
    }
}
