/*
 * Runs a live fitting session that owns exactly one FittingController. One constructor starts from
 * a new binaural fitting condition. The other rebuilds the condition from a stored office system
 * session and also calls StartFitting. Disposal tears down the fitting controller and then the
 * base session.
 */
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.OfficeSystem.Items;

namespace ProFit.Application.MVC
{
    public class LiveFittingSessionController : SessionControllerBase
    {
        #region Fields

        /// <summary>
        /// Set in both constructors and cleared by DisposeFitting.
        /// </summary>
        private FittingController _fittingController;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The new session object is assigned before the fitting controller is created and
        /// initialized with the given condition.
        /// </summary>
        public LiveFittingSessionController(AppController parent, BinauralFittingCondition condition)
            : base(parent)
        {
            OfficeSystemFittingSession = new OfficeSystemFittingSession();

            _fittingController = AppController.Instance.CreateFittingController(this);

            _fittingController.InitializeFitting(condition);

            OnFittingControllerInitialized();
        }

        /// <summary>
        /// Unlike the other constructor, this one calls StartFitting once the controller has been
        /// initialized.
        /// </summary>
        public LiveFittingSessionController(AppController parent, IOfficeSystemFittingSession session)
            : base(parent)
        {
            OfficeSystemFittingSession = session;

            _fittingController = AppController.Instance.CreateFittingController(this);

            _fittingController.InitializeFitting(LoadedFromOfficeSystemFittingCondition.CreateLoadedFromOfficeSystemBinauralFittingCondition(session));

            OnFittingControllerInitialized();

            StartFitting();
        }

        #endregion Constructors

        #region Properties

        public override FittingController FittingController
        {
            get { return _fittingController; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The field is nulled after disposal, so a second call skips the controller and the
        /// Model-null checks downstream return false.
        /// </summary>
        protected override void DisposeFitting()
        {
            base.DisposeFitting();
            if (_fittingController != null)
            {
                _fittingController.Dispose();
                _fittingController = null;
            }
        }

        /// <summary>
        /// DisposeFitting runs before base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            DisposeFitting();

            base.Dispose();
        }

        public override bool IsModelInitialized
        {
            get
            {
                // Returns false while the controller or its model is missing.
                return _fittingController?.Model?.Initialized ?? false;
            }
        }

        /// <summary>
        /// Navigation to selection goes ahead only if the parent agrees to exit the session; if it
        /// refuses, Cancelled is returned and nothing else happens.
        /// </summary>
        internal override NavigationResult NavigateToSelection(SelectionViewType viewType)
        {
            if (!Parent.AttemptExitSession())
            {
                return NavigationResult.Cancelled;
            }

            return AppController.Instance.NavigateToSelection(viewType);
        }

        #endregion Methods
    }
}
