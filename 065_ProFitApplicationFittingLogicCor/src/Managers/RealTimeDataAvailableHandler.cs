/*
 * The handler signature for the real-time manager's data-available event.
 */
namespace ProFit.Application.FittingLogicCore.Managers
{
    public delegate void RealTimeDataAvailableHandler(object sender, RealTimeDataAvailableEventArgs e);
}
