/*
 * Passes the Marconi wireless enable and disable auto-execute command codes to the shared toggle
 * base class. All behaviour comes from that base.
 */
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiWssiAutoExecuteEnabledStatusToggle : CommonAutoExecuteEnabledStatusToggle {
        /// <summary>
        /// Given to the base as the enable code. The code below is given as the disable code.
        /// </summary>
        private const byte MarconiEnableAutoExecuteCommandCode = 0x50;
        private const byte MarconiDisablenableAutoExecuteCommandCode = 0x51;

        public MarconiWssiAutoExecuteEnabledStatusToggle() : base(
                MarconiEnableAutoExecuteCommandCode, MarconiDisablenableAutoExecuteCommandCode) {
        }
    }
}
