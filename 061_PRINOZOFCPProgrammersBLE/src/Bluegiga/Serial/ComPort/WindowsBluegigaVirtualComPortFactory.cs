/*
 * Finds Bluegiga dongles among the Windows virtual COM ports and creates configured VirtualComPort
 * wrappers for them. Enumeration goes through the Windows Configuration Manager. It lists present
 * devices of the COM port class and keeps those whose instance ID contains
 * BluegigaDeviceInstanceId. It then reads each one's friendly name and pulls the COM port name out
 * of it with a regex. Creation checks that the name is among the ports SerialPort reports, then
 * builds a SerialPort from the supplied or default configuration. The port is handed to
 * VirtualComPort unopened, so callers must still call Open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using Vanara.PInvoke;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.ComPort
{
    [SuppressMessage("ReSharper", "IdentifierTypo")]
    public class WindowsBluegigaVirtualComPortFactory : IBluegigaVirtualComPortFactory
    {
        public WindowsBluegigaVirtualComPortFactory(ICategorizedLogger logger)
        {
            // A null logger is replaced by a discarding logger, so later logging calls need no
            // null checks.
            _logger = logger ?? DiscardCategorizedLogger.Common;
        }

        public IComPortConfiguration DefaultConfiguration => DefaultComPortSettings.Value;

        public IReadOnlyCollection<string> GetPresentBluegigaVirtualComPortNames() 
        {
            var presentBluegigaComPortNames = new List<string>();

            try
            {
                // Configuration Manager keeps only devices of the class in
                // ComPortDeviceClassString that are currently present. The instance ID substring
                // match then ignores case.
                List<string> comPortDeviceIds = CfgMgr32.CM_Get_Device_ID_List(
                    CfgMgr32.CM_GETIDLIST.CM_GETIDLIST_FILTER_CLASS | CfgMgr32.CM_GETIDLIST.CM_GETIDLIST_FILTER_PRESENT,
                    ComPortDeviceClassString).Where(id => id.Contains(BluegigaDeviceInstanceId, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                if (comPortDeviceIds.Count == 0)
                {
                    _logger.Info("No device IDs matched the filters for present virtual COM ports.");
                    return new string[0];
                }

                // One unmanaged buffer is reused for every device's friendly name. The finally
                // block below frees it even when a call throws.
                var friendlyNameBuffer = Marshal.AllocHGlobal(ArbitraryFriendlyNameMaxStringLength);

                const int expectedDataBufferSizeInBytes = ArbitraryFriendlyNameMaxStringLength;

                try
                {
                    var requiredDataBufferSizeInBytes = (uint) expectedDataBufferSizeInBytes;

                    uint devInst = default;

                    foreach (var instanceId in comPortDeviceIds)
                    {
                        // CM_Get_DevNode_Property overwrites this ref argument with the size it
                        // actually used. Resetting it before each device keeps one device's short
                        // name from shrinking the buffer size passed for the next.
                        requiredDataBufferSizeInBytes = (uint) expectedDataBufferSizeInBytes;

                        var configurationManagerReturnValue = CfgMgr32.CM_Locate_DevNode(out devInst,
                            instanceId);

                        // A device that fails any step is logged and skipped, so one bad entry
                        // does not stop the scan.
                        if (configurationManagerReturnValue != CfgMgr32.CONFIGRET.CR_SUCCESS)
                        {
                            _logger.Info($"Could not retrieve a device instance handle for {instanceId}.");
                        }
                        else
                        {
                            var propertyType = default(CfgMgr32.DEVPROPTYPE);

                            configurationManagerReturnValue = CfgMgr32.CM_Get_DevNode_Property(devInst,
                                CfgMgr32.DEVPKEY_Device_FriendlyName,
                                out propertyType,
                                friendlyNameBuffer,
                                ref requiredDataBufferSizeInBytes);

                            // The length check rejects names too short for the regex. The shortest
                            // string the regex accepts, such as Bluegiga(COM1), has 14 characters.
                            if (configurationManagerReturnValue != CfgMgr32.CONFIGRET.CR_SUCCESS ||
                                propertyType != CfgMgr32.DEVPROPTYPE.DEVPROP_TYPE_STRING ||
                                requiredDataBufferSizeInBytes < MinimumRequiredLengthToPassRegex)
                            {
                                _logger.Info($"Could not retrieve the friendly name for device instance handle for {instanceId}.");
                            }
                            else
                            {
                                var friendlyNameValue = Marshal.PtrToStringUni(friendlyNameBuffer);

                                // The name must start with Bluegiga and end with the port in
                                // parentheses. For "Bluegiga Device (COM7)", the name group
                                // captures COM7, and that is what gets returned.
                                var match = Regex.Match(friendlyNameValue, BluegigaComPortNumberRegex);

                                if (!match.Success)
                                {
                                    _logger.Info($"Did not match the expected regex for the friendly name for device instance handle for {instanceId}.");
                                }
                                else
                                {
                                    var group = match.Groups[RegexCaptureGroupName];
                                    presentBluegigaComPortNames.Add(group.Value);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(friendlyNameBuffer);
                    friendlyNameBuffer = IntPtr.Zero;
                }

                return presentBluegigaComPortNames;
            }
            catch (Exception ex)
            {
                // The exception is logged together with the thread's last Win32 error and then
                // rethrown unchanged.
                var lastError = Kernel32.GetLastError();

                _logger.Error($"Caught unhandled exception {ex.Message} attempting to enumerate virtual COM ports to locate potential Bluegigas. GetLastError (may or may not be related): {lastError}.", ex);

                throw;
            }
        }

        public IVirtualComPort CreateBluegigaVirtualComPort(string portName, IComPortConfiguration optionalConfiguration = null)
        {
            portName.ThrowIfNullOrEmpty(nameof(portName));

            if (optionalConfiguration == null)
            {
                optionalConfiguration = DefaultConfiguration;
            }

            // First throws InvalidOperationException when no listed port has this name, compared
            // ignoring case. Its result is discarded, so the call serves only as an existence
            // check.
            SerialPort.GetPortNames().First(name => name.Equals(portName, StringComparison.OrdinalIgnoreCase));


            // The port is constructed but not opened. VirtualComPort.Open does the opening and
            // clears the buffers.
            var createdPort = new SerialPort(portName,
                optionalConfiguration.BaudRate,
                optionalConfiguration.Parity,
                optionalConfiguration.DataBits,
                optionalConfiguration.StopBits);

            try
            {
                createdPort.ReadBufferSize = optionalConfiguration.ReadBufferSize;
                createdPort.WriteBufferSize = optionalConfiguration.WriteBufferSize;

                createdPort.ReadTimeout = optionalConfiguration.ReadTimeoutInMilliseconds;
                createdPort.WriteTimeout = optionalConfiguration.WriteTimeoutInMilliseconds;

                if (optionalConfiguration.EnableRequestToSendClearToSend.HasValue)
                {
                    createdPort.RtsEnable = optionalConfiguration.EnableRequestToSendClearToSend.Value;
                }

                _logger.Info($"Creating new virtual COM port {portName}");

                // No logger is passed, so the VirtualComPort uses its own default logger rather
                // than this factory's.
                return new VirtualComPort(createdPort);
            }
            catch (Exception e)
            {
                _logger.Error($"Caught exception attempting to open port {portName}, {e.Message}", e);

                // If any setter throws, the SerialPort is disposed before the exception is
                // rethrown, and no wrapper is returned.
                createdPort.Dispose();

                throw;
            }
        }

        private const string ComPortDeviceClassString = "{4d36e978-e325-11ce-bfc1-08002be10318}";
        private const string BluegigaDeviceInstanceId = "VID_2458&PID_0001";

        private const string BluegigaComPortNumberRegex = "^Bluegiga.*\\((?<name>COM\\d+)\\)$";

        private const string RegexCaptureGroupName = "name";
        private const int MinimumRequiredLengthToPassRegex = 14;

        private const int ArbitraryFriendlyNameMaxStringLength = 512;

        private const int DefaultBaudRate = 250000;
        private const int DefaultReadBufferSize = 4096;
        private const int DefaultWriteBufferSize = 8192;

        /// <summary>
        /// -1 equals Timeout.Infinite, so by default reads and writes wait indefinitely.
        /// </summary>
        private const int DefaultReadWriteTimeout = -1;

        private const int DefaultDataBits = 8;

        private const Parity DefaultParity = Parity.None;
        private const StopBits DefaultStopBits = StopBits.One;

        private const bool EnableHardwareFlowControl = true;

        /// <summary>
        /// The true argument makes the Lazy thread-safe, so concurrent first reads of
        /// DefaultConfiguration build a single shared instance. That instance uses 250000 baud, a
        /// 4096-byte read buffer and an 8192-byte write buffer, 8 data bits, no parity, one stop
        /// bit, no timeouts and RTS enabled.
        /// </summary>
        private static Lazy<IComPortConfiguration> DefaultComPortSettings = new Lazy<IComPortConfiguration>(() => new ComPortConfiguration(DefaultBaudRate, DefaultReadBufferSize,
            DefaultWriteBufferSize,
            DefaultReadWriteTimeout, DefaultReadWriteTimeout,
            DefaultParity, DefaultDataBits,
            DefaultStopBits, EnableHardwareFlowControl), true);

        private readonly ICategorizedLogger _logger;
    }
}
