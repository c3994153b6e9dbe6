/*
 * Holds one Bluetooth remote accessory kind; ToString returns its enum member name, or null for an
 * unnamed value.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public class TrulinkRemoteAccessory : IBluetoothRemoteAccessory
    {
        public BluetoothRemoteAccessory BluetoothRemoteAccessory { get; set; }

        public override string ToString() => Enum.GetName(typeof(BluetoothRemoteAccessory), BluetoothRemoteAccessory);
    }
}
