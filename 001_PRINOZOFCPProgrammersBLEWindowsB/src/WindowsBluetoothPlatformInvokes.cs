/*
 * Walks the Windows device tree through the Configuration Manager API to find Bluetooth adapters
 * that are present, started and have a working LE enumeration child, and opens BluetoothAdapter
 * objects with a time limit and a capability check. GetConnectedAndFunctioningBluetoothAdapters
 * lists present devices of the Bluetooth class and parses a VID/PID and an id from each device ID.
 * It then checks the description, the problem code, the child list and the BthLEEnum service
 * before adding an AdapterIdentifiers entry, and all its property reads share one unmanaged
 * buffer. GetAdapterFromIdAsync bounds FromIdAsync to three seconds and rejects adapters that lack
 * the required LE roles. GetWmiDeviceIdIfDeviceIsAvailable looks up a full device ID through WMI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using Windows.Devices.Bluetooth;
using Windows.Foundation.Metadata;
using Vanara.Extensions;
using Vanara.PInvoke;
using static Vanara.PInvoke.CfgMgr32;
using static Vanara.PInvoke.SetupAPI;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth
{
    [SupportedOSPlatform("windows10.0.16299.0")]
    internal partial class WindowsBluetoothPlatformInvokes
    {
      /// <summary>
      /// The property is probed before it is read because an older system may lack it; the answer
      /// is computed once and cached.
      /// </summary>
      private static readonly Lazy<bool> _areLowEnergySecureConnectionsSupportedPropertyPresent = new (() => ApiInformation.IsTypePresent("Windows.Devices.Bluetooth.BluetoothAdapter")
                                                                                                                                           && ApiInformation.IsPropertyPresent("Windows.Devices.Bluetooth.BluetoothAdapter", "AreLowEnergySecureConnectionsSupported"));

      public const string BluetoothDeviceClassGuid = "{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}";
      public const string BluetoothLeEnumerationServiceName = "BthLEEnum";

      private const string BluetoothLEEnumerationDeviceName = @"MS_BTHLE";

      /// <summary>
      /// Every property read in the adapter walk uses one buffer of this size, and
      /// CM_Get_DevNode_Property writes the actual length back through its ref argument.
      /// </summary>
      private const int ArbitraryMaxPropertyBufferLength = 1024;

      /// <summary>
      /// Matches VID_*&amp;PID_* as the VidPid group, optionally followed by non-word characters and the Id group.
      /// https://learn.microsoft.com/en-us/dotnet/standard/base-types/regular-expression-source-generators
      /// </summary>
      [GeneratedRegex(VidPidIdRegexString, RegexOptions.IgnoreCase, "en-US")]
      private static partial Regex VidPidIdRegex();

      /// <summary>
      /// Example: "USB\VID_1234&amp;PID_ABCD\SERIAL01" yields VidPid "VID_1234&amp;PID_ABCD" and Id
      /// "SERIAL01". Id stops at the first non-word character, so "…\5&amp;1A2B" yields Id "5".
      /// </summary>
      private const string VidPidIdRegexString = "(?<VidPid>VID_\\w+?&PID_\\w+)(\\W+(?<Id>\\w+))?\\W?";

      /// <returns>The list of zero or more connected and working Windows Bluetooth Adapters</returns>
      public static List<AdapterIdentifiers> GetConnectedAndFunctioningBluetoothAdapters(ICategorizedLogger log)
      {
        // Falls back to the shared logger with the same category when a null logger is passed
        // despite the non-nullable type.
        log ??= Logger.Common().BindCategory("WindowsBLE");

        List<AdapterIdentifiers> bluetoothAdapterIds = [];

        try
        {
            // The PRESENT filter leaves out devices Windows remembers but that are not attached.
            // The LE enumeration child must also appear in this same list.
            List<string> allDevices = CM_Get_Device_ID_List(CM_GETIDLIST.CM_GETIDLIST_FILTER_CLASS | CM_GETIDLIST.CM_GETIDLIST_FILTER_PRESENT, BluetoothDeviceClassGuid).ToList();

            if (allDevices.Count == 0)
            {
                log.Info("No devices are present which have the Bluetooth device class GUID.");
                return [];
            }

            // Allocated once for the whole walk and freed in the finally block, whichever way the
            // loop ends.
            IntPtr devicePropertyBuffer = Marshal.AllocHGlobal(ArbitraryMaxPropertyBufferLength);

            try
            {
                foreach (string bleCapablePresentDevice in allDevices)
                {
                    string? deviceDescription = null;

                    // Device IDs that lack either a VID/PID or an id part are skipped silently,
                    // without a log entry.
                    if (TryExtractVidPidAndIdFromStringByRegex(bleCapablePresentDevice, out (string Vid_Pid, string SerialLikeId) vidPidAndId))
                    {
                        (string adapterVidAndPid, string arbitraryAdapterExtraneousPortSpecificId) = vidPidAndId;

                        if (CM_Locate_DevNode(out uint localDeviceId, bleCapablePresentDevice) != CONFIGRET.CR_SUCCESS)
                        {
                            log.Info("Could not retrieve a device instance handle for " + bleCapablePresentDevice + ".");
                            continue;
                        }

                        uint bufferLength = ArbitraryMaxPropertyBufferLength;

                        // Rejects a failed call, a non-string property or an empty result.
                        // PtrToStringUni then reads up to the first null character.
                        if (CM_Get_DevNode_Property(localDeviceId, DEVPKEY_Device_DeviceDesc, out DEVPROPTYPE propertyType, devicePropertyBuffer, ref bufferLength) != CONFIGRET.CR_SUCCESS
                         || propertyType != DEVPROPTYPE.DEVPROP_TYPE_STRING
                         || bufferLength == 0U)
                        {
                            log.Info("Could not retrieve the description of device " + bleCapablePresentDevice + ".");
                            continue;
                        }

                        deviceDescription = Marshal.PtrToStringUni(devicePropertyBuffer);
                        
                        // IsDeviceEnabled overwrites the shared buffer, so the description has to
                        // be copied out first, as the line above does.
                        if (!IsDeviceEnabled(localDeviceId, devicePropertyBuffer, ArbitraryMaxPropertyBufferLength, log))
                        {
                            log.Info("Device identifier " + bleCapablePresentDevice + " had a problem code that prevented it from starting.");
                            continue;
                        }

                        //Check if any child devices of the adapter have the MS_BTHLE in their device id
                        bufferLength = ArbitraryMaxPropertyBufferLength;

                        if (CM_Get_DevNode_Property(localDeviceId, DEVPKEY_Device_Children, out propertyType, devicePropertyBuffer, ref bufferLength) != CONFIGRET.CR_SUCCESS
                         || propertyType != DEVPROPTYPE.DEVPROP_TYPE_STRING_LIST
                         || bufferLength == 0U)
                        {
                            log.Info("No BLE enumeration device associated with " + bleCapablePresentDevice + ", Bluetooth is probably turned off.");
                            continue;
                        }

                        // A DEVPROP_TYPE_STRING_LIST is a run of null-terminated strings, split
                        // here into separate child device IDs.
                        List<string> enumerationDevices = devicePropertyBuffer.ToStringEnum().ToList();
                        // Only the first child whose ID contains MS_BTHLE is used, compared
                        // case-insensitively.
                        string? firstMatch = enumerationDevices.FirstOrDefault(x => x.Contains(BluetoothLEEnumerationDeviceName, StringComparison.OrdinalIgnoreCase));

                        if (string.IsNullOrEmpty(firstMatch))
                        {
                            log.Info("Could not find a child device of " + bleCapablePresentDevice + " which contained " + BluetoothLEEnumerationDeviceName);
                            continue;
                        }
                        
                        // Confirms the enumeration child is itself among the present
                        // Bluetooth-class devices, by substring match, and takes its full ID from
                        // that list.
                        string? bluetoothServiceDeviceId = allDevices.FirstOrDefault(x => x.Contains(firstMatch, StringComparison.OrdinalIgnoreCase));
                        
                        if (string.IsNullOrEmpty(bluetoothServiceDeviceId))
                        {
                            log.Info("The Bluetooth LE enumeration service descendent of " + bleCapablePresentDevice + " was not in the list of present Bluetooth devices.");
                            continue;
                        }
                        
                        //1) Open ServiceController for the service
                        //2) Check the Running state in the ServiceController
                        try
                        {
                            using ServiceController enumerationService = new (BluetoothLeEnumerationServiceName);

                            // The service is machine-wide, so when it is stopped every remaining
                            // adapter is rejected in turn, each logging this same line.
                            if (enumerationService.Status != ServiceControllerStatus.Running)
                            {
                                log.Info("The Bluetooth LE enumeration service is not running.");
                                continue;
                            }

                            //3) Call CM_Locate_DevNode
                            if (CM_Locate_DevNode(out uint bluetoothServiceDevNode, bluetoothServiceDeviceId) != CONFIGRET.CR_SUCCESS)
                            {
                                log.Info("Could not retrieve a device instance handle for the enumeration device " + bluetoothServiceDeviceId + ".");
                                continue;
                            }

                            //4) Check that the device has no problem code
                            if (!IsDeviceEnabled(bluetoothServiceDevNode, devicePropertyBuffer, ArbitraryMaxPropertyBufferLength, log))
                            {
                                log.Info("Device identifier's " + bleCapablePresentDevice + " Bluetooth LE enumeration service had a problem code that prevented it from starting.");
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            log.Debug("Caught " + e.Message + " attempting to check the state of the Bluetooth LE enumeration service", e);
                            continue;
                        }

                        // Stores the description, the VID/PID, the id part and the matched
                        // MS_BTHLE child ID.
                        bluetoothAdapterIds.Add(new (deviceDescription, adapterVidAndPid, arbitraryAdapterExtraneousPortSpecificId, firstMatch));
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(devicePropertyBuffer);
                devicePropertyBuffer = IntPtr.Zero;
            }

            return bluetoothAdapterIds;
        }
        catch (Exception e)
        {
            Win32Error lastError = Kernel32.GetLastError();
            log.Error($"Caught unhandled exception {e.Message} attempting to enumerate Windows Bluetooth adapters. GetLastError (may or may not be related): {lastError}.", e);
            // Rethrown after logging, so callers see the original exception and not an empty list.
            throw;
        }
      }

      /// <summary>
      /// Reads a numeric property of at most 8 bytes: a reported length above 4 is read as 64-bit,
      /// otherwise as 32-bit. For example, a problem code comes back with length 4 and goes through
      /// ReadInt32. The length is copied into innerBufferLengthToPass, so the caller's bufferLength
      /// is never changed. It fails when the call fails, the buffer is null, or the length is 0 or
      /// above 8.
      /// </summary>
      private static bool TryGetNumericPropertyValue(DEVPROPKEY keyToRead, uint deviceIdToQuery, IntPtr devicePropertyBuffer, uint bufferLength, ICategorizedLogger log, out long value)
      {
        value = 0L;
        uint innerBufferLengthToPass = bufferLength;

        CONFIGRET result = CM_Get_DevNode_Property(deviceIdToQuery, keyToRead, out DEVPROPTYPE propertyType, devicePropertyBuffer, ref innerBufferLengthToPass);

        if (result != CONFIGRET.CR_SUCCESS || devicePropertyBuffer == IntPtr.Zero || innerBufferLengthToPass > 8U || innerBufferLengthToPass == 0U)
        {
            log.Info($"Cannot check {keyToRead} for device ID {deviceIdToQuery}, return code: {result}, property type: {propertyType}, pointer: {devicePropertyBuffer}, length: {innerBufferLengthToPass}");
            return false;
        }
        //see https://learn.microsoft.com/en-us/windows-hardware/drivers/install/overview-of-problem-codes
        long propertyValue = innerBufferLengthToPass > 4U ? Marshal.ReadInt64(devicePropertyBuffer)
                                    : Marshal.ReadInt32(devicePropertyBuffer);
        value = propertyValue;

        return true;
      }

      // If a device is connected to the system, that's great, what about enabled?
      // No problem code is literally the definition of enabled to starting
      private static bool IsDeviceEnabled(uint deviceInstanceId, IntPtr devicePropertyBuffer, uint bufferLength, ICategorizedLogger log)
      {
        if (!TryGetNumericPropertyValue(DEVPKEY_Device_ProblemCode, deviceInstanceId, devicePropertyBuffer, bufferLength, log, out long devicePropertyValue))
        {
            log.Info($"Could not read the device problem code for adapter {deviceInstanceId}.");
            return false;
        }

        //CM_PROB_NONE is zero
        if (devicePropertyValue != 0L)
        {
            if (TryGetNumericPropertyValue(DEVPKEY_Device_ProblemCode, deviceInstanceId, devicePropertyBuffer, bufferLength, log, out long statusValue))
            {
                log.Info($"Adapter {deviceInstanceId} had a non-zero problem code {devicePropertyValue} and a status value {statusValue}.");
            }
            else
            {
                log.Info($"Adapter {deviceInstanceId} had a non-zero problem code {devicePropertyValue} and the status value couldn't be read.");
            }

            return false;
        }

        return true;
      }

      /// <summary>
      /// Both LE support and the central role are always required. Secure connections are added as
      /// a requirement only where the property exists, so older systems are judged on the first two
      /// alone.
      /// </summary>
      public static bool GetDoesAdapterMeetMinimumRequirements(BluetoothAdapter adapter)
      {
        bool meetsMinimumBluetoothVersionRequirements = adapter.IsLowEnergySupported && adapter.IsCentralRoleSupported;

        if (_areLowEnergySecureConnectionsSupportedPropertyPresent.Value)
        {
            meetsMinimumBluetoothVersionRequirements &= adapter.AreLowEnergySecureConnectionsSupported;
        }

        return meetsMinimumBluetoothVersionRequirements;
      }

      /// <summary>
      /// Returns null both when opening fails or times out and when the adapter misses the
      /// requirements; each case is logged.
      /// </summary>
      public static async Task<BluetoothAdapter?> GetAdapterFromIdAsync(string deviceId, ICategorizedLogger _log)
      {
        BluetoothAdapter? bluetoothAdapter = await GetAdapterFromIdImplementationAsync(deviceId, _log).ConfigureAwait(false);

        if (bluetoothAdapter is null)
        {
            _log.Info("Unable to open an adapter for device " + deviceId + ".");
        }
        else
        {
            if (GetDoesAdapterMeetMinimumRequirements(bluetoothAdapter))
            {
                return bluetoothAdapter;
            }

            _log.Info("Bluetooth adapter " + bluetoothAdapter.DeviceId + " does not meet the minimum Bluetooth requirements to be used as a programmer.");
        }

        return null;
      }

      
      /// <summary>
      /// Returns true only when both groups are non-empty. On false, the out tuple may still carry
      /// a VID/PID, with the fields it did not fill left null.
      /// </summary>
      public static bool TryExtractVidPidAndIdFromStringByRegex(string input, out (string Vid_Pid, string SerialLikeId) vidPidAndId)
      {
        Regex vidPidIdRegex = VidPidIdRegex();
        vidPidAndId = new ();

        Match match = vidPidIdRegex.Match(input);

        if (match.Success)
        {
            Group vidPidGroup = match.Groups["VidPid"];

            if (vidPidGroup.Success && !string.IsNullOrEmpty(vidPidGroup.Value))
            {
                vidPidAndId.Vid_Pid = vidPidGroup.Value;
            }

            vidPidGroup = match.Groups["Id"];

            if (vidPidGroup.Success && !string.IsNullOrEmpty(vidPidGroup.Value))
            {
                vidPidAndId.SerialLikeId = vidPidGroup.Value;
            }
        }

        return !(string.IsNullOrEmpty(vidPidAndId.Vid_Pid) || string.IsNullOrEmpty(vidPidAndId.SerialLikeId));
      }

      /// <summary>
      /// Builds a LIKE pattern such as '%VID_1234&amp;PID_ABCD%SERIAL01%', so the VID/PID must
      /// appear before the id in the device ID. When several devices match, all are logged and the
      /// ordinally lowest DeviceId is returned. Returns null when nothing matches.
      /// </summary>
      public static string? GetWmiDeviceIdIfDeviceIsAvailable(string vidAndPid, string id, ICategorizedLogger log)
      {
        using ManagementObjectSearcher selectedDeviceId = new (new SelectQuery($"SELECT DeviceId FROM Win32_PnPEntity WHERE ClassGuid='{BluetoothDeviceClassGuid}' AND DeviceId LIKE '%{EscapeWqlString(vidAndPid)}%{EscapeWqlString(id)}%'"));
        ManagementObjectCollection? matchingDevice = selectedDeviceId.Get();

        if (matchingDevice?.Count > 0)
        {
            List<ManagementBaseObject>? bluetoothDevices = matchingDevice?.Cast<ManagementBaseObject>().ToList();

            if (bluetoothDevices.Count > 1)
            {
                //sort by DeviceId
                bluetoothDevices.Sort((left, right) => string.CompareOrdinal(left.Properties["DeviceId"].Value as string, right.Properties["DeviceId"].Value as string));
                System.Text.StringBuilder deviceIdContents = new ();

                foreach (ManagementBaseObject deviceId in matchingDevice)
                {
                    deviceIdContents.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, $"{deviceId.Properties["DeviceId"].Value}{Environment.NewLine}");
                }

                log.Info($"More than one instance found with the specified VID/PID and ID, full list:{Environment.NewLine}\t{deviceIdContents}");
            }

            return bluetoothDevices.Select(x => x.Properties["DeviceId"].Value as string).First()!;
        }

        return null;
      }

      /// <summary>
      /// Backslashes are doubled first so that the backslashes added before quotes are not doubled
      /// again: a'b\ becomes a\'b\\.
      /// </summary>
      private static string EscapeWqlString(string? value)
      {
        return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
      }

      /// <summary>
      /// Completes with null once three seconds pass without the operation finishing.
      /// </summary>
      private static async Task<BluetoothAdapter?> GetAdapterFromIdImplementationAsync(string deviceId, ICategorizedLogger log)
      {
        //The operation may never complete, so wait for its completion or for a timeout, whichever comes first
        Windows.Foundation.IAsyncOperation<BluetoothAdapter?> adapterAsyncOperation = BluetoothAdapter.FromIdAsync(deviceId);
        AsyncManualResetEvent completedEvent = new ();

        // Completed fires on any terminal state, whether success, error or cancellation, so the
        // event also releases the wait on failure.
        adapterAsyncOperation.Completed += (snd, arg) => completedEvent.Set();

        using CancellationTokenSource cts = new ();

        Task delayTask = Task.Delay(TimeSpan.FromSeconds(3), cts.Token);
        Task firstFinished = await Task.WhenAny(delayTask, completedEvent.WaitAsync(cts.Token)).ConfigureAwait(false);
        // Cancels whichever of the delay and the wait is still pending once the other has won.
        cts.Cancel();

        if (firstFinished == delayTask)
        {
            // Cancel and Close are attempted only while the operation is still running, and their
            // exceptions are swallowed, so a timeout always ends in null.
            if (adapterAsyncOperation.Status == Windows.Foundation.AsyncStatus.Started)
            {
                try { adapterAsyncOperation.Cancel(); } catch { /**/ }
                try { adapterAsyncOperation.Close(); } catch { /**/ }
            }

            log.Warn("Failed to open the adapter with DeviceId " + deviceId + " after 3 seconds, it may be disabled in the device manager.");
            return null;
        }
        // The operation has already finished here, so this returns its result at once, or rethrows
        // its error.
        return await adapterAsyncOperation.AsTask().ConfigureAwait(false);
      }
    }
}
