/*
 * Event data naming which pairing slot and which hearing-aid side changed; the slot index is
 * stored as given, with no range check.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;
namespace PRINOZO.VirtualFitting.Features.Accessories
{
    public class PairingStatusChangedEventArgs : EventArgs
    {
        public PairingStatusChangedEventArgs(int slotIndex, HearingAidSide side)
        {
            SlotIndex = slotIndex;
            Side = side;
        }

        public int SlotIndex { get; }
        public HearingAidSide Side { get; }
    }
}
