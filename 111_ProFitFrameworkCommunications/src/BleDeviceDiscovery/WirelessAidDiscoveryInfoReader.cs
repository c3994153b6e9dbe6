/*
 * Reads discovery information from an advertising BLE device over a short-lived GATT connection,
 * then may take one follow-up action on that same connection. The reader keeps the programmer
 * model, logger, discovery data factory and configuration provider for its single async method.
 * That method works in a fixed order. On a ZenvaTec programmer it first takes a lock. It then
 * connects and asks the factory to build the discovery data. Last, it either sends an
 * extend-pairable-mode command or sets the scatternet characteristic to Scanner. The connection
 * and any lock are released when the method returns or throws.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.CalteVo.FirmwareServices;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;

namespace ProFit.Framework.Communications.BleDeviceDiscovery
{
    public class WirelessAidDiscoveryInfoReader
    {
        private readonly IWirelessProgrammerModel _programmerModel;
        private readonly Logger _log;
        private readonly IWirelessAidDiscoveryDataFactory _wirelessDiscoveryDataFactory;
        private readonly IInstrumentConfigurationProvider _instrumentConfigurationProvider;
        /// <summary>
        /// When true, the scatternet workaround is never chosen, whatever the bond state or
        /// firmware version.
        /// </summary>
        private readonly bool IsZenrovioRemoteFittingProgrammer;

        /// <summary>
        /// Stores the dependencies as given and does no checks or work of its own.
        /// </summary>
        public WirelessAidDiscoveryInfoReader(IWirelessProgrammerModel programmerModel, Logger log, IWirelessAidDiscoveryDataFactory wirelessDiscoveryDataFactory, IInstrumentConfigurationProvider instrumentConfigurationProvider, bool isZenrovioRemoteFittingProgrammer)
        {
            _programmerModel = programmerModel;
            _log = log;
            _wirelessDiscoveryDataFactory = wirelessDiscoveryDataFactory;
            _instrumentConfigurationProvider = instrumentConfigurationProvider;
            IsZenrovioRemoteFittingProgrammer = isZenrovioRemoteFittingProgrammer;
        }

        /// <summary>
        /// Returns null if the link is down right after opening, and rethrows if building the data
        /// fails. Otherwise it returns the factory's data, including when the follow-up action is
        /// skipped or its scatternet step fails.
        /// </summary>
        public async Task<IWirelessAidDiscoveryData> GetWirelessAidDiscoveryInfoForDevice(IAdvertisementData adData, int sessionId)
        {
            IWirelessAidDiscoveryData createdDiscoveryData = null;
            // Read from the advertisement before connecting. It only triggers the extension if the
            // discovery data later yields a non-empty serial number.
            bool isCandidateForBondableWindowExtension = adData.GetIsCandidateForBondableWindowExtension();

            IBleProgrammableDevice advDevice = adData.AdvertisingDevice;
            // The programmer connection must be a BLE programmer connection, because its type is
            // read on the next line.
            var tempConnection = _programmerModel.ProgrammerConnection as IBleProgrammerConnection;
            bool isZenvaTec = tempConnection.ProgrammerType == PRINOZO.FCP.Programmers.ProgrammerType.ZenvaTec;

            // On a ZenvaTec programmer the discovery info lock is held until the method
            // returns, so no other discovery read on that programmer can overlap. Other programmer
            // types take no lock, and disposing the null value does nothing.
            using var ampOne = isZenvaTec
                ? await ((ZenvaTecProgrammerConnection)tempConnection).ReadDiscoveryInfoLock()
                    .ConfigureAwait(false)
                : null;

            _log.BleInfo("Connecting to " + advDevice.DeviceAddress);

            // Disposed only after the extension or workaround step below, so both steps reuse this
            // one connection rather than reconnecting.
            using (IBleDeviceConnection bleDeviceConnection = await TaskConnectToDevice.OpenBleConnectionAsync(advDevice).ConfigureAwait(false))
            {
                // The factory is not called on a dropped link. Leaving the block disposes both the
                // connection and any lock.
                if (!bleDeviceConnection.IsConnected())
                {
                    _log.BleWarn("BLE device " + advDevice.DeviceAddress + " dropped its connection or was closed before discovery information could be read with " + tempConnection.ProgrammerType +
                        ".");

                    return null;
                }

                bool inSentryModeScatternetWorkaroundCondition;

                try
                {
                    createdDiscoveryData = await _wirelessDiscoveryDataFactory.CreateDiscoveryDataAsync(bleDeviceConnection, adData, _instrumentConfigurationProvider, _log, sessionId).ConfigureAwait(false);

                    // Determine if this is a candidate genie that may have its scatternet state set to scanner. 
                    // This check uses a range of microcode values.
                    if (!IsZenrovioRemoteFittingProgrammer && !isZenvaTec)
                    {
                        // Needs an existing bond on a security-manager connection; other
                        // connection types give false through the ?. and == true. Firmware
                        // 20.1.4.17.3 falls inside the inclusive range and qualifies. 20.1.5.0.0
                        // and 20.1.4.1.9 do not.
                        inSentryModeScatternetWorkaroundCondition =
                            (bleDeviceConnection as IBleSecurityManagerDeviceConnection)?.BondExists == true
                            && createdDiscoveryData.FirmwareConfiguration != null
                            && createdDiscoveryData.FirmwareConfiguration >= FirmwareConfigurationVersion.Parse("20.1.4.2.0")
                            && createdDiscoveryData.FirmwareConfiguration <= FirmwareConfigurationVersion.Parse("20.1.4.255.255");
                    }
                    else
                    {
                        inSentryModeScatternetWorkaroundCondition = false;
                    }
                }
                catch (Exception e)
                {
                    // Rethrown unchanged after logging, so the caller sees the original exception
                    // and no discovery data.
                    _log.BleWarn("Caught " + e.Message + " attempting to create wireless discovery data for " + advDevice.DeviceAddress + ".");

                    throw;
                }

                // Takes precedence over the workaround: a device meeting both conditions only gets
                // its bondable window extended. A null result or an empty serial falls through to
                // the workaround check.
                if (isCandidateForBondableWindowExtension && !String.IsNullOrEmpty(createdDiscoveryData?.SerialNumber))
                {
                    _log.BleInfo("Preparing to extend the bondable window for " + advDevice.DeviceAddress + ", serial " + createdDiscoveryData.SerialNumber
                        + ", current extension count: " + adData.BondableWindowExtendedCount + ".");

                    // The minimal ProFit connection is built over the existing BLE link and
                    // disposed when this try block ends.
                    try
                    {
                        using IProFitDeviceConnection connection = await _programmerModel.CreateMinimalProFitWirelessConnectionAsync(tempConnection, bleDeviceConnection).ConfigureAwait(false);

                        // The null-conditional chain tolerates a missing command. A null command
                        // and IsSupported false are handled alike below.
                        var extendPairableModeCommand = connection.Protocol.AsPiccoloProtocol().Services.Programming.Device.RF.ExtendPairableModeV1;

                        if (extendPairableModeCommand?.IsSupported != true)
                        {
                            _log.BleWarn("Aid " + createdDiscoveryData.SerialNumber + " did not return an instance of " + nameof(PRINOZO.FCP.Protocols.Piccolo.Generated.IRfExtendPairableModeV1Command) + " from its protocol container.");
                            // An unsupported command is not an error. The discovery data is still
                            // returned, only without the extension.
                            return createdDiscoveryData;
                        }

                        await extendPairableModeCommand.ExtendPairableModeAsync().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        // Unlike the scatternet step, a failure here propagates, so the already
                        // built discovery data is not returned.
                        _log.BleError("Caught " + e.Message + " attempting to extend the bondable window for " + bleDeviceConnection.DeviceAddress + " serial " + createdDiscoveryData.SerialNumber + ".");

                        throw;
                    }   
                }
                else if (inSentryModeScatternetWorkaroundCondition)
                {
                    // Same connection under another name; nothing new is opened for the
                    // workaround.
                    IBleDeviceConnection workaroundConnection = bleDeviceConnection;

                    try
                    {
                        IScatternetEnabledGattCharacteristic scatternetCharacteristic = await workaroundConnection.GetGattCharacteristicAsync<IScatternetEnabledGattCharacteristic>().ConfigureAwait(false);

                        // A missing characteristic is turned into an exception. The catch below
                        // only logs it, so the method still returns the discovery data.
                        if (scatternetCharacteristic == null)
                        {
                            _log.BleError("Could not retrieve the scatternet enabled GATT characteristic from " + bleDeviceConnection.DeviceAddress + " (identity address if known: " + (bleDeviceConnection as IBleSecurityManagerDeviceConnection)?.DeviceIdentity?.IdentityAddress + ")");
                            throw new BLEDeviceCommunicationException("Could not retrieve the scatternet enabled GATT characteristic from " + bleDeviceConnection.DeviceAddress + " (identity address if known: " + (bleDeviceConnection as IBleSecurityManagerDeviceConnection)?.DeviceIdentity?.IdentityAddress + ")");
                        }

                        _log.BleInfo("Retrieved the scatternet enabled GATT characteristic from " + bleDeviceConnection.DeviceAddress + " (identity address if known: " + (bleDeviceConnection as IBleSecurityManagerDeviceConnection)?.DeviceIdentity?.IdentityAddress + ")");

                        // Set scatternet to 0 during connection to ensure we get encryption errors before reaching L2 layer
                        await scatternetCharacteristic.SetScatternetStateAsync(ScatternetState.Scanner).ConfigureAwait(false);
                        _log.BleInfo("Disabled scatternet on " + bleDeviceConnection.DeviceAddress + " (identity address if known: " + (bleDeviceConnection as IBleSecurityManagerDeviceConnection)?.DeviceIdentity?.IdentityAddress + ")");
                    }
                    catch (Exception e)
                    {
                        // Failures in this step are never rethrown. They are logged at warning
                        // level if the link is still up, and only at debug level once it has
                        // dropped.
                        if (await workaroundConnection.IsConnectedAsync().ConfigureAwait(false))
                        {
                            _log.BleWarn("Caught " + e.Message + " attempting to retrieve or modify the scatternet enabled characteristic on on " + bleDeviceConnection.DeviceAddress + " (identity address if known: " +
                                (bleDeviceConnection as IBleSecurityManagerDeviceConnection)?.DeviceIdentity?.IdentityAddress + ")", e);
                        }
                        else
                        {
                            _log.BleDebug("Caught " + e.Message + " during an attempt to retrieve or modify the scatternet enabled characteristic on " + bleDeviceConnection.DeviceAddress + " (identity address if known: " +
                                (bleDeviceConnection as IBleSecurityManagerDeviceConnection)?.DeviceIdentity?.IdentityAddress + ")");
                        }
                    }
                }
            }

            // Reached on every path not returning early, after the BLE connection and any lock
            // have been disposed by their using scopes.
            return createdDiscoveryData;
        }
    }
}
