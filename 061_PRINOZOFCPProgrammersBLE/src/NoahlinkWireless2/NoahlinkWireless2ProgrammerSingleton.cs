/*
 * Wraps one USB-attached Bluetooth LE programmer, found by serial number, behind an open/close
 * lifecycle. CreateDeviceInstanceAsync only checks that the serial number enumerates and then
 * releases that probe device. OpenAsync later finds the device again, derives a static random
 * address and an identity resolving key from SHA-256 of the serial number (plus an optional IRK
 * override), initializes the radio and sets the LEDs. An async lock serializes open and close,
 * while Instance, DeviceInfo and LedControl each sit behind their own monitor. A USB disconnect
 * invalidates the device info, disposes the device and is passed on to subscribers.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Nibelung2.Communication.Base.HCI;
using Nibelung2.CPD;
using Nibelung2.CPD.Device;
using Nibelung2.Domain;
using Nito.AsyncEx;
using static PRINOZO.Common.Logging.ExtendCategorizedLogger;
using static PRINOZO.FCP.ProgrammerSDK.BLE.Framework.BLELogging;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    public sealed class NoahlinkWireless2ProgrammerSingleton : IDisposable, IBleLogger
    {
        /// <summary>
        /// Passed to SetConnectionPolicyAsync during open: two high-priority connections, none
        /// low-priority.
        /// </summary>
        private const int HighPriorityConnections = 2;
        private const int LowPriorityConnections = 0;

        private const float MaxConnectionInterval = 7.5f;

        /// <summary>
        /// Six slots of 1250 us span 7500 us per cycle; both values go to InitializeCSSAsync in
        /// OpenAsync.
        /// </summary>
        private const int SlotPeriodUs = 1250; // us
        private const int NumberOfSlots = 6;

        private readonly ICategorizedLogger _log;
        private readonly string _serialNumber;
        /// <summary>
        /// Async so that OpenAsync and CloseAsync can await device I/O while holding it; a second
        /// open or close waits until the first finishes.
        /// </summary>
        private readonly AsyncLock _openCloseLock = new AsyncLock();
        private readonly object _instanceLock = new object();
        private readonly object _ledControlLock = new object();
        private readonly object _deviceInfoLock = new object();

        /// <summary>
        /// Stays None until OpenAsync derives it from the serial number hash.
        /// </summary>
        private DeviceAddress _staticRandomDeviceAddress = DeviceAddress.None;

        ICPDevice _instance;
        IDeviceInfo _deviceInfo;
        ILedControl _ledControl;
        /// <summary>
        /// Empty when built from a serial number, until OpenAsync computes it from the serial
        /// number; the test constructor fills it straight away.
        /// </summary>
        byte[] _identityResolvingKey;
        public ICPDevice Instance
        {
            get
            {
                lock (_instanceLock) { return _instance; }
            }
            private set
            {
                lock (_instanceLock) { _instance = value; }
            }
        }

        public IDeviceInfo DeviceInfo
        {
            get
            {
                lock (_deviceInfoLock) { return _deviceInfo; }
            }
            private set
            {
                lock (_deviceInfoLock) { _deviceInfo = value; }
            }
        }

        public ILedControl LedControl
        {
            get
            {
                lock (_ledControlLock) { return _ledControl; }
            }
            private set
            {
                lock (_ledControlLock) { _ledControl = value; }
            }
        }

        public event EventHandler<USBDisconnectEventArgs> OnUSBDisconnect;

        /// <summary>
        /// Used as both the response and the event timeout for HCI CreateConnection, set before
        /// InitializeAsync.
        /// </summary>
        private static readonly TimeSpan _preferredModifiedLeExtendedCreateConnection = TimeSpan.FromSeconds(3.1);

        private NoahlinkWireless2ProgrammerSingleton(string serialNumber, ICategorizedLogger log)
        {
            _log = log.ThrowIfNull(nameof(log));
            _serialNumber = serialNumber;
        }
        /// <summary>
        /// Test path: the device is already open, so DeviceInfo must be non-null here or reading
        /// SerialNumber throws.
        /// </summary>
        private NoahlinkWireless2ProgrammerSingleton(ICPDevice noahlinkWirelessProgrammer, IDeviceInfo deviceInfo, ILedControl ledControl, IIdentityResolvingKeyCollection irk = null)
        {
            Instance = noahlinkWirelessProgrammer;
            DeviceInfo = deviceInfo;
            LedControl = ledControl;
            _serialNumber = DeviceInfo.SerialNumber;
            // Without an override the key is the fixed bytes 1 through 16 (0x01..0x10).
            _identityResolvingKey = irk?.ToArray() ?? Enumerable.Range(1, 16).Select(x => (byte)x).ToArray();
        }

        public byte[] GetIdentityResolvingKey()
        {
            return _identityResolvingKey;
        }

        public void Dispose()
        {
            DisposeInstance();
        }

        /// <summary>
        /// Returns null both when no device matches and when probing throws; the exception is
        /// logged, not rethrown.
        /// </summary>
        public static async Task<NoahlinkWireless2ProgrammerSingleton> CreateDeviceInstanceAsync(
            string serialNumber, ICategorizedLogger log)
        {
            log.ThrowIfNull(nameof(log));
            ICPDevice cpd = null;
            try
            {
                // Opened only to prove the device exists; the finally block disposes it, and
                // OpenAsync creates a fresh one.
                cpd = await CreateCPDeviceInstanceAsync(serialNumber).ConfigureAwait(false);
                if (cpd != null)
                {
                    return new NoahlinkWireless2ProgrammerSingleton(serialNumber, log);
                }
            }
            catch (Exception e)
            {
                LogString($"Exception creating programmer S/N {serialNumber}: {e}: {e.Message}. \n{e.StackTrace}", true);
            }
            finally
            {
                cpd?.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Only for unit testing purposes. Wraps a CPDevice that the caller provides.
        /// </summary>
        /// <param name="noahlinkWirelessProgrammer">The CPDevice to be wrapped for unit testing.</param>
        /// <returns>A new NoahlinkWireless2ProgrammerSingleton instance.</returns>
        /// <remarks>Synchronous methods are required by unit tests since the tests run as sync.</remarks>
        public static NoahlinkWireless2ProgrammerSingleton CreateDeviceInstance(ICPDevice noahlinkWirelessProgrammer, IIdentityResolvingKeyCollection irkOverride = null)
        {
            // Blocks on both async calls, so the caller's thread waits for device info and the LED
            // handle.
            return new NoahlinkWireless2ProgrammerSingleton(noahlinkWirelessProgrammer, noahlinkWirelessProgrammer.DeviceInfoAsync().AwaitSynchronously(),
                noahlinkWirelessProgrammer.GetLEDAsync().AwaitSynchronously(), irkOverride);
        }

        public bool IsOpen
        {
            get
            {
                try
                {
                    // Any exception, such as DeviceInfo being unset, is caught below and read as
                    // not open.
                    return Instance != null && !DeviceInfo.IsInvalid;
                }
                catch (Exception e)
                {
                    Log($"Caught an exception when checking for DeviceInfo.IsInvalid: {e}");
                    return false;
                }
            }
        }

        public async Task<bool> OpenAsync(CancellationToken cancellationToken = default, IIdentityResolvingKeyCollection programmerIrkOverride = null)
        {
            LogMethodCall();
            using (await _openCloseLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                if (Instance != null)
                {
                    Log("Programmer is already open.");
                    // A second open does no work; it reports whether the current device info is
                    // still valid, which a USB disconnect clears.
                    return !DeviceInfo.IsInvalid;
                }
                else
                {
                    try
                    {
                        Log($"Attempting open programmer procedure... IRK override value: {programmerIrkOverride?.ToHexString(" ")}");
                        Instance = await CreateCPDeviceInstanceAsync(_serialNumber).ConfigureAwait(false);
                        DeviceInfo = await Instance.DeviceInfoAsync(cancellationToken).ConfigureAwait(false);
                        using (var sha = SHA256.Create())
                        {
                            // With an override, the seed is the ASCII serial number followed by
                            // the override bytes; a non-null but empty override gives the same
                            // seed as none.
                            byte[] staticRandomAddressSeed = null;
                            if (programmerIrkOverride != null)
                            {
                                byte[] serialNumberBytes = Encoding.ASCII.GetBytes(_serialNumber);
                                byte[] irkBytes = programmerIrkOverride.AsArray();
                                int offset = 0;
                                var result = new byte[serialNumberBytes.Length + irkBytes.Length];
                                serialNumberBytes.AsSpan().CopyTo(result.AsSpan(offset, serialNumberBytes.Length));
                                offset += serialNumberBytes.Length;
                                irkBytes.AsSpan().CopyTo(result.AsSpan(offset, irkBytes.Length));
                                offset += irkBytes.Length;

                                staticRandomAddressSeed = result;
                            }
                            else
                            {
                                staticRandomAddressSeed = Encoding.ASCII.GetBytes(_serialNumber);
                            }
                            var hash = sha.ComputeHash(staticRandomAddressSeed);
                            // The first 6 of the 32 hash bytes become the address.
                            var staticRandomAddress = hash.Take(6).ToArray();
                            // For example, a first hash byte of 0x3A becomes 0x3A | 0xC0 = 0xFA.
                            staticRandomAddress[0] |= 0xC0; // Ensure that the 2 MSB are 1s (requirement of random static address)
                            _staticRandomDeviceAddress = new DeviceAddress(staticRandomAddress);
                            var addr = new AddressWithoutType(_staticRandomDeviceAddress.GetAddressBytes());

                            // When the device reports no serial number, the IRK stays as it was:
                            // null on the serial-number path.
                            if (!string.IsNullOrEmpty(DeviceInfo.SerialNumber))
                            {
                                using var sha256 = SHA256.Create();
                                byte[] valuesForHashing = null;
                                // Unlike the address seed above, this checks Count, so an empty
                                // override also falls back to the serial number alone.
                                if (programmerIrkOverride?.Count > 0)
                                {
                                    byte[] serialNumberBytes = Encoding.ASCII.GetBytes(DeviceInfo.SerialNumber);
                                    byte[] irkBytes = programmerIrkOverride.AsArray();
                                    int offset = 0;
                                    var result = new byte[serialNumberBytes.Length + irkBytes.Length];
                                    serialNumberBytes.AsSpan().CopyTo(result.AsSpan(offset, serialNumberBytes.Length));
                                    offset += serialNumberBytes.Length;
                                    irkBytes.AsSpan().CopyTo(result.AsSpan(offset, irkBytes.Length));
                                    offset += irkBytes.Length;

                                    valuesForHashing = result;
                                }
                                else
                                {
                                    valuesForHashing = Encoding.ASCII.GetBytes(DeviceInfo.SerialNumber);
                                }

                                var staticIRKHash = sha256.ComputeHash(valuesForHashing);
                                // Folds the 32-byte digest to 16 bytes by XOR of its two halves;
                                // for example, 0xA5 at index 0 and 0x0F at index 16 give 0xAA.
                                for (int i = 0; i < 16; i++)
                                {
                                    staticIRKHash[i] ^= staticIRKHash[i + 16];
                                }
                                _identityResolvingKey = staticIRKHash.Take(16).ToArray();
                            }

                            // Must come before InitializeAsync so the connection timeouts are in
                            // place once the controller is initialized.
                            Instance.SetHciCommandTimeout(HciCommandType.CreateConnection, timeoutResponse: _preferredModifiedLeExtendedCreateConnection, timeoutEvent: _preferredModifiedLeExtendedCreateConnection);
                            await Instance.InitializeAsync(addr, _identityResolvingKey, cancellationToken).ConfigureAwait(false);
                            var myAddress = await Instance.GetLocalBluetoothAddressAsync(cancellationToken).ConfigureAwait(false);
                            _log.Info(string.Format("Opening {0} with static random address: {1} and IRK: {2}", _serialNumber, _staticRandomDeviceAddress, _identityResolvingKey?.ToHexString(" ")));
                            // Checks that the controller really took the derived static random
                            // address rather than some other address type.
                            if (myAddress.AddressType != AddressType.RandomStatic)
                            {
                                throw new ProgrammerException(Log("Failed to set static random address."));
                            }
                            await Instance.SetConnectionPolicyAsync(HighPriorityConnections, LowPriorityConnections, MaxConnectionInterval, cancellationToken).ConfigureAwait(false);
                            // The 1250 us slot period and 6 slots match the constants above; the
                            // trailing 2 and 0 are passed as given.
                            await Instance.InitializeCSSAsync(SlotPeriodUs, NumberOfSlots, 2, 0, cancellationToken).ConfigureAwait(false);
                            await Instance.LeSetDefaultPhyAsync(LeAllPhys.TxAndRxPrefer, LeTxPhys.Le2M, LeRxPhys.Le2M).ConfigureAwait(false);

                            // CloseAsync later reads this field to switch the LEDs off.
                            _ledControl = await Instance.GetLEDAsync(cancellationToken).ConfigureAwait(false);
                            await _ledControl.SetLedsAsync(LedPattern.AttentionUsbRedBlueBlink, cancellationToken).ConfigureAwait(false);
                        }
                        // Subscribed only after every setup step succeeds; DisposeInstance
                        // unsubscribes before disposing.
                        Instance.OnUSBDisconnect += CPDevice_OnUSBDisconnect;
                        Instance.SetInitiatorRandomAddressRolloverFrequency(TimeSpan.FromDays(7));
                    }
                    catch (Exception ex)
                    {
                        Log(string.Format("Exception received while trying to open programmer: {0}", ex));
                        // Clears Instance so that the next OpenAsync starts again instead of
                        // taking the already-open path.
                        DisposeInstance();
                        throw;
                    }
                    // If a step above throws, Instance is disposed and cleared before the exception
                    // propagates, so a later open retries.
                    return IsOpen;
                }
            }
        }

        public async Task CloseAsync(CancellationToken cancellationToken = default)
        {
            LogMethodCall();
            using (await _openCloseLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                // Does nothing when the device was never opened or a USB disconnect has already
                // disposed it.
                if (Instance != null)
                {
                    try
                    {
                        // This fails if the device is already gone. The exception is then logged
                        // and the instance is still disposed in the catch block.
                        await _ledControl.SetLedsOffAsync(cancellationToken).ConfigureAwait(false);
                        DisposeInstance();
                    }
                    catch (Exception e)
                    {
                        Log($"Exception : {e}");
                        //Close can fail if programmer already unexpectedly closed
                        DisposeInstance();
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first enumerated device whose serial number matches case-insensitively; a
        /// device with no info has a null serial number and does not match a non-null one.
        /// </summary>
        private static async Task<ICPDevice> CreateCPDeviceInstanceAsync(string serialNumber, CancellationToken cancellationToken = default)
        {
            using var enumerator = new DeviceEnumerator();
            foreach (var device in await enumerator.EnumerateDevicesAsync(cancellationToken).ConfigureAwait(false))
            {
                if (string.Compare((await device.DeviceInfoAsync(cancellationToken).ConfigureAwait(false))?.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return await CPDevice.CreateAsync(device).ConfigureAwait(false);
                }
            }
            // Also reached when enumeration finds no devices at all.
            throw new ProgrammerNotRespondingException("Device S/N:" + serialNumber + " not found.");
        }

        private Task CPDevice_OnUSBDisconnect(object sender, USBDisconnectEventArgs args, CancellationToken cancellationToken)
        {
            Log($"OnUSBDisconnect reason: {args.Reason}");
            // Marks the info invalid first, so OpenAsync and IsOpen report the device as closed
            // even while disposal runs.
            DeviceInfo.Invalidate();
            
            try
            {
                DisposeInstance();
            }
            catch (Exception e)
            {
                Log($"Exception while disposing of CPDevice: {e}");
            }
            
            // Raised after cleanup, so handlers see Instance already null.
            OnUSBDisconnect?.Invoke(sender, args);
            return Task.CompletedTask;
        }

        private void DisposeInstance()
        {
            // Monitor locks are reentrant, so the Instance property's own lock on _instanceLock
            // does not deadlock inside this block.
            lock (_instanceLock)
            {
                if (Instance != null)
                {
                    // Unsubscribing first stops a late disconnect event from reaching this object
                    // after disposal.
                    Instance.OnUSBDisconnect -= CPDevice_OnUSBDisconnect;
                    Instance.Dispose();
                    Instance = null;
                }
            }
        }


        /// <summary>
        /// Returns the formatted text so that callers can reuse it, for example as an exception
        /// message in OpenAsync.
        /// </summary>
        public string Log(string log, [System.Runtime.CompilerServices.CallerMemberName] string method = "")
        {
            return LogString(GetType().Name + "." + method + " : " + log, true);
        }
    }
}
