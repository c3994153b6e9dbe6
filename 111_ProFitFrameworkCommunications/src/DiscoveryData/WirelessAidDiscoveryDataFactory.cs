/*
 * Creates discovery data for a hearing aid, either over a local BLE connection or from a remote
 * connection. The local path validates its arguments, returns null for non-BLE connections, reads
 * the versions characteristic, picks the Piccolo or SSI class from the application ID, then calls
 * LoadHearingAidInfoAsync before returning. The remote path always builds Piccolo remote data from
 * version fields already carried by the connection. Each instance is therefore returned only after
 * its hearing aid info load has completed.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols;
using PRINOZO.TeldeLia.DataAccess;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;

// ReSharper disable once CheckNamespace
namespace ProFit.Framework.Communications.DiscoveryData
{
    public class WirelessAidDiscoveryDataFactory : IWirelessAidDiscoveryDataFactory
    {
        public async Task<IWirelessAidDiscoveryData?> CreateDiscoveryDataAsync( 
            IDeviceConnection deviceConnection, 
            IAdvertisementData adData, 
            IInstrumentConfigurationProvider instrumentConfigurationProvider,
            Logger log,
            int sessionId)
        {
            // Without these checks a null deviceConnection would simply fail the type test below
            // and return null.
            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            adData.ThrowIfNull(nameof(adData));
            instrumentConfigurationProvider.ThrowIfNull(nameof(instrumentConfigurationProvider));
            log.ThrowIfNull(nameof(log));

            // A non-BLE connection is not an error here: the caller gets null.
            if (!(deviceConnection is IBleDeviceConnection bluetoothConnection))
                return null;
            
            log.BleDebug($"Attempting to retrieve GATT characteristic {nameof(IVersionsGattCharacteristic)} from BLE device {deviceConnection.DeviceAddress}");
            
            var versionsGattCharacteristic = await 
                bluetoothConnection.GetGattCharacteristicAsync<IVersionsGattCharacteristic>();

            // A missing characteristic throws, unlike the non-BLE case, so callers must handle
            // both a null result and an exception.
            if (versionsGattCharacteristic == null)
            {
                log.BleWarn($"Could not retrieve GATT characteristic {nameof(IVersionsGattCharacteristic)} from BLE device {deviceConnection.DeviceAddress}");
                throw new InvalidOperationException($"Could not retrieve GATT characteristic {nameof(IVersionsGattCharacteristic)} from BLE device {deviceConnection.DeviceAddress}");
            }
            
            VersionsCharacteristicData versionData;
            try
            {
                versionData = await versionsGattCharacteristic
                    .ReadVersionsAsync()
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown with throw; so the original stack trace is
                // kept.
                log.BleWarn($"Caught {ex.Message} attempting to read Version data from {deviceConnection.DeviceAddress}", ex);
                throw;
            }
                
            IWirelessAidDiscoveryData wadi;

            // The application ID alone decides the subtype; only the Piccolo type receives the
            // instrument configuration provider.
            var isPiccolo = Protocol.IsPiccoloProtocolApplicationId(versionData.ApplicationId);
            if (isPiccolo)
            {
                wadi = new PiccoloWirelessAidDiscoveryData(
                    bluetoothConnection, 
                    adData, 
                    instrumentConfigurationProvider, 
                    versionData,
                    log,
                    sessionId);
            }
            else
            {
                wadi = new SSIWirelessAidDiscoveryData(
                    bluetoothConnection,
                    adData,
                    versionData,
                    log,
                    sessionId);
            }

            // Loading runs after construction for both subtypes, and any exception from it
            // propagates to the caller.
            await wadi.LoadHearingAidInfoAsync(bluetoothConnection).ConfigureAwait(false);
                
            if (isPiccolo)
            {
                // Only Piccolo aids are checked; a version that converts to 0 produces an info
                // log, and the data is still returned.
                if (versionData.FirmwareConfigurationVersion.AsInt64() == 0)
                {
                    log.BleInfo("Wireless aid detected with firmware configuration 0.0.0.0.0 (SN: " + wadi.SerialNumber + "); did you forget to run Product Initializer?");
                }
            }
                
            return wadi;
        }

        /// <summary>
        /// No argument checks and no GATT read here; the versions come straight from connection
        /// properties.
        /// </summary>
        public async Task<IWirelessAidDiscoveryData?> CreateRemoteDiscoveryDataAsync(IProFitDeviceConnection deviceConnection, IInstrumentConfigurationProvider instrumentConfigurationProvider)
        {
            var versionsFromInstrument = new VersionsCharacteristicData(
                deviceConnection.FirmwareVersion,
                deviceConnection.FirmwareConfigurationVersion,
                deviceConnection.ApplicationId);

            var discoveryData = new PiccoloRemoteAidDiscoveryData(
                instrumentConfigurationProvider,
                versionsFromInstrument);
            
            // The as cast yields null when the inner connection is not BLE, and that null is
            // passed on unchanged.
            await discoveryData.LoadHearingAidInfoAsync(deviceConnection.InnerConnection as IBleDeviceConnection);
            
            return discoveryData;
        }
    }
}
