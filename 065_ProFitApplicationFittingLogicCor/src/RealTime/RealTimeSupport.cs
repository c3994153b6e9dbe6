/*
 * The real-time support levels: base only, or with input and gain data.
 */
namespace ProFit.Application.FittingLogicCore.RealTime
{
    public enum RealTimeSupport
    {
        BaseRealTime,
        InputAndGain
    }
}
