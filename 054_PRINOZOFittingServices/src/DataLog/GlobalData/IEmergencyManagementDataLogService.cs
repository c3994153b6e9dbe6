namespace PRINOZO.Fitting.Services.DataLog.GlobalData
{
    using System.Threading.Tasks;

    /// <summary>
    /// Provides a collection of data log statistics set from emergency management parameters
    /// and provides an interface to allow the users to clear the values.
    /// </summary>
    public interface IEmergencyManagementDataLogService : IDataLogService
    {
        /// <summary>
        /// Gets the count of the times falls are detected.
        /// </summary>
        int DetectedFallsCount { get; }

        /// <summary>
        /// Gets the count of how many of the user cancelled a fall alert.
        /// </summary>
        int CancelledFallDetectionAlertCount { get; }

        /// <summary>
        /// Gets the count of how many of the user sends a manual emergency alert.
        /// </summary>
        int ManualEmergencyAlertsCount { get; }

        /// <summary>
        /// Gets the count of how many of the user cancelled a manual alert.
        /// </summary>
        int CancelledManualAlertsCount { get; }

        /// <summary>
        /// Gets the count of times users attempted to place an emergency call during a failed mobile connection.
        /// </summary>
        int CommunicationFailureDuringEmergencyAlertCount { get; }

        /// <summary>
        /// Clears the fall detection data log.
        /// </summary>
        /// <returns>A task that once awaited will clear the fall detection data log.</returns>
        Task ClearFallDetectionDataLogAsync();

        /// <summary>
        /// Clears the manual emergency management data log.
        /// </summary>
        /// <returns>A task that once awaited will clear the manual emergency management data log.</returns>
        Task ClearManualEmergencyMangementDataLogAsync();
    }
}
