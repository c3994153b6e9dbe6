/*
 * Adds to a feature status the ability to attach and detach a handler for position changes of the
 * feature on a given fitting instrument.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    internal interface IAdjustmentFeatureStatus<T> : IFeatureStatus<T>
    {
        void BindToStatusChanged(IFittingInstrument fi, EventHandler<PositionChangedEventArgs<T>> eventHandler);
        void UnBindFromStatusChanged(IFittingInstrument fi, EventHandler<PositionChangedEventArgs<T>> eventHandler);
    }
}
