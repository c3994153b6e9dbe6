/*
 * Supplies the Mersenne send-status command code, 0x07, to the shared
 * refresh-status-by-send-status command; the optional connection and status buffer pass unchanged
 * to the base constructor.
 */
namespace PRINOZO.FCP.Protocols.SSI.Mersenne.Commands
{
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

    public class MersenneSsiRefreshStatusBySendStatusCommand : RefreshStatusBySendStatusCommand
    {
        public static readonly byte MersenneSsiSendStatusCommandCode = 0x07;

        public MersenneSsiRefreshStatusBySendStatusCommand(IDeviceExchangeConnection connection = null, IStatusBuffer statusBuffer = null)
            : base(MersenneSsiSendStatusCommandCode, connection, statusBuffer)
        {
        }
    }
}
