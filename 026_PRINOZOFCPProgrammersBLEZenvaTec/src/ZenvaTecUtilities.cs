/*
 * Turns callback-style BLE operations into awaitable tasks: service, characteristic and descriptor
 * discovery, reading a value, writing with response, and switching notifications. Each method
 * subscribes a local handler to the matching event, starts the operation, then awaits a
 * TaskCompletionSource that the handler completes under a time limit. An event carrying an Error
 * is logged and turned into a ProgrammerException; any other matching event completes the task
 * with true. The finally block removes the handler whether the wait succeeds, fails or times out,
 * so repeated calls do not pile up subscriptions.
 */
using Telriria.Programmer;
using Telriria.Programmer.Events;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;

namespace PRINOZO.FCP.Programmers.BLE.ZenvaTec;

internal static class ZenvaTecUtilities
{
    #region Class fields

    /// <summary>
    /// Shared, mutable wait limit of 10 seconds used by every method here; only
    /// SetCharacteristicNotificationStateAsync lets a caller pass a different limit per call.
    /// </summary>
    internal static TimeSpan _defaultTimeOut = TimeSpan.FromSeconds(10);

    #endregion

    #region Class methods

    public static async Task DiscoverPeripheralServicesAsync(IBLEPeripheral peripheral, params UUID[] uuids)
    {
        // RunContinuationsAsynchronously keeps the awaiting code from running inline on whatever
        // thread raises the BLE event when the handler calls TrySetResult or TrySetException.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribing before DiscoverServices is called means an update raised during or right
        // after that call cannot be missed.
        peripheral.OnPeripheralServicesUpdatedEvent += _handler;

        try
        {
            await peripheral.DiscoverServices(uuids).ConfigureAwait(false);
            // Awaiting DiscoverServices only starts the request; the real outcome arrives through
            // the event, so the method finishes only once the handler completes tcs or the wait
            // limit runs out.
            await tcs.Task.WithTimeout(_defaultTimeOut).ConfigureAwait(false);
            return;
        }
        finally
        {
            peripheral.OnPeripheralServicesUpdatedEvent -= _handler;
        }

        // The handler does not check which services were updated, so the first update event ends
        // the wait. TrySet is used so a later event after completion is ignored instead of
        // throwing.
        void _handler(object? sender, BLEPeripheralErrorEventArgs e)
        {
            if (e.Error != null)
            {
                BLELogging.LogString($"Error: {e.Error}, {e.InternalErrorCode}, {e.InternalErrorMessage}", true);
                tcs.TrySetException(
                    new ProgrammerException(
                        $"Generated an error while discovering _services of peripheral {peripheral.UUID}: {e.Error}"));
                return;
            }

            tcs.TrySetResult(true);
        }
    }

    /// <summary>
    /// Same subscribe, start, wait, unsubscribe sequence as service discovery, applied to one
    /// service's characteristics.
    /// </summary>
    public static async Task DiscoverServiceCharacteristicsAsync(IBLEService service, params UUID[] uuids)
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        service.OnServiceCharacteristicsUpdatedEvent += _handler;

        try
        {
            await service.DiscoverCharacteristics(uuids).ConfigureAwait(false);
            await tcs.Task.WithTimeout(_defaultTimeOut).ConfigureAwait(false);
            return;
        }
        finally
        {
            service.OnServiceCharacteristicsUpdatedEvent -= _handler;
        }

        void _handler(object? sender, BLEPeripheralErrorEventArgs e)
        {
            if (e.Error != null)
            {
                BLELogging.LogString($"Error: {e.Error}, {e.InternalErrorCode}, {e.InternalErrorMessage}", true);
                tcs.TrySetException(
                    new ProgrammerException(
                        $"Generated an error while discovering characteristics of service {service.ID}: {e.Error}"));
                return;
            }

            tcs.TrySetResult(true);
        }
    }

    /// <summary>
    /// Unlike the other methods, this one also takes a cancellation token, so a caller can abandon
    /// descriptor discovery before the wait limit runs out.
    /// </summary>
    public static async Task DiscoverCharacteristicDescriptorsAsync(IBLECharacteristic characteristic,
        CancellationToken cancellationToken)
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        characteristic.OnCharacteristicDescriptorUpdatedEvent += _handler;

        try
        {
            await characteristic.DiscoverDescriptors().ConfigureAwait(false);
            // The token and the default wait limit are passed together, so whichever comes first
            // ends the wait.
            await tcs.Task.WithTimeout(cancellationToken, _defaultTimeOut).ConfigureAwait(false);
            return;
        }
        finally
        {
            characteristic.OnCharacteristicDescriptorUpdatedEvent -= _handler;
        }

        void _handler(object? sender, BLEPeripheralErrorEventArgs e)
        {
            if (e.Error != null)
            {
                BLELogging.LogString($"Error: {e.Error}, {e.InternalErrorCode}, {e.InternalErrorMessage}", true);
                tcs.TrySetException(
                    new ProgrammerException(
                        $"Generated an error while discovering descriptors of characteristic {characteristic.ID}: {e.Error}"));
                return;
            }

            tcs.TrySetResult(true);
        }
    }

    /// <summary>
    /// The handler only signals that a value event arrived; the bytes come from
    /// characteristic.Value after the wait completes.
    /// </summary>
    public static async Task<byte[]> ReadCharacteristicValueAsync(IBLECharacteristic characteristic)
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        characteristic.OnCharacteristicValueChangedEvent += _handler;

        try
        {
            await characteristic.ReadValue().ConfigureAwait(false);
            await tcs.Task.WithTimeout(_defaultTimeOut).ConfigureAwait(false);
            // Any value-changed event ends the wait, since IsWriteResponse is not checked here, so
            // the value returned is whatever the characteristic holds at that moment.
            return characteristic.Value;
        }
        finally
        {
            characteristic.OnCharacteristicValueChangedEvent -= _handler;
        }

        void _handler(object? sender, BLECharacteristicValueChangedEventArgs e)
        {
            if (e.Error != null)
            {
                BLELogging.LogString($"Error: {e.Error}, {e.InternalErrorCode}, {e.InternalErrorMessage}", true);
                tcs.TrySetException(
                    new ProgrammerException(
                        $"Generated an error while reading value of Characteristic {characteristic.ID}: {e.Error}"));
                return;
            }

            tcs.TrySetResult(true);
        }
    }

    public static async Task WriteCharacteristicValueWithResponseAsync(IBLECharacteristic characteristic, byte[] data)
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        characteristic.OnCharacteristicValueChangedEvent += _handler;

        try
        {
            await characteristic.WriteValue(data, true).ConfigureAwait(false);
            await tcs.Task.WithTimeout(_defaultTimeOut).ConfigureAwait(false);
            return;
        }
        finally
        {
            characteristic.OnCharacteristicValueChangedEvent -= _handler;
        }

        void _handler(object? sender, BLECharacteristicValueChangedEventArgs e)
        {
            // Value-changed events that are not write responses, such as incoming notifications,
            // are skipped so that only the write acknowledgement ends the wait.
            if (!e.IsWriteResponse) return;

            if (e.Error != null)
            {
                BLELogging.LogString($"Error: {e.Error}, {e.InternalErrorCode}, {e.InternalErrorMessage}", true);
                tcs.TrySetException(
                    new ProgrammerException(
                        $"Generated an error while waiting for write response from characteristic {characteristic.ID}: {e.Error}"));
                return;
            }

            tcs.TrySetResult(true);
        }
    }

    public static async Task SetCharacteristicNotificationStateAsync(IBLECharacteristic characteristic, bool notify,
        TimeSpan? timeout = null)
    {
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        characteristic.OnCharacteristicNotificationStateChangedEvent += _handler;

        try
        {
            await characteristic.SetNotifyValue(notify).ConfigureAwait(false);
            // A null timeout falls back to the 10-second default; passing
            // TimeSpan.FromSeconds(30), for example, waits up to 30 seconds for the notification
            // state event.
            await tcs.Task.WithTimeout(timeout ?? _defaultTimeOut).ConfigureAwait(false);
            return;
        }
        finally
        {
            characteristic.OnCharacteristicNotificationStateChangedEvent -= _handler;
        }

        void _handler(object? sender, BLEPeripheralErrorEventArgs e)
        {
            if (e.Error != null)
            {
                BLELogging.LogString($"Error: {e.Error}, {e.InternalErrorCode}, {e.InternalErrorMessage}", true);
                tcs.TrySetException(
                    new ProgrammerException(
                        $"Generated an error while setting notify value of Characteristic {characteristic.ID}: {e.Error}"));
                return;
            }

            tcs.TrySetResult(true);
        }
    }

    #endregion
}
