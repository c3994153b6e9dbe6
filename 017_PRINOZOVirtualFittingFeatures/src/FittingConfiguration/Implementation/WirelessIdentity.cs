/*
 * Wraps parameter value providers for a hearing aid's Bluetooth pairing id, BLE MAC address and
 * NFMI device id, and turns their placeholder values into "not set". The constructor creates the
 * MAC and NFMI providers only when it is given a parameter name for them. When a provider is
 * absent, its getter returns DeviceAddress.None or null and its setter does nothing. Reads of
 * placeholder values map to None or null, and writes of None or null store the placeholder back.
 * Equality and hashing go through the public properties, so each call reads the current parameter
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation
{
    /// <summary>
    /// Provides access to the current identity values.
    /// </summary>
    public class WirelessIdentity : IWriteableWirelessIdentity
    {
        private readonly IParameterValueProvider<List<byte>> _bluetoothMACAddress;
        private readonly IParameterValueProvider<string> _bluetoothHearingAidId;
        private readonly IParameterValueProvider<int> _nearFieldMagneticInductionDeviceId;

        private readonly List<byte> _defaultBluetoothMacAddress;
        private readonly List<byte> _legacySSIDefaultBluetoothMacAddress = new List<byte>
        {
            0xFF,
            0xFF,
            0xFF,
            0xFF,
            0xFF,
            0xFF
        };
        private readonly List<byte> _piccoloDefaultBluetoothMacAddress = new List<byte>
        {
            0x00,
            0x00,
            0x00,
            0x00,
            0x00,
            0x00
        };


        /// <summary>
        /// Construct the wireless identity type.
        /// </summary>
        /// <param name="parameterValueProviderFactory">A value provider factory.</param>
        /// <param name="bluetoothHearingAidIdParameterValueProvider">A parameter value provider used to read and write the Bluetooth hearing aid-Id.</param>
        /// <param name="bluetoothMacAddressParameterName">The parameter to read and write the Bluetooth MAC address of the hearing aid.</param>
        /// <param name="nearFieldMagneticInductionDeviceParameterName">The parameter to read and write the Near Field Magnetic Induction Id.</param>
        /// <param name="isPiccolo">Piccolo products have default identities equal to All Zeros whereas other devices have some other default.</param>
        /// <param name="parameterPermissions">Read or Write access to the parameters.</param>
        public WirelessIdentity(IParameterValueProviderFactory parameterValueProviderFactory, 
            IParameterValueProvider<string> bluetoothHearingAidIdParameterValueProvider,
            string bluetoothMacAddressParameterName, string nearFieldMagneticInductionDeviceParameterName, bool isPiccolo,
            ParameterPermission parameterPermissions = ParameterPermission.ReadWrite)
        {
            // Only the factory is checked; the returned value is discarded. The pairing id
            // provider is stored unchecked and may be null, which AidPairingId handles.
            parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));

            _bluetoothHearingAidId = bluetoothHearingAidIdParameterValueProvider;
            // The default is chosen once, and both GetBleMacAddress and SetBleMacAddress use it.
            // Writing None and then reading gives None again.
            _defaultBluetoothMacAddress = isPiccolo ? _piccoloDefaultBluetoothMacAddress : _legacySSIDefaultBluetoothMacAddress;

            // A null or empty name leaves _bluetoothMACAddress null.
            // IsBlueToothMacAddressAvailable then reports false, so BleMacAddress reads None and
            // ignores writes.
            if (!string.IsNullOrEmpty(bluetoothMacAddressParameterName))
            {
                _bluetoothMACAddress = parameterValueProviderFactory
                .CreateParameterValueProvider<List<byte>>(ParameterIdentifier.Parse(bluetoothMacAddressParameterName), parameterPermissions);
            }

            // A null or empty name leaves the NFMI provider null. NfmiAddress then reads null and
            // ignores writes.
            if (!string.IsNullOrEmpty(nearFieldMagneticInductionDeviceParameterName))
            {
                _nearFieldMagneticInductionDeviceId = parameterValueProviderFactory
                    .CreateParameterValueProvider<int>(ParameterIdentifier.Parse(nearFieldMagneticInductionDeviceParameterName), parameterPermissions);
            }
        }

        #region IWirelessIdentity Members

        /// <inheritdoc />
        public string AidPairingId
        {
            // Returns null when no provider was supplied. Writes to a missing provider are dropped
            // without an error.
            get { return _bluetoothHearingAidId?.ParameterValue; }
            set
            {
                if (_bluetoothHearingAidId != null)
                {
                    _bluetoothHearingAidId.ParameterValue = value;
                }
            }
        }

        /// <inheritdoc />
        public DeviceAddress BleMacAddress
        {
            get
            {
                if (IsBlueToothMacAddressAvailable() == false)
                {
                    return DeviceAddress.None;
                }
                return GetBleMacAddress();
            }
            set
            {
                if (IsBlueToothMacAddressAvailable() == true)
                {
                    SetBleMacAddress(value);
                }
            }
        }

        /// <inheritdoc />
        public int? NfmiAddress
        {
            get
            {
                // Lifted to int?, so a missing provider gives null. null == 0 and null == 1 are
                // both false, so that null is returned unchanged at the end.
                var nfmiDeviceId = _nearFieldMagneticInductionDeviceId?.ParameterValue;

                // Example: a stored 0 or 1 reads as null, and a stored 5 reads as 5.
                if (nfmiDeviceId == 0 || nfmiDeviceId == 1)
                {
                    return null;   // NotPairedIdPlaceHolder or not paired
                }

                return nfmiDeviceId;
                    
            }
            set
            {
                if (_nearFieldMagneticInductionDeviceId != null)
                {
                    // Null is written as 1, which reads back as null, so clearing survives a round
                    // trip.
                    _nearFieldMagneticInductionDeviceId.ParameterValue = value ?? 1;
                }
            }
        }

        private DeviceAddress GetBleMacAddress()
        {
            // Compares the read list element by element with the chosen default. A device still
            // holding the default reads as None rather than as a real address.
            var bluetoothMacAddressList = _bluetoothMACAddress.ParameterValue.ToList();  
            if (!bluetoothMacAddressList.SequenceEqual(_defaultBluetoothMacAddress))
            {
                return new DeviceAddress(bluetoothMacAddressList);
            }
            return DeviceAddress.None;
        }

        private void SetBleMacAddress(DeviceAddress bleMacAddress)
        {
            // None is written as the default list rather than as empty bytes, so GetBleMacAddress
            // recognises it on the next read.
            var bytes = bleMacAddress == DeviceAddress.None
                                          ? _defaultBluetoothMacAddress
                                          : bleMacAddress.GetAddressBytes().ToList();
            _bluetoothMACAddress.ParameterValue = bytes;
        }

        private bool IsBlueToothMacAddressAvailable()
        {
            return _bluetoothMACAddress != null;
        }

        #endregion

        /// <summary>
        /// Equality is based on the three public properties.
        /// </summary>
        /// <param name="obj">The reference to compare.</param>
        /// <returns>True when they are equal.</returns>
        public override bool Equals(object obj)
        {
            // Accepts any IWirelessIdentity, not only this class. Comparing through properties
            // means identities with missing providers compare by null and None values.
            if (obj is IWirelessIdentity other)
            {
                return AidPairingId == other.AidPairingId
                    && BleMacAddress == other.BleMacAddress
                    && NfmiAddress == other.NfmiAddress;
            }
            return false;
        }

        /// <summary>
        /// Hashcode is based on the three public properties.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The prime 397 mixes each part into the hash. A None MAC and a null NFMI id are
            // skipped, so an identity with only a pairing id hashes to that string's hash. Equal
            // property values always give equal hashes, which keeps this consistent with Equals.
            var hashCode = AidPairingId?.GetHashCode() ?? 0;
            if (BleMacAddress != DeviceAddress.None)
            {
                hashCode = (hashCode * 397) ^ BleMacAddress.GetHashCode();
            }
            if (NfmiAddress != null)
            {
                hashCode = (hashCode * 397) ^ NfmiAddress.GetHashCode();
            }
            return hashCode;
        }
    }
}
