using System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Interface for a service status notifier.
    /// </summary>
    public interface IReadOnlyStatusNotifier
    {
        /// <summary>
        /// Determines whether the specified service is active.
        /// </summary>
        /// <param name="service">The service to check for activity.</param>
        /// <returns>True if the specified service is active.</returns>
        bool IsActive(PiccoloServiceType service);

        /// <summary>
        /// Determines whether the any of the services are active.
        /// </summary>
        /// <returns>True if any of the services are active.</returns>
        bool IsAnyServiceActive();

        /// <summary>
        /// Event raised when a command or multimodal operation has completed where all the various call levels have completed.
        /// </summary>
        event EventHandler<ServiceExecutionCompletedEventArgs> ServiceExecutionCompleted;
    }
}
