/*
 * Event arguments carrying a PowerOffReason value, fixed in the constructor and exposed through a
 * read-only property.
 */
using System;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    public class NoahLinkPowerOffEventArgs : EventArgs
    {
        public NoahLinkPowerOffEventArgs(PowerOffReason reason)
        {
            this.Reason = reason;
        }

        public PowerOffReason Reason { get; }
    }
}
