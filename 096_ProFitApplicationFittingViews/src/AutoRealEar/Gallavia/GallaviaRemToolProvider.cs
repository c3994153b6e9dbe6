using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Gallavia.Common;

namespace ProFit.Application.FittingViews.AutoRealEar.Gallavia
{
    /// <summary>
    /// Finds analyzers on the network in the address range from user preferences, optionally adds
    /// simulators, and reports the result once per scan.
    /// </summary>
    public class GallaviaRemToolProvider : IRemToolProvider
    {
        #region Constructor
        public GallaviaRemToolProvider(bool includeSimulated = false)
        {
            IncludeSimulated = includeSimulated;
        }
        #endregion
        #region Read-Only/Write-Only Property
        private bool IncludeSimulated { get; }
        #endregion
        #region GallaviaNetworkScanner
        /// <summary>
        /// Guards _networkScanner; the scanner's callbacks arrive on other threads.
        /// </summary>
        private readonly object _lockScan = new object();
        private global::Gallavia.NetworkScanner.NetworkScanner _networkScanner;
        #endregion
        #region IRemToolProvider
        #region ScanComplete Callback
        public Action<IRemToolProvider, IEnumerable<RemTool>> ScanComplete { get; set; }
        #endregion
        public void StartScan()
        {
            lock (_lockScan)
            {
                // A scan already running is not restarted; the call does nothing until onDone
                // clears the scanner.
                if (_networkScanner == null)
                {
                    // Create the network scanner
                    _networkScanner = new global::Gallavia.NetworkScanner.NetworkScanner();
                    _networkScanner.onDone += NetworkScanner_onDone;

                    // Scan between the range of IP Addresses gotten from the user preferences
                    AutoRealEarAccessUserPreferencesFacade arePrefs = new();
                    // Parse throws on a malformed address in the preferences, and no scanner
                    // starts.
                    IPAddress ipAddressFrom = IPAddress.Parse(arePrefs.IPAddressFrom);
                    IPAddress ipAddressTo = IPAddress.Parse(arePrefs.IPAddressTo);
                    AutoRealEarHelper.LogMessage(nameof(GallaviaRemToolProvider) + "." + nameof(StartScan) + ": Scanning for gallavia tools (" + ipAddressFrom + " -> " + ipAddressTo + ")...");

                    // Start the network scan
                    _networkScanner.onStart(ipAddressFrom, ipAddressTo, "clfs");
                }
            }
        }
        public void Stop()
        {
            lock (_lockScan)
            {
                _networkScanner?.cancelScan();
            }
        }
        #endregion
        #region GallaviaNetworkScanner Events
        /// <summary>
        /// The work runs on a pool thread, so ScanComplete is not raised on the scanner's callback
        /// thread.
        /// </summary>
        private void NetworkScanner_onDone(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                // Get all available tools
                List<GallaviaRemTool> tools = null;
                lock (_lockScan)
                {
                    // More than one callbacks on process
                    if (_networkScanner != null)
                    {
                        // Unregister events
                        List<IEquipment> servers = _networkScanner.getServerList();
                        _networkScanner.onDone -= NetworkScanner_onDone;
                        // Cleared so the next StartScan builds a fresh scanner.
                        _networkScanner = null;

                        // Build list of tools and log information
                        tools = new List<GallaviaRemTool>();
                        foreach (IEquipment equipment in servers)
                        {
                            // Create the tool, add it to the list, and log equipment details
                            GallaviaRemTool tool = new GallaviaRemTool(equipment, GetDisplayName(equipment));
                            tools.Add(tool);
                            tool.LogEquipmentDetails();
                        }

                        // Add the simulator(s)?
                        if (IncludeSimulated)
                        {
                            // Add the verifit simulator
                            tools.Add(GetSimulator("Verifit"));

                            // Add the verifit2 simulator
                            tools.Add(GetSimulator("Verifit2"));
                        }
                    }
                }

                // Signal scan complete
                if (tools != null)
                {
                    // Raised outside the lock so handlers can call StartScan without deadlocking.
                    ScanComplete?.Invoke(this, tools);
                }
            });
        }
        #endregion
        #region User friendly device mapping
        /// <summary>
        /// Looked up by model label and serial; returns null when the device is not in the name
        /// list.
        /// </summary>
        private string GetDisplayName(IEquipment equipment)
        {
            // Match up with the VerifitDeviceName
            var verifitDeviceName = VerifitDeviceNames.Instance[equipment.model.label + ":" + equipment.serial];
            return verifitDeviceName?.Name;
        }
        #endregion
        #region Get Simulator
        /// <summary>
        /// Blocks until the simulator raises onServerInfo; if it never does, this wait never ends.
        /// </summary>
        private GallaviaRemTool GetSimulator(string model)
        {
            // Create the gallavia tool
            global::Gallavia.FittingSimulator.FittingSimulator fittingSimulator = new(model);

            // Make the call for the server information
            GallaviaRemTool tool = null;
            using (ManualResetEvent serverInfoComplete = new(initialState: false))
            {
                // Handle the server info event
                fittingSimulator.onServerInfo += (s, e) =>
                {
                    // Create the tool
                    tool = new GallaviaRemTool(e, $"{model} (Simulated)");

                    // Signal to move along
                    serverInfoComplete.Set();
                };

                // Request the server info
                fittingSimulator.getServerInfo();

                // Wait...
                serverInfoComplete.WaitOne();
            }

            // Return the tool
            return tool;
        }
        #endregion
    }
}
