/*
 * Builds one ear's device-update process from an instrument and a reconnection plan. It also
 * builds per-side message handlers for the initial and secondary disconnects, and names a logging
 * category.
 */
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    public interface IDeviceUpdateFactory
    {
        string LoggingCategory { get; }

        IMonauralLongRunningProcess CreateMonauralLongRunningProcess(
            IFittingInstrument fittingInstrument,
            IReconnectHearingAidPlan reconnectionPlan);

        ISideAwareMessageHandler CreateInitialDisconnectedMessageHandler(FittingSide fittingSide);

        ISideAwareMessageHandler CreateSecondaryDisconnectedMessageHandler(FittingSide fittingSide);
    }
}
