/*
 * Runs an open-ended BLE scan with no manufacturer filter and feeds the accepted results into the
 * base class cache. DiscoverUntilCancelledAsync waits, through the base method, until Start is
 * called, then walks the streamed results. It keeps Supported, Unsupported and
 * power-cycle-required entries plus any the catalog service accepts, and passes each kept entry to
 * AddOrUpdateWirelessAidDiscoveryInfo. OnComplete fires from the finally block when the method
 * ends.
 */
using ProFit.Framework.Components;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.CatalogOverride;

namespace ProFit.Framework.Communications.BleDeviceDiscovery
{
	/// <summary>
	/// Discovers all advertising accessories (AIDs).
	/// </summary>
	public sealed class AllAdvertisingBleAidsDiscovery : BleAidDiscoverySessionBase, IAllAdvertisingBleAidsDiscovery
    {
        /// <summary>
        /// Discovers all advertising accessories (AIDs).
        /// </summary>
        /// <param name="log"></param>
        /// <param name="discoveryWorker"></param>
        /// <param name="signalStrengthThreshold"></param>
        public AllAdvertisingBleAidsDiscovery(IBasicLog log, IBleDiscoveryWorker discoveryWorker, int? signalStrengthThreshold = null)
            : base(log, discoveryWorker, signalStrengthThreshold)
        {
        }

        /// <summary>
        /// The argument is true when the token was cancelled, and false when the stream ended or
        /// failed without cancellation.
        /// </summary>
        public event EventHandler<bool>? OnComplete;

        /// <summary>
        /// Scan for BLE devices. This includes other non-AID devices.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task DiscoverUntilCancelledAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // An infinite duration leaves cancellation as the normal way to stop.
                var discoveryDuration = System.Threading.Timeout.InfiniteTimeSpan;

                try
                {
                    var duration = await base.DiscoverBleDevicesAsync(false, discoveryDuration, cancellationToken).ConfigureAwait(false);

                    await foreach (IWirelessAidDiscoveryData aidInfo in duration.ConfigureAwait(false))
                    {
                        IWirelessAidDiscoveryData? aidInfoToAddOrUpdate = null;

                        // Any other status is kept only if CatalogService accepts it; rejected
                        // entries are dropped without notice.
                        if (aidInfo.DiscoveryStatus == AidDiscoveryStatus.Supported || aidInfo.DiscoveryStatus == AidDiscoveryStatus.Unsupported)
                        {
                            // Add tentative status for device discover and Unsupported devices. We don't need the other information.
                            aidInfoToAddOrUpdate = aidInfo;
                        }
                        else if (aidInfo.DiscoveryStatus == AidDiscoveryStatus.AidPowerCycleRequiredByProgrammer)
                            aidInfoToAddOrUpdate = aidInfo;
                        else if (CatalogService.IsDiscoveryInfoCompatibleWithCatalog(aidInfo))
                            aidInfoToAddOrUpdate = aidInfo;

                        // A null serial number here routes the entry to the base class's
                        // address-keyed table.
                        if (aidInfoToAddOrUpdate is not null)
                            AddOrUpdateWirelessAidDiscoveryInfo(aidInfo.SerialNumber, aidInfoToAddOrUpdate);

                        // Checked after each item so a cancelled scan stops even if the stream
                        // keeps producing.
                        if (cancellationToken.IsCancellationRequested)
                            break;
                    }
                }
                catch (OperationCanceledException)
                {

                }

            }
            catch (Exception ex)
            {
                // Other failures are logged as a warning rather than thrown, so callers learn of
                // the end only through OnComplete.
                Log.Warn("Exception in NGBleCollectDiscoveryResultsState", ex);
            }
            finally
            {
                OnComplete?.Invoke(this, cancellationToken.IsCancellationRequested);
            }

        }
    }
}
