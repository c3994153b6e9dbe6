/*
 * Fetches the hearing aid info payload in one of two ways: a plain read of the characteristic, or
 * writing a trigger byte and assembling the reply from notifications. With legacy support on, the
 * characteristic's properties choose the path, and any write capability selects notifications.
 * With legacy support off, the plain read is used. Both paths expect the first byte to give the
 * payload length and return only the bytes after it. The notification path shares _tcs and
 * _aidResponse with the event handler, so it runs under an async lock and attaches the handler for
 * one exchange only.
 */
using PRINOZO.Common.Extensions.System;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class HearingAidInfoGattCharacteristic : IHearingAidInfoGattCharacteristic
    {
        public HearingAidInfoGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        public Uuid CharacteristicUuid => ZenrovioBleUuids.HearingAidInfoCharacteristicUuid;

        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        public Task<byte[]> GetRawWirelessDiscoveryDataAsync(bool supportLegacyAids = true)
            => GetRawWirelessDiscoveryDataAsync(CancellationToken.None, supportLegacyAids);

        public async Task<byte[]> GetRawWirelessDiscoveryDataAsync(CancellationToken cancellationToken, bool supportLegacyAids = true)
        {
            byte[]? data = null;
            bool usingNotifications = false;

            // For backwards compatibility with legacy aids; they only have read characteristics, no notify.
            if (supportLegacyAids)
            {
                CharacteristicProperties? characteristicProperties = await _bluetoothGattAccess.GetCharacteristicPropertiesAsync(CharacteristicUuid, ServiceUuid).ConfigureAwait(false);
                if (characteristicProperties == null)
                {
                    throw new InvalidOperationException($"Failed to read the characteristic properties of {CharacteristicUuid} on device.");
                }

                usingNotifications = characteristicProperties.Value.HasFlag(CharacteristicProperties.Write) || characteristicProperties.Value.HasFlag(CharacteristicProperties.WriteWithoutResponse);
            }

            if (!usingNotifications)
            {
                data = await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);

                // The length prefix must match the remaining byte count exactly. For example, [3,
                // a, b, c] passes and returns [a, b, c], while [2, a, b, c] throws. An empty read
                // fails at data[0] with IndexOutOfRangeException.
                if (data.Length - 1 != data[0])
                {
                    throw new FormatException($"The aid's HA_Info characteristic returned more bytes than expected.");
                }

                return data.Skip(1).Take(data[0]).ToArray();
            }

            // Subscribing is done outside the lock; only the exchange below is serialized.
            await _bluetoothGattAccess.SubscribeToCharacteristicNotificationsAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);

            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    // Resetting both per call means partial data from an earlier exchange is never
                    // reused. RunContinuationsAsynchronously keeps the awaiting code from running
                    // inline on the thread that raises CharacteristicChanged inside SetResult.
                    _tcs = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
                    _aidResponse = null;

                    // The handler is attached before the trigger write so that a reply arriving
                    // right after the write is not missed.
                    _bluetoothGattAccess.CharacteristicChanged += OnAnyCharacteristicChanged;

                    await _bluetoothGattAccess.WriteToCharacteristicAsync(ServiceUuid, CharacteristicUuid, new byte[] { 1 }, false).ConfigureAwait(false);

                    TimeSpan defaultTimeout = TimeSpan.FromSeconds(10);
                    // Waits at most ten seconds or until the caller's token is cancelled; the
                    // handler's SetResult or SetException completes this task.
                    data = await _tcs.Task.WithTimeout(cancellationToken, defaultTimeout).ConfigureAwait(false);
                    return data;
                }
                finally
                {
                    _bluetoothGattAccess.CharacteristicChanged -= OnAnyCharacteristicChanged;
                }
            }
        }

        /// <summary>
        /// Notifications for other characteristics are ignored. In the first matching notification,
        /// byte 0 gives the expected length and the rest is payload; later notifications are
        /// appended whole. For example, [5, a, b] followed by [c, d, e] completes with [a, b, c, d,
        /// e]. Any exception, including the overflow check, is passed to the waiting caller rather
        /// than thrown back to the event source.
        /// </summary>
        private void OnAnyCharacteristicChanged(object? sender, CharacteristicChangedEventArgs e)
        {
            if (e.CharacteristicUuid == CharacteristicUuid)
            {
                try
                {
                    if (_aidResponse == null)
                    {
                        // First byte should be the number of expected bytes.
                        int expectedByteCount = e.Data[0];
                        _aidResponse = new AidResponse(expectedByteCount);
                        _aidResponse.Data.AddRange(e.Data.Skip(1));
                    }
                    else
                    {
                        _aidResponse.Data.AddRange(e.Data);
                    }

                    if (_aidResponse.HasAllExpectedDataBeenReceived())
                    {
                        _tcs.SetResult(_aidResponse.Data.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    _tcs.SetException(ex);
                }
            }
        }

        private readonly IBluetoothGattAccess _bluetoothGattAccess;
        private readonly AsyncLock _lock = new AsyncLock();

        private TaskCompletionSource<byte[]>? _tcs;
        private AidResponse? _aidResponse;

        /// <summary>
        /// Accumulates notification payload until the byte count announced in the first
        /// notification is reached; receiving more than that raises FormatException.
        /// </summary>
        private class AidResponse
        {
            public AidResponse(int expectedByteCount)
            {
                ExpectedByteCount = expectedByteCount;
                Data = new List<byte>(expectedByteCount);
            }

            public int ExpectedByteCount { get; }

            public List<byte> Data { get; }

            public bool HasAllExpectedDataBeenReceived()
            {
                if (Data.Count > ExpectedByteCount)
                {
                    // Sanity check. This should never happen.
                    throw new FormatException($"The aid's HA_Info characteristic returned more bytes than expected.");
                }

                return Data.Count == ExpectedByteCount;
            }
        }
    }
}
