/*
 * Finds the Bluetooth radios of this computer through WMI and turns their device properties into
 * two data tracking entries. One WMI query selects Plug and Play devices by class GUID and service
 * name. For each device, the method asks for every key in the property table one at a time and
 * keeps only the answers that succeed. The collected values are wrapped in the private nested
 * classes and serialized to indented JSON with Newtonsoft.Json. Radios and property results are
 * disposed as the loops go.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using Newtonsoft.Json;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// Get the BLE radios of the computer and the properties for each radio.
    /// </summary>
    /// <exception cref="ManagementException">Exception that is thrown when a non recoverable wmi error occurred.</exception>
    public static class WindowsBluetoothTransceiverData
    {
        /// <summary>
        /// Tag stored next to each raw value, so the JSON records the type each key is expected to
        /// have; values are not converted by it.
        /// </summary>
        private enum WmiBluetoothPropertyType
        {
            Byte,
            UnsignedShort,
            UnsignedInt,
            UnsignedLong,
            String,
            StringList,
            Boolean
        }

        // See https://learn.microsoft.com/en-us/windows-hardware/drivers/install/system-defined-device-setup-classes-available-to-vendors#development-of-device-setup-classes 
        private const string BleDeviceTypeGuid = "{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}"; // every radio has this guid.

        private const string BleTransceiverServiceName = "BTHUSB"; // "BTHUSB" for bluetooth driver (only for device class microsoft and link guid). "CyBth"  for cypress driver. 

        /// <summary>
        /// The keys asked for on each radio, in this enumeration order, each with its expected type
        /// tag.
        /// </summary>
        private static readonly Dictionary<string, WmiBluetoothPropertyType> _dataTrackingKeyToDeviceKeyName = new()
        {
            // Key names are taken from here https://learn.microsoft.com/en-us/windows-hardware/drivers/install/devpkey-bluetooth-radiomanufacturer
            ["DEVPKEY_Bluetooth_RadioManufacturer"] = WmiBluetoothPropertyType.UnsignedShort,
            ["DEVPKEY_Bluetooth_RadioLmpSupportedFeatures"] = WmiBluetoothPropertyType.UnsignedLong,
            ["DEVPKEY_Bluetooth_RadioLmpVersion"] = WmiBluetoothPropertyType.Byte,
            ["DEVPKEY_Bluetooth_RadioLmpSubVersion"] = WmiBluetoothPropertyType.UnsignedShort,
            ["DEVPKEY_Bluetooth_RadioHciVersion"] = WmiBluetoothPropertyType.Byte,
            ["DEVPKEY_Bluetooth_RadioHciRevision"] = WmiBluetoothPropertyType.UnsignedShort,
            ["DEVPKEY_Device_DriverDesc"] = WmiBluetoothPropertyType.String,
            ["DEVPKEY_NAME"] = WmiBluetoothPropertyType.String,
            ["DEVPKEY_Device_DeviceDesc"] = WmiBluetoothPropertyType.String,
            ["DEVPKEY_Device_HardwareIds"] = WmiBluetoothPropertyType.StringList,
            ["DEVPKEY_Device_FirmwareRevision"] = WmiBluetoothPropertyType.String,
            ["DEVPKEY_Device_ConfigurationId"] = WmiBluetoothPropertyType.String,
            ["DEVPKEY_Device_IsPresent"] = WmiBluetoothPropertyType.Boolean,
            ["DEVPKEY_Device_DriverProvider"] = WmiBluetoothPropertyType.String,
            ["DEVPKEY_Device_ProblemStatus"] = WmiBluetoothPropertyType.UnsignedInt,
            ["DEVPKEY_Device_ProblemCode"] = WmiBluetoothPropertyType.UnsignedInt
        };

        public static IReadOnlyDictionary<string, string> GetWindowsBluetoothTransceiversData()
        {
            // The LIKE patterns contain no wildcard characters, so both the class GUID and the
            // service name must match the whole value.
            using var searcher = new ManagementObjectSearcher(
                new ObjectQuery(
                    @$"SELECT * FROM Win32_PnPEntity WHERE ClassGuid LIKE ""{BleDeviceTypeGuid}"" AND Service LIKE ""{
                        BleTransceiverServiceName}"""));
            using var resultCollection = searcher.Get();

            // The list capacity comes from the result count, and one entry is added per matched
            // device.
            var allBleRadios = new AllBluetoothRadiosOfComputer
            {
                AllRadios = new List<BluetoothRadioWmiProperties>(resultCollection.Count)
            };

            foreach (var match in resultCollection)
            {
                // Casting to ManagementObject gives access to InvokeMethod, and the using disposes
                // each device at the end of its iteration.
                using var wmiRadioDevice = (ManagementObject)match;
                var radioProperties = new List<WmiProperty>();
                BluetoothRadioWmiProperties bluetoothRadioWmiProperties;

                foreach (var desiredDeviceProperty in _dataTrackingKeyToDeviceKeyName)
                {
                    // The first element is a one-key array, and the second is the out slot that
                    // InvokeMethod fills with the returned property objects.
                    var parameters = new object[] { new[] { desiredDeviceProperty.Key }, null };
                    var result = (uint)wmiRadioDevice.InvokeMethod("GetDeviceProperties", parameters);
                    // A nonzero return value or an empty out slot skips only this key, so the
                    // radio keeps its other properties.
                    if (result != 0 || parameters[1] == null)
                    {
                        continue;
                    }

                    var wmiDeviceProperties = parameters[1] as ManagementBaseObject[];
                    if (wmiDeviceProperties == null || wmiDeviceProperties.Length == 0)
                    {
                        continue;
                    }

                    // The finally block also runs on the continue below, so the returned objects
                    // are disposed on every path.
                    try
                    {
                        // Only one item in the array. 
                        // See returned array in https://learn.microsoft.com/en-us/windows-hardware/drivers/install/device-property-propkeydef-values
                        var propertyData = wmiDeviceProperties[0].Properties?.OfType<PropertyData>()
                            ?.FirstOrDefault(x => x.Name == "Data");
                        if (propertyData == null)
                        {
                            continue;
                        }

                        // The raw value is stored as is, together with the expected type tag from
                        // the table.
                        radioProperties.Add(new WmiProperty
                        {
                            Name = desiredDeviceProperty.Key,
                            Type = desiredDeviceProperty.Value,
                            Value = propertyData.Value
                        });
                    }
                    finally
                    {
                        Array.ForEach(wmiDeviceProperties, x => x.Dispose());
                    }
                }

                // A radio whose queries all failed is still added with an empty list, so it counts
                // toward the radio total.
                bluetoothRadioWmiProperties = new BluetoothRadioWmiProperties { RadioProperties = radioProperties };
                allBleRadios.AllRadios.Add(bluetoothRadioWmiProperties);
            }

            Dictionary<string, string> dataTrackingValues = new();
            // With no radios the result is count "0" and an empty serialization; with one radio it
            // is "1" and JSON shaped as AllRadios, then RadioProperties, then Name, Type and
            // Value, where Type is written as its enum number by default.
            dataTrackingValues["Windows Bluetooth - BLE radio count"] =
                allBleRadios.AllRadios.Count.ToString(CultureInfo.InvariantCulture);
            dataTrackingValues["Windows Bluetooth - BLE radio serializations"] = allBleRadios.AllRadios.Count > 0
                ? JsonConvert.SerializeObject(allBleRadios, Formatting.Indented)
                : string.Empty;

            return dataTrackingValues;
        }

        /// <summary>
        /// One property in the JSON output: the key name, its expected type tag and the raw WMI
        /// value.
        /// </summary>
        private sealed class WmiProperty
        {
            public string Name { get; set; }

            // Note: See possible types here https://learn.microsoft.com/en-us/windows-hardware/drivers/install/device-property-description-tags
            public WmiBluetoothPropertyType Type { get; set; }

            public object Value { get; set; }
        }

        /// <summary>
        /// All properties found for one radio.
        /// </summary>
        private sealed class BluetoothRadioWmiProperties
        {
            public List<WmiProperty> RadioProperties { get; set; }
        }

        /// <summary>
        /// Root object that is serialized, holding one entry per matched radio.
        /// </summary>
        private sealed class AllBluetoothRadiosOfComputer
        {
            public List<BluetoothRadioWmiProperties> AllRadios { get; set; }
        }
    }
}
