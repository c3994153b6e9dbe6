using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Implementation of the director for the acoustic analyzer fitting screen.
    /// </summary>
    public class AcousticAnalyzerDirector : NonGraphFittingScreenDirector
    {
        // view for the lower part of the fitting screen
        private UserControl mainView;

        /// <summary>
        /// Initializes a new AcousticAnalyzerDirector instance.
        /// </summary>
        /// <param name="fittingController">
        /// The FittingController used by the fitting screen.
        /// </param>
        public AcousticAnalyzerDirector(ProFitFittingController fittingController)
            : base(fittingController)
        {}

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UIToolsEnvironmentManagerTabCaption);
        }

        /// <summary>
        /// Width and Height of NaN mean Auto in WPF, so the view sizes to its container. The view
        /// is kept in mainView because activation later sets its DataContext.
        /// </summary>
        protected override FrameworkElement CreateLowerContent()
        {
            return mainView = new SoundManagerView() { Width = double.NaN, Height = double.NaN };
        }

        /// <summary>
        /// Gets the typed CurrentViewModel.
        /// </summary>
        private AdjustmentFittingViewModel CurrentAdjustmentFittingViewModel
        {
            get { return CurrentViewModel as AdjustmentFittingViewModel; }
        }

        /// <summary>
        /// This method adds the Import values of the module for the acoustic analyzer fitting screen.
        /// </summary>
        /// <returns>
        /// The view model of the acoustic analyzer fitting screen.
        /// </returns>
        protected override object CreateViewModel(System.IServiceProvider serviceProvider)
        {
            // Each view model is composed in its own child container, so its exports stay separate
            // from other fitting screens.
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);

            // The flag must be exported before SoundManagerViewModel is resolved, because its
            // imports are satisfied from this container at that point.
            AttributedModelServices.ComposeExportedValue(_Container, "AllowCustomMemoriesInSoundManager", true);

            return _Container.GetExportedValue<SoundManagerViewModel>();
        }

        /// <summary>
        /// The DataContext is assigned even when the view model is not an
        /// AdjustmentFittingViewModel; in that case it becomes null.
        /// </summary>
        protected override void ActivateCurrentViewModel()
        {
            if (CurrentAdjustmentFittingViewModel != null)
            {
                CurrentAdjustmentFittingViewModel.IsActive = true;
            }

            mainView.DataContext = CurrentAdjustmentFittingViewModel;
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentAdjustmentFittingViewModel != null)
            {
                CurrentAdjustmentFittingViewModel.IsActive = false;
            }

            base.DeActivateCurrentViewModel();
        }
    }
}
