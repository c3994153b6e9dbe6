/*
 * Reports whether the active view supports a given fitting feature, and raises
 * SupportedFittingFeaturesChanged whenever the application controller reports a view change. The
 * constructor subscribes to AppController.Instance.ViewChanged, OnViewChanged forwards to
 * FireSupportedFeaturesChanged, and Dispose detaches and drops all listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using Shared.Framework.Components;

namespace ProFit.Application.Main
{
    [Export(typeof(IFittingFeatureSupportService))]
    public class FittingFeatureSupportService : IFittingFeatureSupportService, IDisposable
    {
        #region IFittingFeatureSupportService

        [ImportingConstructor]
        public FittingFeatureSupportService()
        {
            // The instance stays attached to the singleton controller until Dispose runs.
            AppController.Instance.ViewChanged += OnViewChanged;
        }

        public bool IsSupportedByActiveView(FittingFeatures feature)
        {
            var view = AppController.Instance.ActiveView as IFittingView;
            // An active view that is not an IFittingView, or no view at all, supports no feature.
            return view != null && view.SupportsFeature(feature);
        }

        private WeakMulticastDelegate<EventHandler> _supportedFittingFeaturesChanged;

        [WeakEvent("_supportedFittingFeaturesChanged")]
        public event EventHandler SupportedFittingFeaturesChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _supportedFittingFeaturesChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _supportedFittingFeaturesChanged, value); }
        }

        public void FireSupportedFeaturesChanged()
        {
            // With no subscribers the field is null, so nothing is raised.
            if (_supportedFittingFeaturesChanged != null)
                _supportedFittingFeaturesChanged.Invoke.Invoke(this, System.EventArgs.Empty);
        }


        #endregion

        void OnViewChanged(object o, ViewChangedEventArgs e)
        {
            FireSupportedFeaturesChanged();
        }

        public void Dispose()
        {
            AppController.Instance.ViewChanged -= OnViewChanged;
            // Clearing the field drops every subscriber, so later fires do nothing.
            _supportedFittingFeaturesChanged = null;
        }
    }
}
