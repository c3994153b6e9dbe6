/*
 * Adds to an adjustable feature status a factory for the single-side adjustment view model, built
 * for a chosen side and instrument with an event transaction manager.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    internal interface IChangeableFeatureStatus<T> : IAdjustmentFeatureStatus<T>
    {
        MonauralStatusAdjustmentViewModel<T> GetAdjustment(IFittingInstrument fi, FittingSide currentSide, IEventTransactionManager eventTransactionManager);
    }
}
