/*
 * Shows a remote-care cloud view as a fitting screen with no graph. CreateLowerContent builds the
 * view and stores it in _view. CreateViewModel assembles the view model from the global
 * controller's communications view model and its three cloud managers. Activation and deactivation
 * toggle the view model's IsActive flag. ActivateCurrentViewModel reads _view, so it relies on
 * CreateLowerContent having run first.
 */
using ProFit.Application.GlobalViews.Cloud.RemoteCare;
using ProFit.Application.MVC;
using System;
using System.Windows;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class TeleHearDirector : NonGraphFittingScreenDirector
    {
        private CloudRemoteCareView _view;
        /// <summary>
        /// The cast yields null when the base view model is of another type, which is why the
        /// activation methods check it before use.
        /// </summary>
        private CloudRemoteCareViewModel CurrentViewModel => base.CurrentViewModel as CloudRemoteCareViewModel;

        public TeleHearDirector(ProFitFittingController fittingController)
            : base(fittingController)
        {
        }

        protected override string GetTitle() => string.Empty;

        /// <summary>
        /// A NaN height lets WPF size the view to its content. The width stays fixed at 200 and the
        /// view is pinned to the left edge.
        /// </summary>
        protected override FrameworkElement CreateLowerContent() => _view = new CloudRemoteCareView()
        {
            Width = 200,
            Height = double.NaN,
            Margin = new Thickness(50, 54, 0, 42),
            HorizontalAlignment = HorizontalAlignment.Left,
            ShowTitle = false,
        };

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            var proFitController = ProFitController.Instance;
            // If the current communications view is not a CommunicationsView, the null-conditional
            // access passes null for the communications view model.
            return new CloudRemoteCareViewModel((proFitController.CommunicationsController.CurrentView as CommunicationsView)?.CommunicationsViewModel,
                                                 proFitController.CloudServiceManager, proFitController.CloudModelManager, proFitController.CloudRemoteSessionManager);
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
                CurrentViewModel.IsActive = true;
            // The DataContext is assigned even when CurrentViewModel is null, which clears the
            // view's binding source.
            _view.DataContext = CurrentViewModel;
            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
                CurrentViewModel.IsActive = false;
            base.DeActivateCurrentViewModel();
        }

        /// <summary>
        /// Both overrides report no incompatibility for this screen.
        /// </summary>
        protected override bool AreCircuitsIncompatible() => false;
        protected override bool BinauralAndCircuitsAreIncompatible() => false;
    }
}
