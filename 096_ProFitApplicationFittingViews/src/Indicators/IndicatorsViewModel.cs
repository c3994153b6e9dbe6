/*
 * View model that wraps a global indicator container and the composite indicator container the
 * global one exposes. A new instance is created for each import. On activation it subscribes to
 * the global container's navigation request, marks both containers active and selects the first
 * composite indicator. On deactivation it unsubscribes and marks both inactive. Changing
 * ShowGlobalIndicators refreshes the global container's composite collections. A navigation
 * request whose sender is an IndicatorGroup switches to the individual view and selects the
 * matching composite indicator.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingViews.AdjustmentBinding;

namespace ProFit.Application.FittingViews.Indicators
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IndicatorsViewModel : AdjustmentFittingViewModel, IDisposable
    {
        /// <summary>
        /// Ensures that repeated Dispose calls dispose the containers only once through this
        /// instance.
        /// </summary>
        private bool _disposed;
        private bool _showGlobalIndicators = true;

        [ImportingConstructor]
        public IndicatorsViewModel(GlobalIndicatorContainerViewModel globalIndicatorContainerViewModel, IFittingViewModelContext context)
            : base(context)
        {
            GlobalIndicatorContainerViewModel = globalIndicatorContainerViewModel;
            CompositeIndicatorContainerViewModel = globalIndicatorContainerViewModel.CompositeIndicatorContainerViewModel;

            // A new view model starts by clearing any selection left on the container's active
            // indicator.
            if (CompositeIndicatorContainerViewModel.ActiveIndicator != null)
            {
                CompositeIndicatorContainerViewModel.ActiveIndicator.IsSelected = false;
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                GlobalIndicatorContainerViewModel?.Dispose();
                CompositeIndicatorContainerViewModel?.Dispose();
            }
        }

        /// <summary>
        /// Sound card availability is handed unchanged to the composite container.
        /// </summary>
        public void SetSoundAvailable(bool available)
        {
            CompositeIndicatorContainerViewModel.SetSoundCardAvailable(available);
        }

        #region Overrides
        protected override void SetActive()
        {
            base.SetActive();
            // Paired with the removal in SetInactive, so activation and deactivation must
            // alternate to keep exactly one handler attached.
            GlobalIndicatorContainerViewModel.RequestNavigationToCompositeIndicatorView += GlobalIndicatorContainerViewModel_RequestNavigationToCompositeIndicatorView;
            CompositeIndicatorContainerViewModel.IsActive = true;
            GlobalIndicatorContainerViewModel.IsActive = true;
            // If there are no composite indicators, nothing is selected.
            var firstIndicator = CompositeIndicatorContainerViewModel.CompositeIndicators.FirstOrDefault();
            if (firstIndicator != null)
                firstIndicator.IsSelected = true;
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            GlobalIndicatorContainerViewModel.RequestNavigationToCompositeIndicatorView -= GlobalIndicatorContainerViewModel_RequestNavigationToCompositeIndicatorView;
            GlobalIndicatorContainerViewModel.IsActive = false;
            CompositeIndicatorContainerViewModel.IsActive = false;
        }
        #endregion

        #region Public Properties

        public GlobalIndicatorContainerViewModel GlobalIndicatorContainerViewModel { get; }
        public CompositeIndicatorContainerViewModel CompositeIndicatorContainerViewModel { get; }

        public bool ShowGlobalIndicators
        {
            get { return _showGlobalIndicators; }
            set
            {
                // SetProperty returns true only when the value actually changes, so assigning the
                // current value triggers no refresh.
                if (SetProperty(ref _showGlobalIndicators, value))
                {
                    GlobalIndicatorContainerViewModel.RefreshCompositeIndicatorViewModelCollections();
                }
            }
        }
        #endregion

        #region Event Handlers
        private void GlobalIndicatorContainerViewModel_RequestNavigationToCompositeIndicatorView(object sender, EventArgs e)
        {
            // Requests whose sender is not an IndicatorGroup are ignored.
            if (sender is IndicatorGroup selectedIndicatorGroup)
            {
                ShowGlobalIndicators = false;

                // Selects the first composite indicator whose IndicatorGroup equals the sender,
                // after switching away from the global display.
                CompositeIndicatorContainerViewModel.CompositeIndicators
                    .FirstOrDefault(x => x.IndicatorGroup == selectedIndicatorGroup).IsSelected = true;
            }
        }
        #endregion
    }
}
