namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// A read only interface for getting Starcom based signal information.
    /// </summary>
    public interface IHasStarcomSignalInformation
    {
        /// <summary>
        /// The last channel (frequency) heard on (if self-announced is true, this is the requester side channel).
        /// </summary>
        ushort LastChannelId { get; }

        /// <summary>
        /// Gets the number of times this device was heard on the vertical antenna
        /// </summary>
        byte NumRespOnVertAntenna { get; }

        /// <summary>
        /// Gets the number of times this device was heard on the horizontal antenna
        /// </summary>
        byte NumRespOnHorzAntenna { get; }

        /// <summary>
        /// Boolean flag indicating if self-announce (high-speed).
        /// </summary>
        bool SelfAnnounced { get; }

        /// <summary>
        /// Time in ms since we heard from the device (authentication only)
        /// </summary>
        ushort TimeSinceHeardFromMs { get; }
    }
}
