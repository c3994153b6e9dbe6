/*
 * Discovery information for a programmer without bond key access. It passes every constructor
 * argument unchanged to BleDiscoveryInformation and changes only how a bond is judged.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    public class LimitedBondKeyAccessBleDiscoveryInformation : BleDiscoveryInformation
    {
        public LimitedBondKeyAccessBleDiscoveryInformation(DeviceAddress deviceAddress,
            BleDeviceAddressType bleAddressType, int signalStrength,
            IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> advertisingData,
            bool connectable, bool scannable, IBleDeviceIdentity? deviceIdentity = null) :
            base(deviceAddress, bleAddressType, signalStrength, advertisingData, connectable, scannable, deviceIdentity)
        {            
        }

        /// <summary>
        /// Reports a bond whenever a device identity was supplied, with no other check, so a null
        /// identity always means no bond.
        /// </summary>
        public override bool BondExists => DeviceIdentity != null;
    }
}
