/*
 * Fills the fitting main director's hooks for the gain acclimation page. CreateLowerContent builds
 * the view, and CreateViewModel resolves a GainAcclimationViewModel from a fitting child
 * container. The activate and deactivate overrides flip the view model's IsActive flag, and
 * activation also binds the view model to the view. The view and the child container are kept in
 * fields so that Dispose can release the bound data context and then the container.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Automation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.GainAcclimation;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using PRINOZO.App.HearingAid;

namespace ProFit.Application.Main.Directors
{
    public class GainAcclimationDirector: FittingMainDirector
    {
        private GainAcclimationView _MainPanel;
        private CompositionContainer _Container;

        /// <summary>
        /// Returns null until CreateLowerContent has run, and again after Dispose.
        /// </summary>
        internal GainAcclimationView GetView()
        {
            return _MainPanel;
        }

        /// <summary>
        /// Initializes a new instance of the GainAcclimationDirector class.
        /// </summary>
        /// <param name="controller"></param>
        public GainAcclimationDirector(ProFitFittingController controller) : base(controller)
        {
        }

        /// <summary>
        /// Returns the title
        /// </summary>
        /// <returns></returns>
        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingMainMenuTabMyCHOICESfittingGainAcclimation);
        }

        /// <summary>
        /// Returns the content panel
        /// </summary>
        /// <returns></returns>
        protected override FrameworkElement CreateLowerContent()
        {
            _MainPanel = new GainAcclimationView();

            // Removing any local Width and Height the view sets on itself lets it take its size
            // from the layout that hosts it.
            _MainPanel.ClearValue(FrameworkElement.WidthProperty);
            _MainPanel.ClearValue(FrameworkElement.HeightProperty);

            return _MainPanel;
        }

        /// <summary>
        /// Performs show procedures;
        /// </summary>
        public override void Show()
        {
            base.Show();
        }

        /// <summary>
        /// Performs hide procedures
        /// </summary>
        public override void Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// Disposes of this object
        /// </summary>
        public override void Dispose()
        {
            if (_MainPanel != null)
            {
                // The data context is the view model assigned in ActivateCurrentViewModel, and it
                // is disposed only if it implements IDisposable.
                if (_MainPanel.DataContext is IDisposable)
                {
                    ((IDisposable)_MainPanel.DataContext).Dispose();
                }
                _MainPanel.DataContext = null;
                _MainPanel = null;
            }

            // The container is disposed after the panel has let go of its view model, and it is
            // null if CreateViewModel never ran.
            _Container?.Dispose();

            base.Dispose();
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // This page reports the gain acclimation feature as unavailable, and every other
            // feature is answered by the base director.
            if (feature == FittingFeatures.GainAcclimation)
            {
                return false;
            }

            return base.IsFeatureAvailable(feature);
        }

        /// <summary>
        /// The as cast yields null when there is no view model or it has another type, which is why
        /// the activation hooks check it.
        /// </summary>
        private GainAcclimationViewModel CurrentViewModel => base.CurrentViewModel as GainAcclimationViewModel;

        /// <summary>
        /// Creates a specific view model.
        /// </summary>
        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            // The as cast passes null when the provider is not a DataContextServiceProvider.
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            return _Container.GetExportedValue<GainAcclimationViewModel>();
        }

        /// <summary>
        /// Activates the current view model.
        /// </summary>
        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }

            // This is assigned even when the view model is null, and it requires _MainPanel to
            // exist, so CreateLowerContent must have run before activation.
            _MainPanel.DataContext = CurrentViewModel;
            base.ActivateCurrentViewModel();
        }

        /// <summary>
        /// De-activates the current view model.
        /// </summary>
        protected override void DeActivateCurrentViewModel()
        {
            // Only the flag is cleared here, and the panel keeps its data context.
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }

            base.DeActivateCurrentViewModel();
        }
    }

}
