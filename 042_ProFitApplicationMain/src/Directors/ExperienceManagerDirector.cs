/*
 * Directs the experience manager screen. CreateLowerContent builds an ExperienceManagerView, and
 * CreateViewModel takes the view model from a child container made by the controller. Activation
 * marks that view model active and binds it to the view; deactivation only clears IsActive.
 * Dispose releases the view model if it is disposable, then unbinds the view, the container and
 * the base director. Options settings are switched off for this screen, and every other feature is
 * left to the base director.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.ExperienceManager;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace ProFit.Application.Main.Directors
{
    public class ExperienceManagerDirector : FittingMainDirector
    {
        #region Members

        /// <summary>
        /// Set by CreateLowerContent; null before that and again after Dispose.
        /// </summary>
        private ExperienceManagerView _mainPanel = null;
        /// <summary>
        /// Container the view model was exported from, kept so Dispose can release it; null until
        /// CreateViewModel runs.
        /// </summary>
        private CompositionContainer _Container;

        #endregion

        #region Private Properties

        /// <summary>
        /// Null when the base has no view model or holds one of another type.
        /// </summary>
        private ExperienceManagerViewModel CurrentViewModel
        {
            get
            {
                return base.CurrentViewModel as ExperienceManagerViewModel;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null until CreateLowerContent has run, and again after Dispose.
        /// </summary>
        internal ExperienceManagerView GetView()
        {
            return _mainPanel;
        }

        #endregion

        #region Constructor
        public ExperienceManagerDirector(ProFitFittingController controller)
            : base(controller)
        {
        }
        #endregion

        #region Protected Methods

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.stxtExperienceManagerTitle);
        }

        protected override FrameworkElement CreateLowerContent()
        {
            _mainPanel = new ExperienceManagerView();

            // Clearing any local Width and Height lets the view size to its host.
            _mainPanel.ClearValue(Grid.WidthProperty);
            _mainPanel.ClearValue(Grid.HeightProperty);

            return _mainPanel;
        }

        public override void Show()
        {
            base.Show();
        }

        public override void Hide()
        {
            base.Hide();
        }

        public override void Dispose()
        {

            if (_mainPanel != null)
            {
                // Only a disposable view model is disposed, but the binding is always cleared so
                // the view keeps no reference to it.
                if (_mainPanel.DataContext is IDisposable)
                {
                    ((IDisposable)_mainPanel.DataContext).Dispose();
                }
                _mainPanel.DataContext = null;
                _mainPanel = null;
            }
            
            // Null-conditional because the container exists only once CreateViewModel has run.
            _Container?.Dispose();

            base.Dispose();
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // OptionsSettings is the one feature turned off here.
            switch (feature)
            {
                case FittingFeatures.OptionsSettings:
                    return false;
                default:
                    return base.IsFeatureAvailable(feature);
            }
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            // The provider is cast with as, so a provider of any other type reaches the controller
            // as null.
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            return _Container.GetExportedValue<ExperienceManagerViewModel>();
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                // IsActive tracks activation; DeActivateCurrentViewModel sets it back to false.
                CurrentViewModel.IsActive = true;
            }
            // _mainPanel must already exist here, so CreateLowerContent has to run before
            // activation. A null view model just clears the binding.
            _mainPanel.DataContext = CurrentViewModel;
            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
            base.DeActivateCurrentViewModel();
        }
        #endregion

    }
}
