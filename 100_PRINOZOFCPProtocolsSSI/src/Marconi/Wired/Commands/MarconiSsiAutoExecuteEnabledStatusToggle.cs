/*
 * Derives an auto-execute toggle for the Marconi SSI variant by handing the shared base its enable
 * code 0x50 and disable code 0x51, in that order.
 */
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wired.Commands
{
    public class MarconiSsiAutoExecuteEnabledStatusToggle : CommonAutoExecuteEnabledStatusToggle
    {
        private const byte MarconiEnableAutoExecuteCommandCode = 0x50;
        private const byte MarconiDisablenableAutoExecuteCommandCode = 0x51;

        public MarconiSsiAutoExecuteEnabledStatusToggle() : base(MarconiEnableAutoExecuteCommandCode, MarconiDisablenableAutoExecuteCommandCode) { }
    }
}
