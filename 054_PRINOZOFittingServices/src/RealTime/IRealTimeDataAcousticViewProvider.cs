/*
 * Declares a service that builds an acoustic view from raw real-time instrument values. It takes
 * the coupler mode, fitting formula and preset index that the view then reports.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace PRINOZO.Fitting.Services.RealTime
{
    public interface IRealTimeDataAcousticViewProvider : IFittingService
    {
        IRealTimeDataAcousticView CreateAcousticView(
            DigitalInstrumentValues realTimeData, 
            CouplerMode couplerMode, 
            FittingFormulaName fittingFormula, 
            int presetIndex
            );
    }
}
