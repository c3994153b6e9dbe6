using ProFit.Framework.Components;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.BleDeviceDiscovery
{
    /// <summary>
    /// Scans for specific BLE devices until their discovery records are located or a specified duration has elapsed.
    /// </summary>
    public sealed class TargetedAidDiscoveryBySerialNumber : BleAidDiscoverySessionBase, IDiscoverPairOfAidsBySerialNumber
    {
        /// <summary>
        /// Constructs the <see cref="TargetedAidDiscoveryBySerialNumber"/>
        /// </summary>
        /// <param name="log">For logging</param>
        /// <param name="discoveryWorker">Implementation of <see cref="IBleDiscoveryWorker"/> that performs the actual scan</param>
        public TargetedAidDiscoveryBySerialNumber(IBasicLog log, IBleDiscoveryWorker discoveryWorker, int? signalStrengthThreshold = null) : base(log, discoveryWorker, signalStrengthThreshold){}

        /// <summary>
        /// Signals that the targeted device discovery is complete
        /// </summary>
        public event EventHandler<IReadOnlyPair<IWirelessAidDiscoveryData>> TargetedDiscoveryComplete;

        /// <summary>
        /// Scans for the targeted devices.
        /// Scanning stops when all the targeted BLE devices have been discovered or the specified duration has elapsed (whichever is first).
        /// </summary>
        /// <param name="rightSerialNumber">The targeted serial number for the right aid.</param>
        /// <param name="leftSerialNumber">the targeted serial number for the left aid.</param>
        /// <param name="discoveryDuration">The maximum amount of time to spend discovering BLE devices.  May be discovered sooner if all targeted devices get found.</param>
        /// <param name="cancellationToken">Optional cancellation token allows for early and clean departure</param>
        public async Task DiscoverAidsBySerialNumbers(string rightSerialNumber, string leftSerialNumber, TimeSpan discoveryDuration, CancellationToken cancellationToken = default)
        {
            // The pair is built left then right, so the left argument fills the left slot even
            // though the method takes the right serial number first.
            var targetedSerialNumbers = new Pair<string>(leftSerialNumber, rightSerialNumber) as IReadOnlyPair<string>;
            var discoveryData = new Pair<IWirelessAidDiscoveryData>() as IPair<IWirelessAidDiscoveryData>;
            try
            {
                try
                {
                    // The first argument is passed as true, and the duration bounds the scan. The
                    // loop below may also end the scan early.
                    var asyncDiscovery = await DiscoverBleDevicesAsync(true, discoveryDuration, cancellationToken).ConfigureAwait(false);

                    await foreach (var discoveredAid in asyncDiscovery.ConfigureAwait(false))
                    {
                        // This is recomputed for every record from the saved pair, so it stays
                        // true once every requested side holds a matching record. When no serial
                        // numbers are given, the first record ends the scan.
                        var allLocated = true;
                        IWirelessAidDiscoveryData recordToSave = null;

                        //look for a match in incoming record first
                        foreach (var fittingSide in FittingSide.Binaural.GetSingleDormerex2SideIterator())
                        {
                            // A null or empty target means that side is not sought and never
                            // blocks completion.
                            var sideTargeted = targetedSerialNumbers[fittingSide];
                            if (!string.IsNullOrEmpty(sideTargeted) && discoveredAid.SerialNumber.Equals(sideTargeted, StringComparison.OrdinalIgnoreCase))
                            {
                                recordToSave = discoveredAid;
                                // The same record can fill both sides if both targets carry its
                                // serial number, which makes one device count for both.
                                discoveryData[fittingSide] = discoveredAid; //The only aid discovered will be the first we loop through
                            }
                        }

                        //now check for all targets handled
                        foreach (var fittingSide in FittingSide.Binaural.GetSingleDormerex2SideIterator())
                        {
                            var sideTargeted = targetedSerialNumbers[fittingSide];
                            if (!string.IsNullOrEmpty(sideTargeted))
                            {
                                var discovered = discoveryData[fittingSide]; 
                                // A side that has not been found yet is null here, and comparing
                                // against null counts it as not located.
                                if (!sideTargeted.Equals(discovered?.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                {
                                    allLocated = false;
                                    break;
                                }
                            }
                        }

                        if (recordToSave != null)
                        {
                            // Records are keyed by their own serial number, so seeing the same
                            // device again updates its entry.
                            AddOrUpdateWirelessAidDiscoveryInfo(recordToSave.SerialNumber, recordToSave);
                        }

                        // This cancellation check lets the loop stop between records even when the
                        // enumerator does not throw.
                        if (allLocated || cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // ignored.  We are closing down.
                }
            }
            catch (Exception exception)
            {
                // Other failures are logged and swallowed, so callers learn the outcome only
                // through the completion event.
                Log.Warn("Exception in TargetedAidDiscoveryBySerialNumber", exception);
            }
            finally
            {
                // This is raised on every exit path, including cancellation and errors. The pair
                // may be partly or entirely empty.
                TargetedDiscoveryComplete?.Invoke(this, discoveryData);
            }
        }

    }
}
