/*
 * Reopens a Bluetooth LE connection to the device on one side and returns it, or returns null when
 * no live connection results. With a NoahLinkWireless transceiver the device is found by its
 * connection address; with other transceivers it is found by its identity resolving key and the
 * default discovery settings. The device is then opened and, where possible, linked to the side in
 * the programmer's user interface. Any exception is held back until cleanup is done: a connection
 * that is missing or reports not connected is disposed first, and only then is the captured
 * exception rethrown.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.BLE;
using PRINOZO.FCP.Programmers.Connection;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskReconnectToWirelessDevice : TaskConnectToDeviceBase
    {
        /// <summary>
        /// Read only in the non-NoahLinkWireless discovery branch, where it decides whether the
        /// extra pause runs.
        /// </summary>
        private readonly bool _isFirstReconnectAttempt;

        public TaskReconnectToWirelessDevice(Side side, bool isFirstReconnectAttempt = false)
            : base(side)
        {
            _isFirstReconnectAttempt = isFirstReconnectAttempt;
        }

        public override bool IsWriteTask => false;

        protected override async Task<IDeviceConnection> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IProgrammerConnection programmerConnection = taskDataProvider.ProgrammerConnection;
            IDeviceModel deviceModel = taskDataProvider.GetDeviceModel(this.Side);
            IDeviceConnection? newConnection = null;
            Exception? newException = null;

            try
            {
                var connection = programmerConnection as BleProgrammerConnection;

                var wirelessDeviceModel = deviceModel as IWirelessDeviceModel;
                IBleProgrammableDevice? bleProgrammableDevice = null;
                // NoahLinkWireless discovery returns a general programmable device, which is cast
                // to the BLE interface; a device of another type throws here, and the catch below
                // captures the error.
                if (connection.BleTransceiverInformation.BLETransceiverType == BleTransceiverType.NoahLinkWireless)
                {
                    var programmableDevice = await connection.DiscoverDeviceAsync(deviceModel.LiveFittingInfo
                        .LiveDeviceIdentity.DeviceConnectionAddress, null, cancellationToken).ConfigureAwait(false);
                    bleProgrammableDevice = (IBleProgrammableDevice)programmableDevice;
                }
                else
                {
                    bleProgrammableDevice = await connection.DiscoverBleDeviceAsync(wirelessDeviceModel
                        .IdentityResolvingKey, connection
                        .DefaultBleDeviceDiscoverySettings, cancellationToken).ConfigureAwait(false);

                    // The 200 ms pause applies only on the first attempt and only for the
                    // Zenrovio2307 platform, after discovery and before opening.
                    if (this._isFirstReconnectAttempt && deviceModel.FirmwareConfigurationVersion?.FirmwarePlatform ==
                        FirmwarePlatform.Zenrovio2307)
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);
                    }
                }

                if (bleProgrammableDevice is not null)
                {
                    newConnection = await bleProgrammableDevice.OpenAsync().ConfigureAwait(false);

                    // The side association is tried only when the programmer connection exposes a
                    // user interface component; without one, the opened connection is returned
                    // unlinked.
                    IProgrammerUserInterface? userInterface = programmerConnection.GetComponent<IProgrammerUserInterface>();
                    if (userInterface != null)
                    {
                        await userInterface
                            .TryAddOrUpdateConnectionAssociationWithSideAsync(newConnection, this.Side, true).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                newException = e;
            }

            // A connection counts only if it was opened and IsConnectedAsync then reports true.
            // Otherwise it is disposed and the method returns null, so the caller never receives a
            // dead connection.
            bool connectionExists = newConnection != null;

            if (connectionExists)
            {
                connectionExists = await newConnection.IsConnectedAsync().ConfigureAwait(false);
            }

            if (!connectionExists)
            {
                newConnection?.Dispose();
                newConnection = null;
            }

            if (newException != null)
            {
                // ExceptionDispatchInfo rethrows the captured error with its original stack trace
                // instead of starting a new trace at this line.
                ExceptionDispatchInfo.Capture(newException).Throw();
            }

            return newConnection;
        }
    }
}
