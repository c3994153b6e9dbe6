namespace PRINOZO.Fitting.Services.DataLog
{
    /// <summary>
    /// Enumeration specifying the input level used in firmware data logging
    /// </summary>
    public enum FirmwareInputLevel
    {
        /// <summary>
        /// Below 40 dBSPL
        /// </summary>
        Below40,

        /// <summary>
        /// Input Level between 40 and 45 dBSPL
        /// </summary>
        Between40and45,

        /// <summary>
        /// Input Level between 45 and 50 dBSPL
        /// </summary>
        Between45and50,

        /// <summary>
        /// Input Level between 50 and 55 dBSPL
        /// </summary>
        Between50and55,

        /// <summary>
        /// Input Level between 55 and 60 dBSPL
        /// </summary>
        Between55and60,

        /// <summary>
        /// Input Level between 60 and 65 dBSPL
        /// </summary>
        Between60and65,

        /// <summary>
        /// Input Level between 65 and 70 dBSPL
        /// </summary>
        Between65and70,

        /// <summary>
        /// Input Level between 70 and 75 dBSPL
        /// </summary>
        Between70and75,

        /// <summary>
        /// Input Level between 75 and 80 dBSPL
        /// </summary>
        Between75and80,

        /// <summary>
        /// Input Level between 80 and 85 dBSPL
        /// </summary>
        Between80and85,

        /// <summary>
        /// Input Level between 85 and 90 dBSPL
        /// </summary>
        Between85and90,

        /// <summary>
        /// Input Level Above 90 dBSPL
        /// </summary>
        Above90,
        // 096 DataLogging: the input level groups of the data logging view
        VerySoft = 12,
        Soft = 13,
        ModeratelySoft = 14,
        ModeratelyLoud = 15,
        Loud = 16,
        VeryLoud = 17,
        Aversive = 18,
        EmergencyLow = 19,
        EmergencyHigh = 20,
        DSPQSoft = 21,
        DSPQLast = 22,
        Noise0 = 23,
    }
}
