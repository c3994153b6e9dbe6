/*
 * Builds the get-started screen and its view model on the first Show and reuses them on every
 * later Show, marking the view model active while the screen is added to InspireView and inactive
 * once Hide removes it. The cloud managers it hands to that view model are read from the main
 * controller only when cloud remote programming is supported, and are null otherwise. IsViewType
 * also claims the patient-selection fitting view type.
 */
using System;
using ProFit.Application.MVC;
using ProFit.Application.Main.Directors;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.GlobalViews.GetStarted;
using ProFit.Framework.Utils;
using ProFit.RemoteProgramming.Data;
using ProFit.Framework.Configuration;

namespace ProFit.Application.Main
{
    public class WelcomeView : AbstractView<WelcomeModel, WelcomeController, WelcomeViewType>, IWelcomeView, IDirector
    {
        /// <summary>
        /// Private fields
        /// </summary>
        private GetStartedView _getStartedView;

        /// <summary>
        /// Set together with _getStartedView inside Show and kept for the life of this view.
        /// </summary>
        private GetStartedViewModel _getStartedViewModel;

        /// <summary>
        /// Controller of main application
        /// </summary>
        private static ProFitController ProFitController => ProFitController.Instance;

        /// <summary>
        /// Initialize view with controller
        /// </summary>
        /// <param name="controller">Controller of this view</param>
        public WelcomeView(WelcomeController controller) : base(controller, WelcomeViewType.Standard)
        {

        }

        /// <summary>
        /// Matches either WelcomeViewType.Standard or FittingViewType.PatientSelection; any other
        /// value, including null, returns false.
        /// </summary>
        public override bool IsViewType(Object type)
        {
            if (type is WelcomeViewType && (WelcomeViewType)type == WelcomeViewType.Standard)
				return true;
			else if (type is FittingViewType && (FittingViewType)type == FittingViewType.PatientSelection)
				return true;

			return false;
        }

        /// <summary>
        /// Gets the communications view model
        /// </summary>
        /// <returns>The cached communication view model</returns>
        public static CommunicationsViewModel GetCommunicationsViewModel()
        {
            // Yields null when the communications controller's current view is not a
            // CommunicationsView.
            return (AppController.Instance.CommunicationsController.CurrentView as CommunicationsView)?.CommunicationsViewModel;
        }

        /// <summary>
        /// Show the welcome screen
        /// </summary>
        public void Show(IView oldView)
        {
            // Read on each Show, but only passed to the view model on the first one.
            var communicationsViewModel = GetCommunicationsViewModel();

            // If our view is not built, then build it
            if (_getStartedView == null)
            {
                // The availability provider itself is always passed, even when the managers below
                // are null.
                var featureAvailabilityProvider = ProFitController.CloudFeatureAvailabilityProvider;
                var cloudServiceManager = GetIfCloudRemoteProgrammingIsSupported(() => ProFitController.CloudServiceManager);
                var modelManager = GetIfCloudRemoteProgrammingIsSupported(() => ProFitController.CloudModelManager);
                var remoteSessionManager = GetIfCloudRemoteProgrammingIsSupported(() => ProFitController.CloudRemoteSessionManager);

                // Build our welcome view
                _getStartedView = new GetStartedView();

                // Later Shows skip this block, so these arguments are captured once and reused.
                _getStartedViewModel = new GetStartedViewModel(communicationsViewModel,
                    featureAvailabilityProvider,
                    remoteSessionManager,
                    cloudServiceManager,
                    modelManager,
                    Main.ProFitController.Instance.View.OpenChangePatientCommand,
                    Main.ProFitController.Instance.View.NavViewModel.AudiogramButton);

                _getStartedView.DataContext = _getStartedViewModel;
            }

            _getStartedViewModel.IsActive = true;

            // Show our welcome view
            this.InspireView.AddContent(_getStartedView);
        }

        /// <summary>
        /// Hide the welcome screen
        /// </summary>
        public void Hide(IView newView)
        {
            // Expects Show to have run first, since both fields are only assigned there.
            this.InspireView.RemoveContent(_getStartedView);
            _getStartedViewModel.IsActive = false;
        }

        /// <summary>
        /// Calls the delegate only when the feature is supported, so the wrapped property is never
        /// read otherwise and null is returned instead.
        /// </summary>
        private static T GetIfCloudRemoteProgrammingIsSupported<T>(Func<T> predicate) where T : class
        {
            return ProFitController.CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported ? predicate(): null;
        }
    }
}
