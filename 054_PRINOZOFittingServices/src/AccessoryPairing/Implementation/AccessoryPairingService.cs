namespace PRINOZO.Fitting.Services.AccessoryPairing.Implementation
{
    using Common.ComponentFramework.Data;
    using Common.EAModel;
    using Common.EAModel.AcousticTranslations;
    using Common.Extensions.System;
    using FCP.Parameters.Interfaces;
    using System.Threading;
    using System.Threading.Tasks;
    using VirtualFitting.Features.Accessories;
    using VirtualFitting.Features.Framework.Serialization;
    using AccessoryPairingManager;
    using Common.ComponentFramework;
    using System;

    /// <summary>
    /// Attempts to pair a streaming accessory for a specified period of time, or until the first accessory is paired.
    /// </summary>
    public class AccessoryPairingService : IAccessoryPairingService
    {
        [NeedsDependency(Required = false)]
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        [NeedsDependency]
        private readonly ISerializationOrchestrator _serializationOrchestrator;

        [NeedsDependency]
        private readonly IElectroAcousticModel _eaModel;

        private readonly IBleAccessoriesSubFeatureServiceAccess _bleAccessoriesSubFeatureServiceAccess;

        private readonly IBleAccessoriesSubFeature _bleAccessorySubFeature;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessoryPairingService"/> class.
        /// </summary>
        /// <param name="bleAccessorySubFeature">The BLE accessories sub-feature.</param>
        /// <param name="bleAccessoriesSubFeatureServiceAccess">Provides access to information on accessories for consumption by services in FittingServices.</param>
        public AccessoryPairingService(IBleAccessoriesSubFeature bleAccessorySubFeature, IBleAccessoriesSubFeatureServiceAccess bleAccessoriesSubFeatureServiceAccess)
        {
            _bleAccessorySubFeature = bleAccessorySubFeature.ThrowIfNull(nameof(bleAccessorySubFeature));
            _bleAccessoriesSubFeatureServiceAccess = bleAccessoriesSubFeatureServiceAccess.ThrowIfNull(nameof(bleAccessoriesSubFeatureServiceAccess));
        }

        /// <summary>
        /// Asynchronously attempts to do BLE accessory pairing. Returns true if found and false otherwise.
        /// </summary>
        /// <param name="pairingModeDuration">Maximum time to wait while trying to pair an accessory.</param>
        /// <param name="pairingManagerPollingInterval">Time between DPA polls for new pairing status information.</param>
        /// <param name="cancellationToken">Token to enable cancellation.</param>
        /// <returns>True if a device has been paired.</returns>
        public async Task<bool> TryPairAccessoryAsync(TimeSpan pairingModeDuration, TimeSpan pairingManagerPollingInterval, CancellationToken cancellationToken = default)
        {
            // The DPA dependency is optional, so pairing cannot proceed without it.
            if (_digitalParameterAccess == null)
            {
                throw new NotImplementedException($"Cannot call {nameof(TryPairAccessoryAsync)} without DPA and/or the TogglePairing command.");
            }

            // Allows one extra polling interval past the pairing window. Example: a 30 s window
            // with a 2 s interval keeps polling until 32 s have elapsed.
            TimeSpan maxWaitDuration = pairingModeDuration + pairingManagerPollingInterval;
            DateTimeOffset startTime = DateTimeOffset.UtcNow;

            // Each pass polls before waiting, so the first poll happens immediately.
            while (DateTimeOffset.UtcNow - startTime <= maxWaitDuration)
            {
                if (await PollForNewAccessoryPairingStatusChanges().ConfigureAwait(false))
                {
                    return true;
                }

                // Cancellation is observed only here and surfaces as a TaskCanceledException, not
                // as a false result.
                await Task.Delay(pairingManagerPollingInterval, cancellationToken).ConfigureAwait(false);
            }

            // Return when after max wait time for safety.
            return await PollForNewAccessoryPairingStatusChanges().ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes cached accessory-related parameters.
        /// </summary>
        /// <returns>A task.</returns>
        public async Task RefreshCachedAccessoryParametersAsync()
        {
            DigitalInstrumentValues accessoryParameters = await _digitalParameterAccess.RefreshCachedValuesAsync(_bleAccessoriesSubFeatureServiceAccess.AccessoryServiceAccessParameterIdentifiers, true, true).ConfigureAwait(false);
            ModeledInstrumentValues modeledAccessoryParameters = accessoryParameters.ToModeledValues(_eaModel);
            // Pairing-status events raised while this runs count toward the current poll.
            _serializationOrchestrator.Deserialize(modeledAccessoryParameters);
        }

        /// <summary>
        /// Reports whether either pairing-status event fired while the accessory parameters were
        /// refreshed. Handlers stay attached only for one refresh.
        /// </summary>
        private async Task<bool> PollForNewAccessoryPairingStatusChanges()
        {
            bool foundDevice = false;

            void OnPairingStatusChanged(object sender, EventArgs args)
            {
                foundDevice = true;
            }

            try
            {
                // Subscribe before refreshing so that events raised while the refreshed values are
                // deserialized are seen.
                _bleAccessorySubFeature.RemotePairingStatusChanged += OnPairingStatusChanged;
                _bleAccessorySubFeature.StreamingAccessoryPairingStatusChanged += OnPairingStatusChanged;

                await RefreshCachedAccessoryParametersAsync().ConfigureAwait(false);
                return foundDevice;
            }
            finally
            {
                // Detach even if the refresh throws, so handlers do not pile up across polls.
                _bleAccessorySubFeature.StreamingAccessoryPairingStatusChanged -= OnPairingStatusChanged;
                _bleAccessorySubFeature.RemotePairingStatusChanged -= OnPairingStatusChanged;
            }
        }
    }
}
