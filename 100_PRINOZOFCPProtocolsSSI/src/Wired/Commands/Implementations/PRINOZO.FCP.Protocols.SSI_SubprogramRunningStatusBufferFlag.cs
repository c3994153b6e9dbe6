/*
 * Reports whether a subprogram is running by reading one bit of a status buffer through
 * BitFlagStatusEntry. The default mask 0x0020 is bit 5, and IsSubprogramRunning is true exactly
 * when the base reports that bit as set.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class SubprogramRunningStatusBufferFlag : BitFlagStatusEntry, ISubprogramRunningStatus
    {
        public SubprogramRunningStatusBufferFlag(ulong bit = 0x0020)
            : base(bit)
        {
        }

        public bool IsSubprogramRunning
        {
            get
            {
                return IsStatusSet;
            }
        }
    }
}
