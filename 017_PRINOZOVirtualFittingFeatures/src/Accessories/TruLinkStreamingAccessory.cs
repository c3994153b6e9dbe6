/*
 * Pairs a streaming accessory kind with its Bluetooth MAC address for display and lookup.
 */
using System;
using System.Net.NetworkInformation;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public class TruLinkStreamingAccessory : IBluetoothStreamingAccessory
    {
        public PhysicalAddress MacAddress { get; set; }
        public StreamingAccessory StreamingAccessory { get; set; }

        /// <summary>
        /// Enum.GetName returns null for a value with no named member, and the result then shows
        /// only the bracketed MAC part.
        /// </summary>
        public override string ToString() => Enum.GetName(typeof(StreamingAccessory), StreamingAccessory) + $" [MAC: {MacAddress}]";
    }
}
