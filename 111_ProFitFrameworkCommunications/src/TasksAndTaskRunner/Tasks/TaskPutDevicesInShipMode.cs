/*
 * Puts both paired devices into ship mode over BLE, retrying per side and collecting the devices
 * it could not confirm. Each side carries a tuple of device, connected flag and unknown flag. In
 * every attempt both sides run in parallel: a pending side is opened, sent PowerOffV1 with true,
 * and awaited until its connection drops. The loop stops when attempts run out or no side has
 * either flag set.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskPutDevicesInShipMode : CommunicationsTask
    {
        private const int DefaultConnectAttempts = 3;
        private const int DefaultMaxSecondsToWaitForBleDisconnect = 15;
        private readonly IReadOnlyPair<IProgrammableDevice> _programmableDevices;
        private readonly IProgrammerConnection _programmerConnection;
        private readonly IProgrammerModel _programmerModel;
        private readonly int _maxAttempts;
        private readonly int _maxMillisecondsToWaitForBleDisconnect;
        /// <summary>
        /// Filled only at the end of execution with devices still marked connected or unknown. It
        /// is public and never cleared, so running the task again adds to it.
        /// </summary>
        public List<IProgrammableDevice> FailedDevices = new List<IProgrammableDevice>(2);

        public TaskPutDevicesInShipMode(IReadOnlyPair<IProgrammableDevice> programmableDevices, IProgrammerModel programmerModel, int maxNumberOfAttempts = DefaultConnectAttempts, int maxSecondsToWaitForBleDisconnect = DefaultMaxSecondsToWaitForBleDisconnect)
            : base(Side.Left)
        {
            _programmableDevices = programmableDevices.ThrowIfNull(nameof(programmableDevices));
            _programmerModel = programmerModel.ThrowIfNull(nameof(programmerModel));
            _programmerConnection = programmerModel.ProgrammerConnection.ThrowIfNull(nameof(programmerModel));
            _maxAttempts = maxNumberOfAttempts.ThrowIfOutOfBounds(nameof(maxNumberOfAttempts), 1, 255);
            // Seconds become milliseconds before the check, so 15 gives 15000 and a negative value
            // throws. Attempts must lie between 1 and 255.
            _maxMillisecondsToWaitForBleDisconnect = (maxSecondsToWaitForBleDisconnect * 1000).ThrowIfOutOfBounds(nameof(maxSecondsToWaitForBleDisconnect), 0, int.MaxValue);
        }

        public override bool IsWriteTask => false;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            // BLE devices start with both flags set; non-BLE devices start as (false, false) and
            // are never contacted nor reported as failed.
            IReadOnlyPair<(IProgrammableDevice programmableDevice, bool connected, bool unknown)> deviceConnected = _programmableDevices.Convert(x => (programmableDevice: x, connected: x is IBleProgrammableDevice, unknown: x is IBleProgrammableDevice));

            // Example with 3 attempts: the left open fails once and then succeeds, while the right
            // succeeds at once. The loop runs twice and ends with both sides clear.
            for (int attemptNumber = _maxAttempts; attemptNumber > 0 && deviceConnected.Either((x, _) => x.connected || x.unknown); --attemptNumber)
            {
                deviceConnected = await deviceConnected.ConvertInParallelAsync(async (deviceAndResultsTuple, side) =>
                {
                    var thisDeviceConnected = deviceAndResultsTuple;
                    IProgrammableDevice programmableDevice = thisDeviceConnected.programmableDevice;
                    bool connected = thisDeviceConnected.connected;
                    bool unknown = thisDeviceConnected.unknown;

                    // Sides already resolved keep (false, false) and are not contacted again.
                    if (programmableDevice is not IBleProgrammableDevice bleDevice || (!connected && !unknown))
                    {
                        return (programmableDevice, false, false);
                    }

                    // Declared outside the try so the catch can tell whether the failure came
                    // before or after the device opened. An open failure returns (connected true,
                    // unknown false), a later one (false, true); both keep the side pending for
                    // the next attempt.
                    bool localConnected = true;
                    try
                    {
                        localConnected = false;
                        using IDeviceConnection deviceConnection = await bleDevice.OpenAsync().ConfigureAwait(false);

                        localConnected = true;
                        using IProFitDeviceConnection proFitDeviceConnection = await _programmerModel.CreateMinimalProFitWirelessConnectionAsync(_programmerConnection, deviceConnection.AsBleDeviceConnection()).ConfigureAwait(false);

                        //Set an event to determine if we got a graceful disconnect.
                        AsyncManualResetEvent disconnectedOkEvent = new(false);
                        // Subscribed before the power-off command so a drop during the command
                        // still sets the event, which then stays set.
                        proFitDeviceConnection.ConnectionDropped += (sender, args) =>
                        {
                            disconnectedOkEvent.Set();
                        };

                        if (proFitDeviceConnection.Protocol is IPiccoloProtocol protocol)
                        {
                            ISysPowerOffV1Command command = protocol.Services.Programming.Device.System.PowerOffV1;
                            // An unsupported command clears both flags, so the device is neither
                            // retried nor listed in FailedDevices.
                            if (!command.IsSupported)
                            {
                                _log.Debug($"SysPowerOffV1 command is not supported on device {programmableDevice}. Cannot set to Ship mode.");
                                return (programmableDevice, false, false);
                            }

                            await command.PowerOffAsync(true).ConfigureAwait(false);

                            //Determine if the device is properly processing the ship mode command. Sometimes, the device may overheat
                            //and not power down. Wait for a clean signal, or timeout with failure.
                            await disconnectedOkEvent.WaitAsync(cancellationToken).WithTimeout(cancellationToken, TimeSpan.FromMilliseconds(_maxMillisecondsToWaitForBleDisconnect)).ConfigureAwait(false);
                        }

                        // Also reached when the protocol is not Piccolo; nothing is sent, and the
                        // side still counts as done. The using declarations dispose both
                        // connections on every exit.
                        return (programmableDevice, false, false);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from opening, connecting, sending or waiting for the drop
                        // ends up here and is only logged at debug level.
                        _log.Debug($"Caught {ex.Message} attempting to connect to side {side} or to put the device into Ship mode.");
                        return (programmableDevice, !localConnected, localConnected);
                    }
                });
            }

            //If any devices were not successfully disconnected from, add them to the output FailedDevices list.
            deviceConnected.ForEachSide((result, side) =>
            {
                if (result.connected || result.unknown)
                {
                    FailedDevices.Add(result.programmableDevice);
                }
            });
        }
    }
}
