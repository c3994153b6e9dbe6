namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Piccolo service types.
    /// </summary>
    public enum PiccoloServiceType : byte
    {
        /// <summary>
        /// No service.
        /// </summary>
        None = 0,

        /// <summary>
        /// Supervisor service.
        /// </summary>
        Supervisor = 1,

        /// <summary>
        /// Programming Service.
        /// </summary>
        Programming = 2,

        /// <summary>
        /// Real time service.
        /// </summary>
        RealTime = 3,

        /// <summary>
        /// Legacy SSI service.
        /// </summary>
        LegacySsi = 5,

        /// <summary>
        /// Event notification service.
        /// </summary>
        EventNotification = 6,

        /// <summary>
        /// Multimodal service.
        /// </summary>
        Multimodal = 7,

        /// <summary>
        /// Isochronous service.
        /// </summary>
        Isochronous = 8,

        /// <summary>
        /// Negative Acknowledgment service.
        /// </summary>
        NegativeAcknowledgment = 255,
    }
}
