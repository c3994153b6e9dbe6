/*
 * Base class for summary status entries that are backed by one IAdjustment<T>. Subclasses supply
 * the support check, the name, the navigation and the adjustment lookup. The base class turns the
 * adjustment's label for its current position into status text, and it adds or removes a handler
 * on the adjustment's PositionChanged event.
 */
using System;
using System.Windows.Input;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    internal abstract class AdjustmentFeatureStatus<T> : IAdjustmentFeatureStatus<T>
    {
        public abstract bool IsSupportedBy(IVirtualHearingAid vha);
        public abstract string GetName(IVirtualHearingAid vha);
        public abstract ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel);
        protected abstract IAdjustment<T> GetAdjustment(IVirtualHearingAid vha);

        public virtual string GetStatus(IFittingInstrument fi)
        {
            // An unsupported instrument gives an empty string, and the adjustment is never looked
            // up.
            if (!IsSupportedBy(fi.VirtualHearingAid))
                return string.Empty;

            return GetAdjustment(fi.VirtualHearingAid).GetCatLabelForCurrentPosition();
        }

        public void BindToStatusChanged(IFittingInstrument fi, EventHandler<PositionChangedEventArgs<T>> eventHandler)
        {
            var adjustment = GetAdjustment(fi.VirtualHearingAid);

            // A missing adjustment makes binding a silent no-op.
            if (adjustment != null)
                adjustment.PositionChanged += eventHandler;
        }

        /// <summary>
        /// Removal only works with the same handler instance that was passed to
        /// BindToStatusChanged.
        /// </summary>
        public void UnBindFromStatusChanged(IFittingInstrument fi, EventHandler<PositionChangedEventArgs<T>> eventHandler)
        {
            var adjustment = GetAdjustment(fi.VirtualHearingAid);

            if (adjustment != null)
                adjustment.PositionChanged -= eventHandler;
        }
    }
}
