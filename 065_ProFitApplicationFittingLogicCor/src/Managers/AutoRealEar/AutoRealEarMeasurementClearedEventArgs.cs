/*
 * Carries the FittingSide whose AutoRealEar measurement was cleared to the event's subscribers.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar;

public class AutoRealEarMeasurementClearedEventArgs: EventArgs
{
    public AutoRealEarMeasurementClearedEventArgs(FittingSide side)
    {
        Side = side;
    }

    public FittingSide Side { get; }
}
