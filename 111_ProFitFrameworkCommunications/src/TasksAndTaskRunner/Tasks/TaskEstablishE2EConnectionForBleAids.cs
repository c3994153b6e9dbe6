/*
 * Checks the other side's RF status, then waits for the hearing aids to report a BLE end-to-end
 * connection, and stores any failure in Exception instead of throwing it. Both device models get
 * their handlers attached before a process-wide lock is taken, so a connected or disconnected
 * event that arrives while waiting for the lock is still recorded. The status query runs first and
 * ends the task early if the other side already reports a connection. The wait then ends on the
 * connected event, on timeout, on disconnect or on caller cancellation. The handlers are detached
 * in the finally block.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Parameters;
using ProFit.Framework.Communications.Interfaces;
using Nito.AsyncEx;
using ProFit.Framework.Components;
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareControl;
using ProFit.Framework.Utils;
using PRINOZO.FCP.Protocols.Piccolo;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
  public class TaskEstablishE2EConnectionForBleAids : CommunicationsTask
  {
    private readonly Side _otherSide;
    /// <summary>
    /// Created in the constructor, so the timeout starts counting when the task is built, not when
    /// it runs.
    /// </summary>
    private readonly CancellationTokenSource _timeoutCancellationSource;
    /// <summary>
    /// Cancelled by CancelSynchronizationDueToDisconnect when either side leaves the connected
    /// state; its state later decides which error is reported.
    /// </summary>
    private readonly CancellationTokenSource _disconnectCancellationSource;
    /// <summary>
    /// Starts unset; a Set before WaitAsync is kept, so a connected notification that arrives
    /// during the status checks still lets the wait finish at once.
    /// </summary>
    private readonly AsyncAutoResetEvent _bleE2EConnectedEvent;
    private readonly IGattCharacteristicFactory _gattCharacteristicFactoryOverride;
    /// <summary>
    /// Static, so only one instance of this task in the process can be inside the check-and-wait
    /// section at any time.
    /// </summary>
    private static readonly SemaphoreSlim _scatternetSynchronizationLock = new(1);
    private Pair<IWirelessDeviceModel> _deviceModels;

    public TaskEstablishE2EConnectionForBleAids(Side side, int timeout, IGattCharacteristicFactory gattCharacteristicFactoryOverride = null)
      : base(side)
    {
      _otherSide = side.GetOtherSide();
      // The timeout is in whole seconds; for example, 30 gives a token that cancels 30 seconds
      // after construction.
      _timeoutCancellationSource = new CancellationTokenSource(new TimeSpan(0, 0, timeout));
      _disconnectCancellationSource = new CancellationTokenSource();
      _bleE2EConnectedEvent = new AsyncAutoResetEvent(false);
      _gattCharacteristicFactoryOverride = gattCharacteristicFactoryOverride;
    }

    public override bool IsWriteTask => true;

    protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
    {
      _deviceModels = new Pair<IWirelessDeviceModel>((IWirelessDeviceModel)taskDataProvider.GetDeviceModel(Side.Left), (IWirelessDeviceModel)taskDataProvider.GetDeviceModel(Side.Right));

      // Subscribing before the lock lets events that fire during the lock wait still set the event
      // or the disconnect source.
      _deviceModels.ForEachSide((d, _) =>
      {
        d.InstrumentConnectionStatusProvider.InstrumentConnectionStatusChanged += CancelSynchronizationDueToDisconnect;
        d.EventNotificationEventProvider.BleE2eConnectedState += BleE2EConnectedStateHandler;
      });

      using (await _scatternetSynchronizationLock.LockAsync(cancellationToken).ConfigureAwait(false))
      {
        try
        {
          var otherEndProgramming = taskDataProvider.GetPiccoloProtocol(_otherSide).Services.Programming;

          try
          {
            // Uses the timeout token only, so a disconnect does not cut this query short.
            var response = await taskDataProvider.GetPiccoloProtocol(_otherSide).GetComponent<IPiccoloCommandProcessor>().ExecuteCommandAsync(otherEndProgramming.Device.RF.GetStatusV1b.CreateCommand(), _timeoutCancellationSource.Token);
            if (response.BleE2eConnected)
            {
              Exception = new TimeoutException("Unable to establish BLE E2E connection. The other side is already connected.");
              return;
            }
          }
          catch (Exception ex)
          {
            // Any failure of the first status query is stored rather than thrown; the outer
            // finally still detaches the handlers.
            Exception = ex;
            return;
          }

          // Wait for the BLE E2E connection
          using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _timeoutCancellationSource.Token, _disconnectCancellationSource.Token))
          {
            // A second status check made inside the linked source; it runs without a token, so
            // only the command processor can end it.
            var spotCheckResponse = await taskDataProvider.GetPiccoloProtocol(_otherSide).GetComponent<IPiccoloCommandProcessor>().ExecuteCommandAsync(otherEndProgramming.Device.RF.GetStatusV1b.CreateCommand(), CancellationToken.None);
            if (spotCheckResponse.BleE2eConnected)
            {
              Exception = new TimeoutException("Unable to establish BLE E2E connection. The other side is already connected.");
              return;
            }

            // The linked token ends the wait on caller cancellation, timeout or disconnect,
            // whichever comes first.
            await _bleE2EConnectedEvent.WaitAsync(cts.Token).ConfigureAwait(false);

            // If the connected event and a disconnect race, the wait can return normally; this
            // turns that case into the disconnect error.
            if (_disconnectCancellationSource.IsCancellationRequested)
              throw new OperationCanceledException(_disconnectCancellationSource.Token);
          }
        }
        catch (OperationCanceledException ex)
        {
          // Timeout is checked first, so when both sources have fired the timeout message wins.
          // Both are reported as TimeoutException; a plain caller cancellation is rethrown.
          if (_timeoutCancellationSource.IsCancellationRequested)
            Exception = new TimeoutException("Unable to establish E2E connection for BLE aids due to timeout.", ex);
          else if (_disconnectCancellationSource.IsCancellationRequested)
            Exception = new TimeoutException("Unable to establish E2E connection for BLE aids because one side or both sides disconnected.", ex);
          else
            throw;
        }
        finally
        {
          _deviceModels.ForEachSide((d, _) =>
          {
            d.EventNotificationEventProvider.BleE2eConnectedState -= BleE2EConnectedStateHandler;
            d.InstrumentConnectionStatusProvider.InstrumentConnectionStatusChanged -= CancelSynchronizationDueToDisconnect;
          });
        }
      }
    }

    /// <summary>
    /// Any status change that is not connected, on either side, cancels the wait.
    /// </summary>
    private void CancelSynchronizationDueToDisconnect(object sender, InstrumentConnectionStatusEventArgs e)
    {
      if (!e.NewStatus.IsConnected())
      {
        _disconnectCancellationSource.Cancel();
      }
    }

    /// <summary>
    /// Only a true value releases the wait; false notifications are ignored.
    /// </summary>
    private void BleE2EConnectedStateHandler(object sender, bool e)
    {
      if(e)
        _bleE2EConnectedEvent.Set();
    }

    public override bool CheckForDisconnection(ICommunicationsTaskDataProvider taskDataProvider)
    {
      // True only after this task stored an Exception and either this side or the other is in
      // live-disconnected mode; IsWriteTask is always true here.
      return IsWriteTask && Exception != null && (_deviceModels[Side].CheckIsInLiveDisconnectedModeBasedOnConnectionStatus() || _deviceModels[_otherSide].CheckIsInLiveDisconnectedModeBasedOnConnectionStatus());
    }
  }
}
