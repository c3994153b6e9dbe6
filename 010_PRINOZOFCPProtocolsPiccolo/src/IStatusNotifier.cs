namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Interface for a service status notifier.
    /// </summary>
    public interface IStatusNotifier : IReadOnlyStatusNotifier
    {
        /// <summary>
        /// Marks the specified service as active.
        /// </summary>
        /// <param name="service">The service to mark as active.</param>
        void MarkAsActive(PiccoloServiceType service);

        /// <summary>
        /// Marks the specified service as inactive.
        /// </summary>
        /// <param name="service">The service to mark as inactive.</param>
        void MarkAsInactive(PiccoloServiceType service);
    }
}
