/*
 * Declares a disposable service that returns a real-time snapshot for a given coupler mode,
 * fitting formula and preset index.
 */
using System;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.Fitting.Services.RealTime
{
    public interface IRealTimeService : IFittingService, IDisposable
    {
        IRealTimeData GetRealTimeSnapshot(CouplerMode couplerMode, FittingFormulaName fittingFormula, int presetIndex);
    }
}
