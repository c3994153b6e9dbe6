/*
 * Outcomes of checking how the left and right aids are paired, covering binaural and monaural
 * sessions. Values 0 to 9 follow declaration order. The failure outcomes are pinned explicitly to
 * 10 through 15, so they continue right after the last implicit value.
 */
namespace ProFit.Framework.Communications
{
    public enum E2EPairingResult
    {
        /// <summary>
        /// NotApplicable is 0, so an unset field of this type reads as NotApplicable.
        /// </summary>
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

        // members the application main part (042) uses
        Failed_SessionLoadOnExistingFitting_AidAlreadyPaired = 10,
        Failed_SessionLoadOnExistingFitting_FittingTypeMismatch = 11,
        Failed_SingleMidBinAidConnection_AidMoreStable = 12,
        Failed_SingleMidBinAidConnection_FittingMoreStable = 13,
        Failed_SingleMidBinAidConnection_NoExistingFittingAids = 14,
        Failed_SingleMidBinAidConnection_PairedDeviceMatches = 15
    }
}
