using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition.Hosting;

using ProFit.Application.Main.Directors.Wpf;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.ExpertAssistant;
using ProFit.Controls.General.WPF;
using ProFit.Controls.CustomMessageCore;

using PFR = ProFit.Framework.Components.UITranslator;
using PFK = ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Director for the expert assistant screen.
    /// </summary>
    internal class ExpertAssistantFormDirector : FittingMainDirector
    {
        #region Member Variables

        /// <summary>
        /// THe view to host.
        /// </summary>
        protected UserControl _view;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of ExpertAssistantFormDirector class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public ExpertAssistantFormDirector(ProFitFittingController controller)
            : base(controller)
        {
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Creates lower content.
        /// </summary>
        /// <returns>The lower content.</returns>
        protected override FrameworkElement CreateLowerContent()
        {
            // The view is created once and reused on later calls, so it keeps its identity across
            // view model changes.
            if (_view == null)
            {
                _view = new ExpertAssistantView();
            }

            return _view;
        }

        /// <summary>
        /// Creates view models
        /// </summary>
        /// <param name="serviceProvider">THe parent service provider.</param>
        /// <returns>The view model.</returns>
        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            // The child container is held only in a local, so this director never disposes it.
            CompositionContainer container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            var VM = container.GetExportedValue<ExpertAssistantViewModel>();

            return VM;
        }

        /// <summary>
        /// Activate the view model.
        /// </summary>
        protected override void ActivateCurrentViewModel()
        {
            // If this is a binaural view model...activate it.
            BinauralFittingViewModel vm = CurrentViewModel as BinauralFittingViewModel;
            // Only binaural view models have an activation flag; any other view model is still
            // bound as the data context below.
            if (vm != null)
            {
                vm.IsActive = true;
            }

            // Assumes CreateLowerContent has already run, since _view is only set there.
            _view.DataContext = CurrentViewModel;
        }

        /// <summary>
        /// Deactivate the view model.
        /// </summary>
        protected override void DeActivateCurrentViewModel()
        {
            // If this is a binaural view model...deactivate it.
            BinauralFittingViewModel vm = CurrentViewModel as BinauralFittingViewModel;
            if (vm != null)
            {
                vm.IsActive = false;
            }
        }

        /// <summary>
        /// Gets the screen title.
        /// </summary>
        /// <returns>Returns the title string.</returns>
        protected override string GetTitle()
        {
            return PFR.GetString(PFK.TPST_EnvmSoundFormScreen_EnvmFrmTitle2);
        }

        /// <summary>
        /// The memories count as incompatible only when a binaural and dedicated music conflict
        /// exists.
        /// </summary>
        protected override bool AreMemoriesIncompatible()
        {
            return BinauralAndDedicatedMusicConflictExists();
        }
        #endregion Protected Methods
    }
}
