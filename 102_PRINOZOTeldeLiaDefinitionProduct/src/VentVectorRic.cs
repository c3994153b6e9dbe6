namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// Vent vectors of RIC instruments: the acoustic configurations the feedback canceller and the
    /// vent-out data tell apart. The members are those the simulated feedback-canceller settings
    /// list as complete; their values are the order of that list (no product data gives
    /// them).
    /// </summary>
    public enum VentVectorRic
    {
        EarbudOpen,
        EarbudOccluded,
        EarbudPower,
        EarmoldLargeVent,
        EarmoldMediumVent,
        EarmoldSmallVent,
        ApLargeVent,
        ApMediumVent,
        ApSmallVent,
        NoVent,

        // 004: the acoustic model optimization's spellings of the three earbud vectors.
        Open = EarbudOpen,
        Slimline = EarbudOccluded,
        FullyOccluded = EarbudPower,
    }
}
