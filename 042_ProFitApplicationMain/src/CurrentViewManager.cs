using PRINOZO.App.HearingAid;
using ProFit.Application.MVC;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Definition of CurrentViewManager.
    /// </summary>
    public class CurrentViewManager
    {
        /// <summary>
        /// Created lazily on first access with no locking, so it assumes access from a single
        /// thread such as the UI thread.
        /// </summary>
        private static CurrentViewManager _Instance;

        private CurrentViewManager()
        {
        }

        public static CurrentViewManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new CurrentViewManager();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// True when the current view is a FittingModel.  Meant for things like
        /// remote commands to prevent operations with the HI when the user is not
        /// in a fitting.
        /// </summary>
        public bool IsInFitting
        {
            get
            {
                // If the app controller is not a NavigationController, the null-conditional gives
                // null and the result is false rather than an exception.
                return (ProFit.Application.MVC.AppController.Instance as NavigationController)?.ActiveView is IFittingView;
            }
        }

        /// <summary>
        /// Since ProFit doesn't have a Preferences window, this is a way to keep track of this value across the lifetime of the app.
        /// </summary>
        public bool SuppressRecoveryDialog
        {
            get
            {
                return AppController.Instance.SuppressRecoveryDialog;
            }
        }

        /// <summary>
        /// Same as ProFitController.Instance.TopMostView.GetController(),
        /// but converted to a ProFitFittingController and containing null handling.
        /// </summary>
        public ProFitFittingController BoundFittingController
        {
            get
            {
                // Gives null when the top view's controller is not a ProFitFittingController;
                // TopMostView itself is not checked for null.
                return ProFitController.Instance.TopMostView.GetController() as ProFitFittingController;
            }
        }

        /// <summary>
        /// Same as ProFitController.Instance.TopMostView.GetModel(),
        /// but converted to a ProFit.Application.MVC.FittingModel and containing null handling.
        /// </summary>
        public FittingModel BoundFittingState
        {
            get
            {
                // Gives null when the top view's model is not a FittingModel, so callers must
                // check before use.
                return ProFitController.Instance.TopMostView.GetModel() as FittingModel;
            }
        }

    }
}
