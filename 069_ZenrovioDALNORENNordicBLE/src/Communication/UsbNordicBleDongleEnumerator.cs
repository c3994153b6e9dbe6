/*
 * Finds Nordic BLE dongles on Windows by matching the USB vendor and product IDs in device
 * interface paths. It also opens a dongle over a virtual serial port using a reset-then-connect
 * sequence. Dependencies are resolved once from the given service provider or the shared one.
 * Enumeration runs synchronously through the configuration manager and SetupAPI and returns an
 * already completed task. Opening builds a fixed serial config and gets a port and a dongle from
 * factories. It opens the dongle for enumeration, resets it once, then opens the working
 * connection, retrying up to OpenRetryCount passes. On failure the dongle is disposed and the last
 * exception is rethrown.
 */
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.Central;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using Microsoft.Extensions.DependencyInjection;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Vanara.PInvoke;
using static Vanara.PInvoke.SetupAPI;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using static Vanara.PInvoke.CfgMgr32;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices.ComTypes;

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
    public class UsbNordicBleDongleEnumerator : INordicBLEDongleEnumerator, ILogConsumer
    {
        readonly IServiceProvider _serviceProvider;
        readonly IVirtualCOMPortFactory _comFactory;
        readonly INordicByteLayerCommsFactory _vcpFactory;
        readonly INordicBLEDongleFactory _dongleFactory;
        /// <summary>
        /// A single static lock guards both retry settings, so they are shared by every instance in
        /// the process.
        /// </summary>
        static readonly object _configLock = new object();
        /// <summary>
        /// The number of passes through the open loop in ConstructAndOpenNordicBLEDongle. It is
        /// read once per open call.
        /// </summary>
        static int _openRetryCount = 2;
        public static int OpenRetryCount
        {
            get
            {
                lock (_configLock)
                {
                    return _openRetryCount;
                }
            }
            set
            {
                lock (_configLock)
                {
                    _openRetryCount = value;
                }
            }
        }

        /// <summary>
        /// Seconds. The enumeration open and the fallback connection use Max(value, 0.5), and the
        /// first connection attempt uses Min(value + 1, 3). With the default of 2 these waits are 2
        /// s, 3 s and 2 s.
        /// </summary>
        static int _openMaxwaitInSeconds = 2;
        public static int OpenMaxWaitInSeconds
        {
            get
            {
                lock (_configLock)
                {
                    return _openMaxwaitInSeconds;
                }
            }
            set
            {
                lock (_configLock)
                {
                    _openMaxwaitInSeconds = value;
                }
            }
        }

        public ILogger Log { get; protected set; }
        readonly static Guid NordicUsbDeviceInterfaceGuid = new Guid("{1537D7DA-D9BE-4441-8AF5-EAC78C1279F4}");
        /// <summary>
        /// The device interface class passed to SetupDiGetClassDevs and
        /// SetupDiEnumDeviceInterfaces. Every present interface of this class is listed, then
        /// filtered by the IDs below.
        /// </summary>
        readonly Guid UsbDeviceDeviceInterfaceClass = new Guid("{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
        //A GUID that signifies the WinUSB driver that the windows driver for our Nordic Device uses.
        readonly Guid WinUsbClassGuidObjectRealUsb = new Guid("{88bae032-5a81-49f0-bc3d-a4ff138216d6}");
        /// <summary>
        /// String form passed to CM_Get_Device_ID_List as the class filter.
        /// </summary>
        const string WinUsbClassGuid = "{88bae032-5a81-49f0-bc3d-a4ff138216d6}";
        static readonly string FTDIVendorId = "0403";
        static readonly string FTDIProductId = "6001";
        static readonly string FTDIPlatform = "FT2J8J87A";
        //A vendor ID that should be unique to the Nordic Dongle.
        const string NordicVid = "VID_CAFE";
        //A product ID that should be unique to the Nordic Dongle.
        const string NordicPid = "PID_4010";

        List<string> _knownNordicBLECOMPorts = new List<string>();
        private readonly AsyncLock _enumerateLock = new AsyncLock();

        const int ArbitraryFriendlyNameMaxStringLength = 512;

        /// <summary>
        /// A null provider falls back to the shared provider, which is built on first use.
        /// GetService returns null for an unregistered factory, and that null is stored as is.
        /// </summary>
        public UsbNordicBleDongleEnumerator(IServiceProvider provider = null)
        {
            _serviceProvider = provider ?? NordicBLEInstanceProvider.CurrentServiceProvider;
            Log = _serviceProvider.GetService<ILoggerFactory>().CreateLogger("NordicBLE");
            _comFactory = _serviceProvider.GetService<IVirtualCOMPortFactory>();
            _vcpFactory = _serviceProvider.GetService<INordicByteLayerCommsFactory>();
            _dongleFactory = _serviceProvider.GetService<INordicBLEDongleFactory>();
        }

        public Task<IReadOnlyList<IBLEDeviceInformation>> EnumerateDongles()
        {
            return EnumerateDongles(CancellationToken.None);
        }

        /// <summary>
        /// All work happens synchronously on the calling thread, and the list is wrapped in a
        /// completed task.
        /// </summary>
        public Task<IReadOnlyList<IBLEDeviceInformation>> EnumerateDongles(CancellationToken token)
        {
            //Create a list to hold the port names we receive that match our product ID and Vendor ID. These two IDs uniquely identify a nordic device communication line.
            List<string> portsFound = new List<string>();
            //Create a list to hold the friendly names of the found ports.
            List<string> friendlyNamesOfFoundPorts = new List<string>();
            //Convert our WinUSB Device Interface String of "{88bae032-5a81-49f0-bc3d-a4ff138216d6}" to a usable format.
            Guid winUsbToEnumerate = new Guid(WinUsbClassGuid);
            var comparisonResult = winUsbToEnumerate.CompareTo(GUID_DEVCLASS_USB);
            // Lists present device IDs of the WinUSB class whose ID contains "VID_CAFE&PID_4010"
            // (case-sensitive). Its count only presizes deviceInformation; the returned entries
            // come from the SetupAPI pass below.
            portsFound = CM_Get_Device_ID_List(CM_GETIDLIST.CM_GETIDLIST_FILTER_PRESENT | CM_GETIDLIST.CM_GETIDLIST_FILTER_CLASS, WinUsbClassGuid).Where(x => x.Contains(NordicVid + "&" + NordicPid)).ToList();
            List<IBLEDeviceInformation> deviceInformation;
            // The device info set is released when the using block ends, which is after the result
            // list is fully built.
            using (var deviceInfoSet = SetupDiGetClassDevs(in UsbDeviceDeviceInterfaceClass, null, Vanara.PInvoke.HWND.NULL, DIGCF.DIGCF_DEVICEINTERFACE | DIGCF.DIGCF_PRESENT))
            {
                var devices = SetupDiEnumDeviceInterfaces(deviceInfoSet, UsbDeviceDeviceInterfaceClass).ToList();
                deviceInformation = new List<IBLEDeviceInformation>(portsFound.Count);
                foreach (var _device in devices)
                {
                    var device = _device;
                    // The path match ignores case, so a path containing "vid_cafe&pid_4010"
                    // qualifies. Each matching interface path becomes one BLEDeviceInformation.
                    if (SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref device, out var deviceInterfacePath, out var devInfoData) &&
                       deviceInterfacePath.IndexOf($"{NordicVid}&{NordicPid}", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        deviceInformation.Add(
                                new BLEDeviceInformation(deviceInterfacePath));
                    }
                }
                return Task.FromResult((IReadOnlyList<IBLEDeviceInformation>)deviceInformation);
            }
        }

        public Task<INordicBLEDongle> ConstructAndOpenNordicBLEDongle(string portName, ISecurityManagerParams securitySettings = null)
        {
            return ConstructAndOpenNordicBLEDongle(portName, securitySettings, CancellationToken.None);
        }

        public async Task<INordicBLEDongle> ConstructAndOpenNordicBLEDongle(
            string portName, 
            ISecurityManagerParams securitySettings = null, 
            CancellationToken token = default)
        {
            // Fixed link settings: 1,000,000 baud, 8 data bits, no parity, one stop bit, RTS on,
            // an infinite read timeout (-1) and an 8192-byte read buffer. A null port name throws
            // ArgumentNullException before any factory is called.
            ISerialPortConfigBuilder curDongleConfig = new SerialPortConfigBuilder();
            curDongleConfig.SetBaudRate(1000000);
            curDongleConfig.SetDataBits(8);
            curDongleConfig.SetStopBit(StopBits.One);
            curDongleConfig.SetParity(Parity.None);
            curDongleConfig.SetEnableRTS(true);
            curDongleConfig.SetReadTimeout(-1);
            curDongleConfig.SetReadBufferSize(8192);
            curDongleConfig.SetPortName(portName ?? throw new ArgumentNullException(nameof(portName)));

            // Obtained outside the try block, so a failure here propagates before any dongle
            // exists to dispose.
            IInterfaceToProgrammer curPort = _comFactory.GetVirtualCOMPort(curDongleConfig.ReturnConfig());

            INordicBLEDongle curDongle = null;
            try
            {
                Log.LogInformation($"Attempting to open dongle on port {curPort}");

                curDongle = _dongleFactory.GetNordicBLEDongle(curPort, null, securitySettings);

                Log.LogInformation($"Opened dongle port {curPort}, attempting to reset it.");

                // The reset stage runs only until it succeeds once. Later passes go straight to
                // OpenConnection.
                int retryCount = OpenRetryCount;
                bool opened = false;
                bool wasReset = false;
                ExceptionDispatchInfo finalCaughtException = null;
                while (retryCount-- > 0)
                {
                    try
                    {
                        // wasReset stays false if the enumeration open or the reset throws, so the
                        // next pass repeats both.
                        if (!wasReset)
                        {
                            await curDongle.OpenForEnumerationAsync(TimeSpan.FromSeconds(Math.Max(OpenMaxWaitInSeconds, .5)), token).ConfigureAwait(false);

                            await curDongle.ResetDongle(true).ConfigureAwait(false);
                            wasReset = true;
                        }
                        try
                        {
                            // Example with OpenRetryCount 2: each pass allows two OpenConnection
                            // calls, the second after a 250 ms pause. That gives up to four
                            // attempts before giving up.
                            await curDongle.OpenConnection(TimeSpan.FromSeconds(Math.Min(OpenMaxWaitInSeconds + 1, 3)), token).ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            Log.LogDebug($"Caught {e.Message} attempting to open {portName} after a reboot, sleeping and trying again. This may be normal.");
                            finalCaughtException = ExceptionDispatchInfo.Capture(e);
                            // The pause takes no token, so cancellation is not observed until the
                            // next OpenConnection call.
                            await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(false);
                            // If this retry also throws, the outer catch records the exception and
                            // the loop starts its next pass.
                            await curDongle.OpenConnection(TimeSpan.FromSeconds(Math.Max(OpenMaxWaitInSeconds, .5)), token).ConfigureAwait(false);
                        }
                        opened = true;
                        break;
                    }
                    catch (Exception e)
                    {
                        Log.LogDebug($"Caught {e.Message} attempting to open {portName} after a reboot, sleeping and trying again. This may be normal.");
                        finalCaughtException = ExceptionDispatchInfo.Capture(e);
                    }
                }
                // ExceptionDispatchInfo rethrows the last failure with its original stack trace.
                // That throw lands in the catch below, which disposes the dongle.
                if (!opened)
                {
                    Log.LogError("Could not open dongle. Last caught exception: " + finalCaughtException.SourceException.Message + ".");
                    finalCaughtException.Throw();
                }
            }
            catch (Exception e)
            {
                // Covers factory, reset, connection and rethrow failures alike. The partly opened
                // dongle is disposed before the exception continues to the caller.
                Log.LogWarning($"Caught exception {e.Message} attempting to open dongle on port {curPort}");
                //Clean up.
                if (curDongle != null)
                {
                    await curDongle.DisposeAsync().ConfigureAwait(false);
                }
                throw;
            }
            return curDongle;
        }

        /// <summary>
        /// A SafeHANDLE that takes ownership of a raw handle and closes it with Kernel32
        /// CloseHandle when released. GetPointer returns the raw value.
        /// </summary>
        class DeviceHandle : SafeHANDLE
        {
            public DeviceHandle(IntPtr handle)
            {
                this.handle = handle;
            }
            protected override bool InternalReleaseHandle() => Vanara.PInvoke.Kernel32.CloseHandle(handle);
            protected override void Dispose(bool disposing)
            {
                base.DangerousRelease();
                base.Dispose(disposing);
            }
            public IntPtr GetPointer() => handle;
        }
    }
}
