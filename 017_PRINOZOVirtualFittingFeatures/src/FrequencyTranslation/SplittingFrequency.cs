namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
    /// <summary>
    /// The allowable splitting frequencies for the PureSound speech frequency shift system.
    /// </summary>
    public enum SplittingFrequency
    {
        /// <summary>
        /// None is included to facilitate using this in a collection.
        /// </summary>
        None = 0,

        /// <summary>
        /// The 2500 Hz splitting frequency.
        /// </summary>
        At2500Hz = 2500,

        /// <summary>
        /// The 3000 Hz splitting frequency.
        /// </summary>
        At3000Hz = 3000
    }
}
