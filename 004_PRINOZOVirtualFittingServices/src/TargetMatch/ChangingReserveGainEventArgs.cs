/*
 * Event data carrying one settable flag, AllowReserveGainToChange.
 */
using System;

namespace PRINOZO.VirtualFitting.Services.TargetMatch
{
    public class ChangingReserveGainEventArgs : EventArgs
    {
        public bool AllowReserveGainToChange { get; set; }
    }
}
