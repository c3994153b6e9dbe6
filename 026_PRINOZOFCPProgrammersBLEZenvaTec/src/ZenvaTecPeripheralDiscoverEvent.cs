/*
 * Discovery event that also records its UTC creation time and a DeviceAddress hashed from the
 * peripheral's UUID, so listeners get a stable per-peripheral address.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;

using Telriria.Programmer;
using Telriria.Programmer.Events;

namespace PRINOZO.FCP.Programmers.BLE.ZenvaTec
{
    internal class ZenvaTecPeripheralDiscoverEvent : BLEPeripheralDiscoverEvent
    {
        public ZenvaTecPeripheralDiscoverEvent(IBLEPeripheral peripheral, IDictionary<string, byte[]> advertisementData, bool isConnectable)
            : base(peripheral, advertisementData, isConnectable)
        {
            Discovered = DateTime.UtcNow;
            // Reads Peripheral as set by the base constructor, which has already run at this
            // point.
            DeviceAddress = Peripheral.UUID.ToDeviceAddress();
        }

        public DeviceAddress DeviceAddress { get; }

        /// <summary>
        /// The time when the event was fired.
        /// </summary>
        public DateTime Discovered { get; set; }
    }
}
