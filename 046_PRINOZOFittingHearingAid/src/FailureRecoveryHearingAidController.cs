/*
 * Serves as a hearing aid controller for a device whose features can't be read. It answers
 * component lookups by first asking the firmware control, then a dependency container built from
 * the supported fitting services. The feature operations (committing, refreshing, detaching) only
 * log an error and return. The feature-changed event ignores subscribers. Disposal disposes every
 * IDisposable the combined component lookup yields.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.FirmwareServices;
using PRINOZO.FCP.Protocols;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.FormattableString;

namespace PRINOZO.Fitting.HearingAid
{
    /// <summary>
    /// An <see cref="IHearingAidController"/> for advanced firmware failure recovery scenarios.
    /// </summary>
    /// <remarks>
    /// Only call this controller when a failed firmware update has failed in a way that the hardware is
    /// in a inconsistent state preventing feature retrieval. Once firmware has been recovered by an external
    /// mechanism (like going into USB mode and actually completing the firmware download), the consuming
    /// application should take that opportunity to re-initialize feature retrieval from the device through
    /// conventional means.
    /// </remarks>
    public class FailureRecoveryHearingAidController : IHearingAidController
    {
        /// <summary>
        /// Bound to this instance's category, so every error logged here is attributed to this
        /// controller.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        private readonly DependencyResolvingContainer _fittingServicesContainer;

        /// <inheritdoc cref="IHearingAidController.IsLiveFitting"/>
        public bool IsLiveFitting { get; } = true;

        /// <summary>
        /// Creates a new instance of <see cref="FailureRecoveryHearingAidController"/>.
        /// </summary>
        public FailureRecoveryHearingAidController(
            IFirmwareControl firmwareControl,
            IReadOnlyCollection<IFittingService> supportedServices,
            HearingAidControllerCreationData hearingAidControllerCreationData,
            Logger logger = null)
        {
            // A null logger falls back to the common logger rather than failing.
            _logger = (logger ?? Logger.Common()).BindCategory(this);

            // The null checks run before the container is built, so a null argument throws a clear
            // argument error here instead of failing later inside the container setup.
            _ = supportedServices.ThrowIfNull(nameof(supportedServices));
            this.FirmwareControl = firmwareControl.ThrowIfNull(nameof(firmwareControl));
            _ = hearingAidControllerCreationData.ThrowIfNull(nameof(hearingAidControllerCreationData));

            // The container can resolve service dependencies from each firmware component and from
            // the creation data, which are supplied as ready instances alongside the supported
            // services.
            _fittingServicesContainer = new DependencyResolvingContainer(supportedServices,
                firmwareControl.GetComponentsOfType<object>().Concat(new object[] { hearingAidControllerCreationData }),
                logger: _logger);
        }

        /// <summary>
        /// Static and given the logger explicitly; shared by every operation this controller
        /// accepts but can't carry out.
        /// </summary>
        private static void LogNotSupportedError(ICategorizedLogger logger)
        {
            logger.Error(Invariant($"The {nameof(FailureRecoveryHearingAidController)} does not have any exposed features."));
        }


        /* IComponentContainer */

        /// <inheritdoc />
        public IEnumerable<string> AvailableComponents
            => (this.FirmwareControl.AvailableComponents ?? Enumerable.Empty<string>()).Concat(_fittingServicesContainer.GetAvailableComponentNames());

        /// <inheritdoc />
        public T GetComponent<T>() where T : class
        {
            // Firmware components take priority: if both sources can supply T, the firmware's
            // instance is returned and the container is never consulted.
            var firmwareComponent = this.FirmwareControl.GetComponent<T>();
            if (firmwareComponent is not null)
            {
                return firmwareComponent;
            }

            // Reached only when the firmware control returns null for T.
            return _fittingServicesContainer.GetComponent<T>();
        }

        /// <inheritdoc />
        public IEnumerable<T> GetComponentsOfType<T>() where T : class
           => (FirmwareControl.GetComponentsOfType<T>() ?? Enumerable.Empty<T>())
                .Concat(_fittingServicesContainer.GetAvailableComponents().OfType<T>());

        /// <inheritdoc />
        public bool IsComponentSupported<T>(bool includeHidden = false) where T : class
            => this.FirmwareControl.IsComponentSupported<T>(includeHidden) || _fittingServicesContainer.Contains<T>(includeHidden);

        /// <inheritdoc />
        public bool IsComponentSupported(Type componentType, bool includeHidden = false)
            => this.FirmwareControl.IsComponentSupported(componentType, includeHidden) || _fittingServicesContainer.Contains(componentType, includeHidden);


        /* Unused members */

        /// <inheritdoc />
        public bool CanFulfillDependencies(Type typeNeedingDependencies)
        {
            // Unlike the other members below, this still answers from the fitting services
            // container instead of logging an error.
            return _fittingServicesContainer.CanFulfillDependencies(typeNeedingDependencies);
        }

        /// <inheritdoc />
        public Task CommitFeatureChangesAsync(bool makeActive, bool changeVolumeToDefaultLevel)
        {
            LogNotSupportedError(_logger);
            // Returns an already completed task, so awaiting callers continue normally and no
            // exception reaches them.
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public IVirtualHearingAid VirtualHearingAid { get; } = null;

        /// <inheritdoc />
        public Task RefreshDeviceMemoryAsync(bool changeVolumeToDefaultLevel)
        {
            LogNotSupportedError(_logger);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public void DetachEvents()
        {
            // Event handlers are never attached, so there is nothing to detach; the call only
            // logs.
            LogNotSupportedError(_logger);
        }

        /// <inheritdoc />
        [Obsolete("Please use the IsLiveFitting property instead (and reverse your logic).", error: true)]
        public bool IsSimulated { get; }

        /// <inheritdoc />
        public event EventHandler FeatureStateChanged
        {
            // Subscriptions are discarded, so handlers added here are never raised.
            add { }
            remove { }
        }

        public ReadOnlyModeledInstrumentValues GetPendingParameterValues()
        {
            // Always a fresh, empty set of values, since no feature parameters are retrieved from
            // the device.
            return new ReadOnlyModeledInstrumentValues();
        }

        public IFirmwareControl FirmwareControl { get; }

        /// <summary>
        /// Fixed at true, so callers can always tell they hold the recovery controller.
        /// </summary>
        public bool FirmwareUpdateFailed { get; } = true;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // When disposing is false, nothing is released.
            if (disposing)
            {
                // dispose any disposable items we acquired
                foreach (IDisposable disposable in GetComponentsOfType<IDisposable>())
                {
                    // Covers IDisposable components from the firmware control first, then those
                    // held by the fitting services container, in the order GetComponentsOfType
                    // yields them.
                    disposable.Dispose();
                }
            }
        }

    }
}
