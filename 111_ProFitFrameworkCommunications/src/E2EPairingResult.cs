namespace ProFit.Framework.Communications
{
    /// <summary>
    /// The pairing state of the left and right aids. NotApplicable is 0 and is the default; the
    /// Monaurally members cover single-aid cases.
    /// </summary>
    public enum E2EPairingResult
    {
        NotApplicable,
        NeitherPaired,
        LeftPairedRightNotPaired,
        LeftNotPairedRightPaired,
        LeftAndRightPairedTogether,
        LeftAndRightPairedNotTogether,
        MonaurallyPaired,
        MonaurallyPairedBinauralSession,
        MonaurallyNotPaired,
        MonaurallyNotPairedBinauralSession,
    }
}
