/*
 * Opens a connection to one programmable device for a side and returns it as the task result, or
 * returns null. A BLE device is opened with its default connection parameters and, when a
 * programmer user interface exists, linked to the side. Any other device uses its plain OpenAsync.
 * The finally block makes sure only a live connection comes back: a BLE connection opened during
 * cancellation is disconnected, and any connection that is not connected is disposed.
 */
using ProFit.Framework.Communications.Interfaces;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskConnectToDevice : TaskConnectToDeviceBase
    {
        private readonly IProgrammableDevice _programmableDevice;

        public TaskConnectToDevice(Side side, IProgrammableDevice programmableDevice) : base(side)
        {
            _programmableDevice = programmableDevice;
        }

        protected override async Task<IDeviceConnection> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default)
        {
            var programmerUserInterface = taskDataProvider.ProgrammerConnection?.GetComponent<IProgrammerUserInterface>();
            IDeviceConnection deviceConnection = null;

            try
            {
                // Cancellation before opening returns null, which the base wrapper records as a
                // successful result.
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                if (_programmableDevice is PRINOZO.FCP.Programmers.Connection.IBleProgrammableDevice bleProgrammableDevice)
                {
                    deviceConnection = await OpenBleConnectionAsync(bleProgrammableDevice).ConfigureAwait(false);

                    // Without a programmer user interface the association step is skipped by
                    // awaiting a completed task.
                    await (programmerUserInterface?.TryAddOrUpdateConnectionAssociationWithSideAsync(deviceConnection, Side, true) ?? Task.CompletedTask).ConfigureAwait(false);
                }
                else
                {
                    deviceConnection = await _programmableDevice.OpenAsync().ConfigureAwait(false);
                }
            }
            finally
            {
                // This also runs when opening throws; deviceConnection is then null, nothing is
                // disposed, and the exception goes on to the wrapper.
                var isConnected = deviceConnection != null && await deviceConnection.IsConnectedAsync().ConfigureAwait(false);
                if (cancellationToken.IsCancellationRequested)
                {
                    // Only BLE connections are disconnected on cancellation; a non-BLE connection
                    // that is still connected is returned.
                    if (deviceConnection is IBleDeviceConnection bleDeviceConnection)
                    {
                        await bleDeviceConnection.DisconnectAsync().ConfigureAwait(false);
                        isConnected = false;
                    }
                }
                // Any connection that ended up not connected is disposed, and the task returns
                // null instead of a dead connection.
                if (!isConnected)
                {
                    deviceConnection?.Dispose();
                    deviceConnection = null;
                }
            }

            return deviceConnection;
        }

        /// <summary>
        /// Public and static, so other code can open a BLE device with its defaults without running
        /// this task.
        /// </summary>
        public static async Task<IBleDeviceConnection> OpenBleConnectionAsync(PRINOZO.FCP.Programmers.Connection.IBleProgrammableDevice bleProgrammableDevice)
        {
            return await bleProgrammableDevice.OpenAsync(
                bleProgrammableDevice.DefaultConnectionParameters.ConnectionInterval,
                bleProgrammableDevice.DefaultConnectionParameters.SupervisionTimeout,
                bleProgrammableDevice.DefaultConnectionParameters.Latency).ConfigureAwait(false);
        }

        public override bool IsWriteTask => false;
    }
}
