namespace PRINOZO.Fitting.Services.AccessoryPairingManager
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Framework;

    /// <summary>
    /// Pairs and unpairs streaming devices.
    /// </summary>
    public interface IAccessoryPairingService : IFittingService
    {
        /// <summary>
        /// Asynchronously attempts to pair a streaming accessory for a specified period of time.
        /// </summary>
        /// <param name="pairingModeDuration">Maximum time to wait while trying to pair an accessory.</param>
        /// <param name="pairingManagerPollingInterval">Time between DPA polls for new pairing status information.</param>
        /// <param name="cancellationToken">Token to enable cancellation.</param>
        /// <returns>True if a device has been paired.</returns>
        Task<bool> TryPairAccessoryAsync(TimeSpan pairingModeDuration, TimeSpan pairingManagerPollingInterval, CancellationToken cancellationToken = default);

        /// <summary>
        /// Refreshes cached accessory-related parameters.
        /// </summary>
        /// <returns>A task.</returns>
        Task RefreshCachedAccessoryParametersAsync();
    }
}
