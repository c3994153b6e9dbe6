/*
 * Reports whether real-time captures exist for the given fitting side.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    public interface IRealTimeCaptureManager
    {
        bool DoRealTimeCapturesExist(FittingSide side);
    }
}
