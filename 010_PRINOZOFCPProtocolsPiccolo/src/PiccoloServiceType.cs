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
        /// No service (a polled header with nothing to send); the device reports busy with it too.
        /// </summary>
        Zero = None,
        AcknowledgmentBusy = None,

        /// <summary>
        /// Supervisor service.
        /// </summary>
        Supervisor = 1,

        /// <summary>
        /// Programming Service.
        /// </summary>
        Programming = 2,

        /// <summary>
        /// Names of the programming service used by file transfer, WiCros and audio status
        /// commands (their generated commands send service id 2).
        /// </summary>
        Aft = Programming,
        WiCros = Programming,
        ProgrammingAndRealTime = Programming,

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
