/*
 * Lets callers ask whether the active view supports a fitting feature, fire a change notification,
 * and subscribe to that notification.
 */
using System;
using ProFit.Application.MVC;

namespace ProFit.Application.FittingViews
{
    public interface IFittingFeatureSupportService
    {
        event EventHandler SupportedFittingFeaturesChanged;

        bool IsSupportedByActiveView(FittingFeatures feature);

        void FireSupportedFeaturesChanged();
    }
}
