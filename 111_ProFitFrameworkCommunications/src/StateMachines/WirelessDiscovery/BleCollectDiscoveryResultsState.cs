using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using Nito.AsyncEx;
using ProFit.Framework.Communications.CatalogOverride;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerModels;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.StateMachines.WirelessDiscovery
{
    /// <summary>
    /// Gets discovery results from the programmer model and reports them via a callback.
    /// Loops to keep the update coming from the model.
    /// </summary>
    public class BleCollectDiscoveryResultsState : BleDiscoveryStateBase
    {
        /// <summary>
        /// Discovery full targeted duration for connecting back to known instruments.
        /// </summary>
        private static readonly TimeSpan TargetedDiscoveryDuration = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Optional; passed through to the programmer model with each discovery call.
        /// </summary>
        private readonly Action<IAdvertisementData> _advertisementReporter;

        /// <summary>
        /// Optional; when set, lets the owner clear the driver discovery cache during a running
        /// scan.
        /// </summary>
        private readonly AsyncAutoResetEvent _resetDiscoveryCacheEvent;

        /// <summary>
        /// Initializes a new instance of <see cref="BleCollectDiscoveryResultsState"/>.
        /// </summary>
        /// <param name="stateMachine">The state machine this state belongs to.</param>
        /// <param name="advertisementReporter">An action to report that an advertisement packet was received.</param>
        /// <param name="resetDiscoveryCacheEvent">Event fired when the driver discovery cache needs clearing.</param>
        public BleCollectDiscoveryResultsState(BleDiscoveryStateMachine stateMachine, Action<IAdvertisementData> advertisementReporter = null, AsyncAutoResetEvent resetDiscoveryCacheEvent = null)
            : base(stateMachine)
        {
            _advertisementReporter = advertisementReporter;
            _resetDiscoveryCacheEvent = resetDiscoveryCacheEvent;
        }

        /// <summary>
        /// Enters this state.
        /// </summary>
        /// <param name="cancellationToken">Token for stopping this state.</param>
        /// <exception cref="OperationCanceledException">If cancelled.</exception>
        /// <returns>The next state, or null.</returns>
        public override async Task<IDiscoveryState> EnterAsync(CancellationToken cancellationToken)
        {
            // Discovery waits until both sides allow it. The left side is awaited first, then the
            // right; either wait ends with cancellation.
            await StateMachine.CommunicationsManager.CanStartDiscoveryEvents.Left.WaitAsync(cancellationToken).ConfigureAwait(false);
            await StateMachine.CommunicationsManager.CanStartDiscoveryEvents.Right.WaitAsync(cancellationToken).ConfigureAwait(false);

            // The waits can finish just as cancellation arrives, so this check runs before the
            // scan starts.
            if (cancellationToken.IsCancellationRequested)
                return null;

            try
            {
                // A targeted search stops after 10 seconds. An open search runs until it is
                // cancelled.
                var timeout = StateMachine.IsTargeted ? TargetedDiscoveryDuration : Timeout.InfiniteTimeSpan;

                try
                {
                    // Only a targeted search filters adverts by company id; an open search takes
                    // every company.
                    ushort? companyId = StateMachine.IsTargeted ? WirelessProgrammerModel.ZenrovioAdvertisingDataCompanyId : (ushort?)null;
                    var discoverySettings = new BleDeviceDiscoverySettings(
                        timeout, true, false,
                        (StateMachine.ProgrammerModel.ProgrammerConnection as IBleProgrammerConnection).DefaultBleDeviceDiscoverySettings.SignalStrengthFilteringThreshold,
                        companyId, true, (BleIdentifierFilterOption)6, false,
                        null, null, null, null);


                    // The scan starts only when the manager allows discovery and a programmer
                    // connection exists.
                    if (CanProceedWithDiscovery && !cancellationToken.IsCancellationRequested)
                    {
                        await foreach (var data in StateMachine.ProgrammerModel
                            .DiscoverBleDevicesAsync(discoverySettings, timeout, StateMachine.SessionId, cancellationToken, _advertisementReporter, _resetDiscoveryCacheEvent)
                            .ConfigureAwait(false))
                        {
                            IWirelessAidDiscoveryData discoveryInfo = null;
                            var allAcceptable = true;

                            // In targeted mode an aid is kept only when its serial matches a
                            // target. Matching ignores case, and status and catalog checks are
                            // skipped.
                            if (StateMachine.IsTargeted)
                            {
                                foreach (var side in FittingSide.Binaural.GetSingleDormerex2SideIterator())
                                {
                                    string serialNumber = StateMachine.TargetedSerialNumbers[side];
                                    // An empty target serial for a side means that side is not
                                    // searched, so it never matches.
                                    if (!string.IsNullOrEmpty(serialNumber) && data.SerialNumber.Equals(serialNumber, StringComparison.OrdinalIgnoreCase))
                                    {
                                        discoveryInfo = data;
                                        StateMachine.TargetedSerialsFound[side] = serialNumber;
                                    }
                                }

                                // set up targeted exit criteria
                                foreach (var side in FittingSide.Binaural.GetSingleDormerex2SideIterator())
                                {
                                    var serialSid = StateMachine.TargetedSerialNumbers[side];
                                    var serialSidFound = StateMachine.TargetedSerialsFound[side];
                                    // The scan may end only once every side that has a target has
                                    // been found. Sides with no target do not hold it open.
                                    if (!string.IsNullOrEmpty(serialSid) && !serialSid.Equals(serialSidFound, StringComparison.OrdinalIgnoreCase))
                                    {
                                        allAcceptable = false;
                                        break;
                                    }
                                }
                            }
                            else if ((data.DiscoveryStatus == AidDiscoveryStatus.OK) || (data.DiscoveryStatus == AidDiscoveryStatus.Unsupported))
                            {
                                discoveryInfo = data;
                            }
                            else if (IsDiscoveryInfoCompatibleWithCatalog(data))
                            {
                                discoveryInfo = data;
                            }
                            else
                            {
                                discoveryInfo = null;
                            }

                            if (discoveryInfo != null)
                            {
                                // The results are keyed by serial, so a repeat advert replaces the
                                // earlier entry instead of adding one.
                                StateMachine.AddOrUpdateWirelessAidDiscoveryInfo(discoveryInfo.SerialNumber, discoveryInfo);
                                StateMachine.FireUpdateEvent();
                            }

                            if (cancellationToken.IsCancellationRequested)
                                return null;

                            // In a targeted search this returns as soon as all targets are found,
                            // before the 10-second timeout ends.
                            if (StateMachine.IsTargeted && allAcceptable)
                                // in no case continue to wait for the entire timeout period if targeted discovery found all its targets.
                                return null;

                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is a normal end of this state and is not logged.
                    return null;
                }

            }

            catch (Exception ex)
            {
                // Any other fault ends the state with a warning; the machine then sees a null next
                // state and completes as usual.
                Log.Warn("Exception in NGBleCollectDiscoveryResultsState", ex);
            }

            return null; 
        }

        /// <summary>
        /// Checks to see if given discovery data compatiable with the catalog set.
        /// if the override catalog is set only the wireless devices paired with it are allowed.
        /// </summary>
        /// <param name="discoveryInfo">The discovery data.</param>
        /// <returns><b>True</b> when the discovery data is compatiable with the catalog else false.</returns>
        public static bool IsDiscoveryInfoCompatibleWithCatalog(IWirelessAidDiscoveryData discoveryInfo)
        {
            // Applies the catalog rule: with an override catalog set, only devices paired with it
            // pass.
            return CatalogService.IsDiscoveryInfoCompatibleWithCatalog(discoveryInfo);
        }

        /// <summary>
        /// Gets a value indicating whether discovery should proceed and a programmer is connected.
        /// </summary>
        private bool CanProceedWithDiscovery => (StateMachine.CommunicationsManager?.ShouldProceedWithDiscovery ?? false) &&
                                                (StateMachine.ProgrammerModel?.HasProgrammerConnection ?? false);

    }
}
