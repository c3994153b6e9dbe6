/*
 * Holds what was learned from one received advertisement: the constructor stores the address,
 * address type, signal strength, advertising data, connectable and scannable flags and an optional
 * identity. Nothing can be changed afterwards, and the two computed properties read bond and
 * identification state from that identity on each access.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.Connection.Discovery {
    public class BleDiscoveryInformation : IBleDiscoveryInformation, IHasDeviceAddress, IHasSignalStrength, IHasBleDeviceIdentity {
        public bool Scannable { get; }
        public bool Connectable { get; }
        public IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> AdvertisingData { get; }
        public DeviceAddress DeviceAddress { get; }
        public int SignalStrength { get; }
        public BleDeviceAddressType BleAddressType { get; }
        public IBleDeviceIdentity? DeviceIdentity { get; }
        /// <summary>
        /// True only when the identity has bond keys with a long-term key; a null identity,
        /// bond-key set or key gives false. Being virtual, a derived type can override it.
        /// </summary>
        public virtual bool BondExists => this.DeviceIdentity?.PeripheralBondKeys?.LongTermKey != null;
        /// <summary>
        /// True only when the identity address is known.
        /// </summary>
        public bool IsIdentified => this.DeviceIdentity?.IdentityAddress != null;

        /// <summary>
        /// With the default null identity, both BondExists and IsIdentified report false.
        /// </summary>
        public BleDiscoveryInformation(DeviceAddress deviceAddress, BleDeviceAddressType bleAddressType, int signalStrength, IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> advertisingData, bool connectable, bool scannable, IBleDeviceIdentity? deviceIdentity = null) {
            this.Scannable = scannable;
            this.Connectable = connectable;
            this.AdvertisingData = advertisingData;
            this.DeviceAddress = deviceAddress;
            this.SignalStrength = signalStrength;
            this.BleAddressType = bleAddressType;
            this.DeviceIdentity = deviceIdentity;
        }
    }
}
