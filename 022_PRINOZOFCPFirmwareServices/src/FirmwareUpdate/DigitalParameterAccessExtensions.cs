using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public static class DigitalParameterAccessExtensions
    {
        /// <summary>
        /// Whether the device has the status parameter used as an update checkpoint.
        /// </summary>
        public static bool CheckpointParameterExists(this IDigitalParameterAccess parameterAccess)
        {
            return parameterAccess.Contains((ParameterIdentifier) "MDA_FirmwareUpdateStatus");
        }

        private static readonly ParameterIdentifier Cm3ActiveBluetoothImageParameter =
            (ParameterIdentifier) "CM3_In_Use_Image";

        private static readonly ParameterIdentifier Rsl10ActiveBluetoothImageParameter =
            (ParameterIdentifier) "BLE_In_Use_Image";

        /// <summary>
        /// Gets the ParameterIdentifier for the Bluetooth active image parameter for either CM3 or RSL10.
        /// </summary>
        /// <param name="parameterAccess">The device parameter access.</param>
        /// <returns>The ParameterIdentifier for the active Bluetooth image.</returns>
        /// <exception cref="InvalidOperationException">If no parameters are present.</exception>
        public static ParameterIdentifier GetActiveBluetoothImageParameter(this IDigitalParameterAccess parameterAccess)
        {
            var activeImageParameter = Cm3ActiveBluetoothImageParameter;
            if (parameterAccess.Contains(Rsl10ActiveBluetoothImageParameter))
            {
                activeImageParameter = Rsl10ActiveBluetoothImageParameter;
            }

            if (!parameterAccess.Contains(activeImageParameter))
            {
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"The parameter access does not have any of the expected Bluetooth active image parameters: [{Cm3ActiveBluetoothImageParameter}, {Rsl10ActiveBluetoothImageParameter}]."));
            }

            return activeImageParameter;
        }

        private static readonly ParameterIdentifier Rsl10ActiveBluetoothParameterSectionParameter =
            (ParameterIdentifier) "BLE_In_Use_Parameters";

        /// <summary>
        /// Only RSL10 devices have this parameter, so null means the device has no active Bluetooth
        /// parameter section.
        /// </summary>
        public static ParameterIdentifier? GetActiveBluetoothParameterSectionParameter(this IDigitalParameterAccess parameterAccess)
        {
            if (!parameterAccess.Contains(Rsl10ActiveBluetoothParameterSectionParameter))
            {
                return null;
            }

            return Rsl10ActiveBluetoothParameterSectionParameter;
        }
        
        private static readonly ParameterIdentifier MainBluetoothMacAddressParameter =
            (ParameterIdentifier) "BluetoothMACAddress";

        private static readonly ParameterIdentifier RecoveryBluetoothMacAddressParameter =
            (ParameterIdentifier) "RecoveryBluetoothMACAddress";

        /// <summary>
        /// Resolves the address of the main and recovery components.
        /// </summary>
        /// <param name="digitalParameterAccess">The digital parameter access.</param>
        /// <param name="physicalDeviceConnection">A physical device connection.</param>
        /// <returns>A task that returns a result with the main and recovery addresses.</returns>
        public static async Task<(DeviceAddress Main, DeviceAddress Recovery)> GetDeviceAddressesAsync(
            this IDigitalParameterAccess digitalParameterAccess, IPhysicalDeviceConnection physicalDeviceConnection)
        {
            // Get the addresses based on what is advertising. If wired, default to the connection address
            DeviceAddress mainAddress;
            DeviceAddress recoveryAddress;
            // Bluetooth addresses are read only when the link is wireless and the device has the
            // main MAC parameter; otherwise both addresses are the connection's own address.
            if (physicalDeviceConnection.IsWireless && digitalParameterAccess.Contains(MainBluetoothMacAddressParameter))
            {
                var mainAddressBytes = await digitalParameterAccess.ReadValueAsync<List<byte>>(MainBluetoothMacAddressParameter).ConfigureAwait(false); // Big endian -- need to reverse.
                // The device stores the MAC big endian, and DeviceAddress is built from the
                // reversed bytes.
                mainAddress = new DeviceAddress(mainAddressBytes.ToArray().Reverse());
                if (digitalParameterAccess.Contains(RecoveryBluetoothMacAddressParameter))
                {
                    var recoveryAddressBytes = await digitalParameterAccess.ReadValueAsync<List<byte>>(RecoveryBluetoothMacAddressParameter).ConfigureAwait(false); // Big endian -- need to reverse.
                    recoveryAddress = new DeviceAddress(recoveryAddressBytes.ToArray().Reverse());
                }
                else
                {
                    // Devices without a separate recovery MAC use the main address for recovery
                    // too.
                    recoveryAddress = mainAddress;
                }
            }
            else
            {
                mainAddress = physicalDeviceConnection.DeviceAddress;
                recoveryAddress = physicalDeviceConnection.DeviceAddress;
            }

            return (mainAddress, recoveryAddress);
        }
    }
}
