/*
 * Reports whether the user interface is enabled by testing one status buffer bit through
 * BitFlagStatusEntry. The default mask 0x4000 is bit 14, and IsUserInterfaceEnabled mirrors
 * IsStatusSet.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class UserInterfaceStatusBufferFlag : BitFlagStatusEntry, IUserInterfaceEnabledStatus
    {
        public UserInterfaceStatusBufferFlag(ulong bit = 0x4000)
            : base(bit)
        {
        }

        public bool IsUserInterfaceEnabled
        {
            get
            {
                return IsStatusSet;
            }
        }
    }
}
