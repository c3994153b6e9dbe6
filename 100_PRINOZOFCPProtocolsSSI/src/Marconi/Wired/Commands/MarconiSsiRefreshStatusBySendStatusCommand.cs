/*
 * Binds the shared send-status refresh command to Marconi status code 0x63. When
 * MarconiSsiProtocol builds it without arguments, its connection and status buffer stay null until
 * the dependency resolver fills them.
 */
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wired.Commands
{
    public class MarconiSsiRefreshStatusBySendStatusCommand : RefreshStatusBySendStatusCommand
    {
        public static readonly byte MarconiSsiSendStatusCommandCode = 0x63;
        public MarconiSsiRefreshStatusBySendStatusCommand(IDeviceExchangeConnection connection = null, IStatusBuffer statusBuffer = null) : base(MarconiSsiSendStatusCommandCode, connection, statusBuffer) { }
    }
}
