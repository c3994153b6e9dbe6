/*
 * Sends a reinit of all memories to the device on one side, but only when the device reports the
 * reinit command as supported; otherwise the task does nothing. Before sending, it subscribes to
 * instrument connection status changes. For extended BLE connections other than the Windows
 * Bluetooth one, it also re-applies the current connection interval together with fixed values for
 * the other parameters. After sending, a wired connection is disposed at once; for other
 * connections the task, when asked to, waits up to 15 seconds for a status change. The finally
 * block removes the subscription whatever the outcome.
 */
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using Nito.AsyncEx;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    /// <summary>
    /// class to reinit earbud.
    /// If waitForDisconnect is true, this task will wait until a disconnection happens or it times out
    /// </summary>
    public class TaskReinitialize : CommunicationsTask
    {
        public TaskReinitialize(Side side, bool waitForDisconnect) : base(side)
        {
            // Created unset and never reset, so each task instance waits for at most one status
            // change.
            _disconnectedOkEvent = new AsyncManualResetEvent(false);
            _waitForDisconnect = waitForDisconnect;
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider,
            CancellationToken cancellationToken)
        {
            IPiccoloProtocolServices piccoloProtocolServices = taskDataProvider.GetPiccoloProtocolServices(this.Side);
            if (piccoloProtocolServices.Programming.Device.System.ReinitV1.IsSupported)
            {
                _instrumentConnectionStatusProvider = taskDataProvider.GetInstrumentConnectionStatus(Side);
                _instrumentConnectionStatusProvider.InstrumentConnectionStatusChanged += InstrumentConnectionStatusProvider_InstrumentConnectionStatusChanged;
                try
                {
                    var connection = taskDataProvider.GetProFitDeviceConnection(this.Side);

                    // Update connection parameters for extended devices to allow the reinit command to be sent promptly
                    var bleConnection = connection?.InnerConnection as IExtendedBleDeviceConnection;
                    if (bleConnection is not null and not WindowsBluetoothAidConnection)
                    {
                        IBleConnectionParameters connectionParameters  = bleConnection.GetCurrentConnectionParameters();

                        await bleConnection.UpdateConnectionParametersAsync(connectionParameters.ConnectionInterval, 500, 0).ConfigureAwait(false);
                    }

                    await piccoloProtocolServices.Programming.Device.System.ReinitV1.ReinitAsync(ReinitTargetMemoriesV1.AllMemories).ConfigureAwait(false);
                    bool wirelessDisconnectionRequired = false;
                    // A wired connection is ended directly by disposing it here, so the flag makes
                    // the task skip the wait below even when _waitForDisconnect is true.
                    if (connection is ProFitWiredConnection wiredConnection)
                    {
                        wiredConnection.Dispose();
                        wirelessDisconnectionRequired = true;
                    }

                    if (_waitForDisconnect && !wirelessDisconnectionRequired)
                    {
                        // Finishes as soon as the handler sets the event; if no status change
                        // arrives, the 15-second timeout ends the wait.
                        await _disconnectedOkEvent.WaitAsync().WithTimeout(TimeSpan.FromSeconds(15)).ConfigureAwait(false);
                    }
                }
                finally
                {
                    _instrumentConnectionStatusProvider.InstrumentConnectionStatusChanged -=
                        InstrumentConnectionStatusProvider_InstrumentConnectionStatusChanged;
                }
            }
        }

        private readonly AsyncManualResetEvent _disconnectedOkEvent;
        private readonly bool _waitForDisconnect;
        /// <summary>
        /// Set only when reinit is supported; both the finally block and the handler use it to
        /// detach the handler.
        /// </summary>
        private IInstrumentConnectionStatusProvider _instrumentConnectionStatusProvider;

        private void InstrumentConnectionStatusProvider_InstrumentConnectionStatusChanged(object sender,
            InstrumentConnectionStatusEventArgs e)
        {
            // Runs on any status change, not only a disconnect. The handler first detaches itself
            // so later notifications do not reach it, then sets the event to release the wait.
            _instrumentConnectionStatusProvider.InstrumentConnectionStatusChanged -=
                InstrumentConnectionStatusProvider_InstrumentConnectionStatusChanged;
            _disconnectedOkEvent.Set();
        }

        public override bool IsWriteTask => false;
    }
}
