// Stand-in for the NOAHlink Wireless 2 SDK (Nibelung2, not served): the programmer device (CPD) and its USB
// enumeration. The programmer is a device: only those plugged in to this stand-in (UsbPort.Plug) are enumerated.
// An opened programmer keeps its local address (static random only when both top bits are set, as the
// controller requires), its resolving list, LED patterns and HCI timeouts; it scans without a radio (nothing is
// reported) and its peers never answer (see Device.cs). Unplugging raises OnUSBDisconnect. Only called members.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nibelung2.Communication.Base;
using Nibelung2.Communication.Base.HCI;
using Nibelung2.CPD.Device;
using Nibelung2.CPD.Exceptions;
using Nibelung2.Domain;

namespace Nibelung2.CPD
{
    /// <summary>
    /// A programmer is opened by passing CPDevice.CreateAsync an entry from DeviceEnumerator whose
    /// serial is still plugged. After that, most calls first throw ObjectDisposedException once the
    /// programmer is disposed, then CPDException once its serial is unplugged. InitializeAsync must
    /// come before GetLocalBluetoothAddressAsync, which otherwise fails with
    /// InvalidOperationException. The resolving list and the scan session share one lock: while a
    /// session is open, a second start and any addition to the list throw HciCommandException, and
    /// StopScanningAsync ends the session's wait. Devices made by CreateBleDevice take the
    /// CreateConnection event timeout given to SetHciCommandTimeout, or 2 seconds, and the response
    /// timeout is not kept.
    /// </summary>
    public enum LedPattern
    {
        Off,
        Green,
        Red,
        Yellow,
        GreenInGreenOut,
        RedInRedOut,
        SolidBlinking,
        Alternating,
        SlowBlinking,
        FastBlinking,
        AttentionUsbRedBlueBlink,
    }

    public interface IDeviceInfo
    {
        string SerialNumber { get; }

        string DeviceTypeName { get; }

        Version FirmwareVersionNumber { get; }

        bool IsInvalid { get; }

        void Invalidate();
    }

    public interface ILedControl
    {
        Task SetLedsAsync(LedPattern pattern, CancellationToken cancellationToken = default);

        Task SetLedsAsync(LedPattern left, LedPattern right, CancellationToken cancellationToken = default);

        Task SetLedsOffAsync(CancellationToken cancellationToken = default);
    }

    public interface IEnumeratedDevice : IDisposable
    {
        Task<IDeviceInfo> DeviceInfoAsync(CancellationToken cancellationToken = default);
    }

    public class ScannedDeviceUpdateEventArgs : EventArgs
    {
        public ScannedDeviceUpdateEventArgs(IBleDevice bleDevice) { BleDevice = bleDevice; }

        public IBleDevice BleDevice { get; }
    }

    /// <summary>A scan session; it ends when scanning stops.</summary>
    public class ScanStatus
    {
        private readonly TaskCompletionSource<bool> _ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal void End() => _ended.TrySetResult(true);

        public Task WaitForScanAsync(CancellationToken cancellationToken = default) => _ended.Task.WaitAsync(cancellationToken);
    }

    public interface ICPDevice : IDisposable
    {
        event AsyncEventHandler<USBDisconnectEventArgs> OnUSBDisconnect;

        event AsyncEventHandler<ScannedDeviceUpdateEventArgs> OnScannedDevicesUpdates;

        ICollection<IBleDevice> ScannedDevices { get; }

        Task<IDeviceInfo> DeviceInfoAsync(CancellationToken cancellationToken = default);

        Task<ILedControl> GetLEDAsync(CancellationToken cancellationToken = default);

        void SetHciCommandTimeout(HciCommandType commandType, TimeSpan timeoutResponse, TimeSpan timeoutEvent);

        void SetInitiatorRandomAddressRolloverFrequency(TimeSpan frequency);

        Task InitializeAsync(AddressWithoutType staticRandomAddress, byte[] identityResolvingKey, CancellationToken cancellationToken = default);

        Task<Address> GetLocalBluetoothAddressAsync(CancellationToken cancellationToken = default);

        Task SetConnectionPolicyAsync(int highPriorityConnections, int lowPriorityConnections, float maxConnectionInterval, CancellationToken cancellationToken = default);

        Task InitializeCSSAsync(int slotPeriodUs, int numberOfSlots, int slotsPerConnection, int offset, CancellationToken cancellationToken = default);

        Task LeSetDefaultPhyAsync(LeAllPhys allPhys, LeTxPhys txPhys, LeRxPhys rxPhys, CancellationToken cancellationToken = default);

        Task ClearResolvingListAsync();

        Task AddToResolvingListAsync(DeviceIdentity deviceIdentity);

        Task RemoveFromResolvingListAsync(DeviceIdentity deviceIdentity);

        Task RemoveFromWhitelistAsync(Address address);

        Task<ScanStatus> StartScanningAsync(bool filterDuplicates, bool activeScan, TimeSpan timeout = default);

        Task StopScanningAsync();

        IBleDevice CreateBleDevice(Address address);

        IBleDevice CreateBleDevice(string address, BleAddressType addressType);
    }

    /// <summary>The USB port programmers are plugged in to.</summary>
    public static class UsbPort
    {
        private static readonly ConcurrentDictionary<string, Version> _plugged = new ConcurrentDictionary<string, Version>(StringComparer.OrdinalIgnoreCase);

        internal static event Action<string> Unplugged;

        public static void Plug(string serialNumber, Version firmwareVersion) => _plugged[serialNumber] = firmwareVersion;

        public static void Unplug(string serialNumber)
        {
            if (_plugged.TryRemove(serialNumber, out _))
            {
                Unplugged?.Invoke(serialNumber);
            }
        }

        internal static bool IsPlugged(string serialNumber) => _plugged.ContainsKey(serialNumber);

        internal static IEnumerable<KeyValuePair<string, Version>> Devices => _plugged.ToArray();
    }

    internal sealed class DeviceInfo : IDeviceInfo
    {
        public DeviceInfo(string serialNumber, Version firmwareVersion)
        {
            SerialNumber = serialNumber;
            FirmwareVersionNumber = firmwareVersion;
        }

        public string SerialNumber { get; }

        public string DeviceTypeName => "Noahlink Wireless 2";

        public Version FirmwareVersionNumber { get; }

        public bool IsInvalid { get; private set; }

        public void Invalidate() => IsInvalid = true;
    }

    internal sealed class EnumeratedDevice : IEnumeratedDevice
    {
        public EnumeratedDevice(string serialNumber, Version firmwareVersion)
        {
            Info = new DeviceInfo(serialNumber, firmwareVersion);
        }

        public DeviceInfo Info { get; }

        public Task<IDeviceInfo> DeviceInfoAsync(CancellationToken cancellationToken = default)
            => Task.FromResult<IDeviceInfo>(UsbPort.IsPlugged(Info.SerialNumber) ? Info : null);

        public void Dispose()
        {
        }
    }

    public sealed class DeviceEnumerator : IDisposable
    {
        public Task<IEnumerable<IEnumeratedDevice>> EnumerateDevicesAsync(CancellationToken cancellationToken = default)
            => EnumerateAllDevicesAsync(cancellationToken);

        public Task<IEnumerable<IEnumeratedDevice>> EnumerateAllDevicesAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult<IEnumerable<IEnumeratedDevice>>(
                UsbPort.Devices.Select(d => new EnumeratedDevice(d.Key, d.Value)).ToList());
        }

        public void Dispose()
        {
        }
    }

    public sealed class CPDevice : ICPDevice, ILedControl
    {
        private readonly DeviceInfo _info;
        private readonly List<DeviceIdentity> _resolvingList = new List<DeviceIdentity>();
        private readonly Dictionary<HciCommandType, TimeSpan> _eventTimeouts = new Dictionary<HciCommandType, TimeSpan>();
        private Address _localAddress;
        private ScanStatus _scan;
        private bool _disposed;

        private CPDevice(DeviceInfo info)
        {
            _info = info;
            UsbPort.Unplugged += OnUnplugged;
        }

        public event AsyncEventHandler<USBDisconnectEventArgs> OnUSBDisconnect;

        public event AsyncEventHandler<ScannedDeviceUpdateEventArgs> OnScannedDevicesUpdates;

        public ICollection<IBleDevice> ScannedDevices { get; } = new List<IBleDevice>();

        /// <summary>The patterns the two LEDs show.</summary>
        public LedPattern LeftLed { get; private set; }

        public LedPattern RightLed { get; private set; }

        public static Task<ICPDevice> CreateAsync(IEnumeratedDevice device)
        {
            var info = (device as EnumeratedDevice)?.Info ?? throw new ArgumentException("Not an enumerated programmer.", nameof(device));
            if (!UsbPort.IsPlugged(info.SerialNumber))
            {
                throw new CPDException($"Device {info.SerialNumber} is not connected.");
            }
            return Task.FromResult<ICPDevice>(new CPDevice(info));
        }

        public Task<IDeviceInfo> DeviceInfoAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfUnavailable();
            return Task.FromResult<IDeviceInfo>(_info);
        }

        public Task<ILedControl> GetLEDAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfUnavailable();
            return Task.FromResult<ILedControl>(this);
        }

        public void SetHciCommandTimeout(HciCommandType commandType, TimeSpan timeoutResponse, TimeSpan timeoutEvent)
            => _eventTimeouts[commandType] = timeoutEvent;

        public void SetInitiatorRandomAddressRolloverFrequency(TimeSpan frequency)
        {
        }

        public Task InitializeAsync(AddressWithoutType staticRandomAddress, byte[] identityResolvingKey, CancellationToken cancellationToken = default)
        {
            ThrowIfUnavailable();
            if (identityResolvingKey != null && identityResolvingKey.Length != 16)
            {
                throw new ArgumentException("An identity resolving key has 16 bytes.", nameof(identityResolvingKey));
            }
            var bytes = staticRandomAddress.ToByteArray();
            // A static random address has both most significant bits set; the controller keeps any other as random.
            _localAddress = new Address((bytes[0] & 0xC0) == 0xC0 ? AddressType.RandomStatic : AddressType.Random, bytes);
            return Task.CompletedTask;
        }

        public Task<Address> GetLocalBluetoothAddressAsync(CancellationToken cancellationToken = default)
        {
            ThrowIfUnavailable();
            return _localAddress != null
                ? Task.FromResult(_localAddress)
                : Task.FromException<Address>(new InvalidOperationException("The programmer is not initialized."));
        }

        public Task SetConnectionPolicyAsync(int highPriorityConnections, int lowPriorityConnections, float maxConnectionInterval, CancellationToken cancellationToken = default)
            => Available();

        public Task InitializeCSSAsync(int slotPeriodUs, int numberOfSlots, int slotsPerConnection, int offset, CancellationToken cancellationToken = default)
            => Available();

        public Task LeSetDefaultPhyAsync(LeAllPhys allPhys, LeTxPhys txPhys, LeRxPhys rxPhys, CancellationToken cancellationToken = default)
            => Available();

        public Task ClearResolvingListAsync()
        {
            ThrowIfUnavailable();
            lock (_resolvingList)
            {
                _resolvingList.ForEach(i => i.IsOnResolvingList = false);
                _resolvingList.Clear();
            }
            return Task.CompletedTask;
        }

        public Task AddToResolvingListAsync(DeviceIdentity deviceIdentity)
        {
            ThrowIfUnavailable();
            lock (_resolvingList)
            {
                if (_scan != null)
                {
                    throw new HciCommandException("Failed to add the device to the resolving list: HCI Command Disallowed(12)");
                }
                _resolvingList.RemoveAll(i => i.Address.Equals(deviceIdentity.Address));
                _resolvingList.Add(deviceIdentity);
                deviceIdentity.IsOnResolvingList = true;
            }
            return Task.CompletedTask;
        }

        public Task RemoveFromResolvingListAsync(DeviceIdentity deviceIdentity)
        {
            ThrowIfUnavailable();
            lock (_resolvingList)
            {
                _resolvingList.RemoveAll(i => i.Address.Equals(deviceIdentity.Address));
            }
            return Task.CompletedTask;
        }

        public Task RemoveFromWhitelistAsync(Address address) => Available();

        public Task<ScanStatus> StartScanningAsync(bool filterDuplicates, bool activeScan, TimeSpan timeout = default)
        {
            ThrowIfUnavailable();
            lock (_resolvingList)
            {
                if (_scan != null)
                {
                    throw new HciCommandException("Failed to start scanning: HCI Command Disallowed(12)");
                }
                // No radio: the session reports no advertisement until it is stopped.
                _scan = new ScanStatus();
                return Task.FromResult(_scan);
            }
        }

        public Task StopScanningAsync()
        {
            ThrowIfUnavailable();
            lock (_resolvingList)
            {
                _scan?.End();
                _scan = null;
            }
            return Task.CompletedTask;
        }

        public IBleDevice CreateBleDevice(Address address)
        {
            ThrowIfUnavailable();
            return new BleDevice(address, () => _eventTimeouts.TryGetValue(HciCommandType.CreateConnection, out var t) ? t : TimeSpan.FromSeconds(2));
        }

        public IBleDevice CreateBleDevice(string address, BleAddressType addressType)
            => CreateBleDevice(new Address(addressType switch
            {
                BleAddressType.Public => AddressType.Public,
                BleAddressType.PublicIdentity => AddressType.PublicIdentity,
                _ => AddressType.Random,
            }, new AddressWithoutType(address).ToByteArray()));

        public Task SetLedsAsync(LedPattern pattern, CancellationToken cancellationToken = default) => SetLedsAsync(pattern, pattern, cancellationToken);

        public Task SetLedsAsync(LedPattern left, LedPattern right, CancellationToken cancellationToken = default)
        {
            ThrowIfUnavailable();
            LeftLed = left;
            RightLed = right;
            return Task.CompletedTask;
        }

        public Task SetLedsOffAsync(CancellationToken cancellationToken = default) => SetLedsAsync(LedPattern.Off, LedPattern.Off, cancellationToken);

        public void Dispose()
        {
            _disposed = true;
            UsbPort.Unplugged -= OnUnplugged;
        }

        private void OnUnplugged(string serialNumber)
        {
            if (string.Equals(serialNumber, _info.SerialNumber, StringComparison.OrdinalIgnoreCase))
            {
                OnUSBDisconnect?.Invoke(this, new USBDisconnectEventArgs("Device removed"), CancellationToken.None);
            }
        }

        private Task Available()
        {
            ThrowIfUnavailable();
            return Task.CompletedTask;
        }

        private void ThrowIfUnavailable()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(CPDevice));
            }
            if (!UsbPort.IsPlugged(_info.SerialNumber))
            {
                throw new CPDException($"Device {_info.SerialNumber} is not connected.");
            }
        }
    }
}
