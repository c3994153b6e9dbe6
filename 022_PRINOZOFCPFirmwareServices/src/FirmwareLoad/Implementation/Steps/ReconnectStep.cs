/*
 * Reconnects to a device after a firmware step has made it drop off, then rebuilds the protocol
 * session on the new connection. The target is the recorded main address, or the recovery address,
 * chosen when the step is built. Discovery and opening are retried every 500 ms under one 5-second
 * stopwatch. A wired link must also answer a short request before it counts as ready. The new
 * connection and a protocol instance made for it are then written into the shared data, for the
 * steps that run after this one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Protocols;
using static System.FormattableString;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Steps
{
    public class ReconnectStep : IFirmwareLoadStep
    {
        /// <summary>
        /// A single budget that covers discovery, opening and the wired readiness check together.
        /// It is not a separate limit for each phase.
        /// </summary>
        private const int _timeoutForConnectionInMilliseconds = 5000; // 5 seconds
        private readonly bool _useRecoveryAddress;
        private readonly TimeSpan _delayBetweenRetries = TimeSpan.FromMilliseconds(500);

        private readonly IDelayService _delayService;

        private readonly IFirmwareProtocolFactory _firmwareProtocolFactory;
        private readonly IIdentifyCommandFactory _identifyCommandFactory;

        /// <summary>
        /// This field is not assigned in the constructor; the attribute marks it to be filled from
        /// outside before the step runs.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public ReconnectStep(
            bool useRecoveryAddress,
            string description,
            IDelayService delayService = null,
            IFirmwareProtocolFactory firmwareProtocolFactory = null,
            IIdentifyCommandFactory identifyCommandFactoryOverride = null)
        {
            _useRecoveryAddress = useRecoveryAddress;
            Description = description ?? string.Empty;

            _delayService = delayService ?? DelayService.Common;
            _firmwareProtocolFactory = firmwareProtocolFactory ?? FirmwareProtocolFactory.Common;
            _identifyCommandFactory = identifyCommandFactoryOverride;
        }

        public FirmwareLoadAction Action => FirmwareLoadAction.Reconnect;
        public string Description { get; private set; }

        /// <summary>
        /// Both addresses must already be recorded in the shared data, even though only one of them
        /// is used. If either is missing, the step fails with InvalidOperationException before it
        /// tries to connect.
        /// </summary>
        public async Task ExecuteAsync(IFirmwareLoadSharedData sharedData)
        {
            if (!sharedData.MainDeviceAddress.HasValue)
            {
                throw new InvalidOperationException("Main address has not been recorded.");
            }

            if (!sharedData.RecoveryDeviceAddress.HasValue)
            {
                throw new InvalidOperationException("Recovery address has not been recorded.");
            }

            var deviceAddress = _useRecoveryAddress
                ? sharedData.RecoveryDeviceAddress.Value
                : sharedData.MainDeviceAddress.Value;

            var deviceConnection =
                await WaitForDevice(sharedData.ProgrammerConnection, deviceAddress, _timeoutForConnectionInMilliseconds)
                    .ConfigureAwait(false);

            ReplaceActiveConnection(sharedData, deviceConnection);
        }

        /// <summary>
        /// ActiveConnection is set first. If identifying the application id or creating the
        /// protocol throws, the shared data already points at the new connection while
        /// ActiveProtocolInstance still holds its earlier value. The protocol is created with a
        /// fixed characteristic UUID and without resetting services.
        /// </summary>
        private void ReplaceActiveConnection(IFirmwareLoadSharedData sharedData, IDeviceConnection connection)
        {
            _logger.Debug("Replacing active connection...");
            sharedData.ActiveConnection = connection;

            var appId = connection
                .IdentifyApplicationIdAsync(_logger, _identifyCommandFactory)
                .AwaitSynchronously();

            sharedData.ActiveProtocolInstance = _firmwareProtocolFactory
                .CreateProtocolAsync(
                    connection,
                    appId,
                    ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid,
                    resetPiccoloServices: false,
                    logger: _logger)
                .AwaitSynchronously();
        }

        /// <summary>
        /// Returns an open connection, or throws TimeoutException. The stopwatch starts once and is
        /// shared by both retry loops. For example, if discovery and opening take 4.9 s, the wired
        /// check gets one attempt and then has about 0.1 s left.
        /// </summary>
        private async Task<IDeviceConnection> WaitForDevice(IProgrammerConnection programmerConnection,
                                                            DeviceAddress connectionAddress,
                                                            int timeoutInMilliseconds)
        {
            Exception lastException = null;

            var stopwatch = Stopwatch.StartNew();
            var connectionEstablished = false;
            IDeviceConnection connection = null;

            IDeviceDiscoverySettings deviceDiscoverySettings = null;
            // Discovery settings are built only for BLE programmers, and they filter on the target
            // address. Other programmers get null settings and use their own discovery defaults.
            if (programmerConnection.ProgrammerType.IsBleProgrammer())
            {
                deviceDiscoverySettings = new BleDeviceDiscoverySettings(
                    discoveryDuration: TimeSpan.FromSeconds(2),
                    passiveDiscovery: false,
                    endOnFirstResult: false,
                    signalStrengthFilterThreshold: -62,
                    manufacturerSpecificAdvertisementDataCompanyId: null,
                    excludePreviouslyBondedDevicesFromCompanyIdFilter: false,
                    identifierFilterMode: BleIdentifierFilterOption.DiscoverWhitelistedDeviceAddresses,
                    onlyReportUniqueDevicesOnce: false,
                    deviceAddressFilterSet: new HashSet<DeviceAddress> { connectionAddress });
            }

            // The timeout is checked after each failed attempt, whether discovery returned null
            // or the open failed.
            while (!connectionEstablished)
            {
                _logger.Debug(
                    Invariant($"Attempting to discover device at address {connectionAddress}."));

                var device = await programmerConnection
                    .DiscoverDeviceAsync(connectionAddress, deviceDiscoverySettings)
                    .ConfigureAwait(false);

                if (device != null)
                {
                    // The address text is used only in log and timeout messages. For a wired
                    // device, it is the side derived from the address.
                    var addressString = device.IsWireless
                        ? connectionAddress.ToString("")
                        : WiredAddresses.GetWiredSide(connectionAddress).ToString();

                    try
                    {
                        _logger.Debug("Opening programmable device...");
                        connection = await device.OpenAsync().ConfigureAwait(false);
                        connectionEstablished = true;
                        lastException = null;
                    }
                    catch (Exception e)
                    {
                        lastException = e;
                        _logger.Error(
                            Invariant(
                                $"{nameof(ReconnectStep)}: Exception caught when trying to connect to {addressString}."),
                            e);

                        await _delayService.DelayAsync(_delayBetweenRetries).ConfigureAwait(false);
                    }

                    // The timeout is checked only after a failed open, so a slow open that
                    // succeeds is never cut short. A failed open pauses 500 ms before this check.
                    if (!connectionEstablished && stopwatch.ElapsedMilliseconds > timeoutInMilliseconds)
                    {
                        throw new TimeoutException(
                            Invariant(
                                $"Unable to establish connection to {addressString} within {timeoutInMilliseconds} milliseconds"));
                    }
                }
                else
                {
                    // If discovery returns at once every time, the 500 ms pause means about ten
                    // attempts fit before elapsed time passes 5000 ms and the timeout is thrown.
                    await _delayService.DelayAsync(_delayBetweenRetries).ConfigureAwait(false);

                    if (stopwatch.ElapsedMilliseconds > timeoutInMilliseconds)
                    {
                        throw new TimeoutException(
                            Invariant(
                                $"Unable to discover device at address {connectionAddress} within {timeoutInMilliseconds} milliseconds"));
                    }
                }
            }

            // Only a wired connection gets this readiness loop, and the cast to
            // IWiredDeviceConnection depends on that. A wireless connection is returned as soon as
            // it opens.
            if (!connection.IsWireless)
            {
                connectionEstablished = false;
                var wiredConnection = (IWiredDeviceConnection)connection;

                Side side = WiredAddresses.GetWiredSide(connection.DeviceAddress);

                while (!connectionEstablished)
                {
                    try
                    {
                        _logger.Debug(
                            "Attempting to get AppId for wired device...");

                        // Any reply counts as success, because the result is not inspected. Only
                        // an exception makes the loop retry.
                        await wiredConnection.SendAndReceiveAsync(new byte[] { 0x05 }, 2).ConfigureAwait(false);
                        connectionEstablished = true;
                        lastException = null;
                    }
                    catch (Exception e)
                    {
                        lastException = e;
                        _logger.Error(
                            Invariant(
                                $"{nameof(ReconnectStep)}: Exception caught when trying to get AppId for  {side}."),
                            e);

                        await _delayService.DelayAsync(_delayBetweenRetries).ConfigureAwait(false);
                    }

                    // If the 5-second stopwatch has already run out, a single failed attempt is
                    // enough to throw.
                    if (!connectionEstablished && stopwatch.ElapsedMilliseconds > timeoutInMilliseconds)
                    {
                        throw new TimeoutException(
                            Invariant(
                                $"Unable to finalize connection to {side} within {timeoutInMilliseconds} milliseconds"));
                    }
                }
            }

            return connection;
        }
    }
}
