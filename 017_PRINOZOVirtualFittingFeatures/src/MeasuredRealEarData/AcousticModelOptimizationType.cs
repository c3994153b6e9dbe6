namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData
{
    /// <summary>
    /// Represents the optimization types supported by the HA.
    /// </summary>
    public enum AcousticModelOptimizationType
    {
        /// <summary>
        /// Default value of the enum. The members after it take the implicit values 1, 2 and 3, so
        /// inserting a member above them shifts those values.
        /// </summary>
        None = 0,

        /// <summary>
        /// Represents the optimization type supported by the 32-bit DSPs such as Gen4.
        /// </summary>
        AcousticModelOptimizationV1,

        /// <summary>
        /// Represents the optimization type supported by the 16-bit DSPs such as RT2000.
        /// </summary>
        AcousticModelOptimizationV2,

        /// <summary>
        /// Represents the optimization type supported by Big Whale.
        /// </summary>
        AcousticModelOptimizationV3,

        // 004: the Talnomex based acoustic modeling service's spelling; it logs itself as the AMO2 algorithm.
        Automatic = AcousticModelOptimizationV2,

        // 054 (fitting services): the vent recommendation's Custom is the vent correction vector optimization (V1); the
        // feedback canceller's Naive and RefEarSAMO.
        Custom = AcousticModelOptimizationV1,
        Naive = 4,
        RefEarSAMO = 5,

        // 065: the fitting logic's names: AutoFit's optimizations are the V3 sub-feature's (its IsAutoFitDataInUse), the TalnoMex flex one the V2's
        AutoFit = AcousticModelOptimizationV3,
        AfDataAndAdjustment = AcousticModelOptimizationV3,
        FbcGenericOptimization = AcousticModelOptimizationV3,
        TalnoMexFlexOptimization = AcousticModelOptimizationV2,

        // 096 fitting graphs: the acoustic model update results the updated-graph legends tell apart
        OptimizeReceiverResponse = 6,
        OptimizeBoth = 7,
        OptimizeNoChange = 8,
        OptimizeReceiverResponseRetest = 9,

        // 096 FeedbackCanceller: the response cached before an AutoFit optimization
        LinearAdjusted = 10,
        // 096 FeedbackCanceller: the virtual tympanic membrane type its factory gives the null optimizer, and the
        // Talnomex update type it caches the original response under
        VirtualTympanicMembrane = 11,
        Talnomex = 12,
    }
}
