/*
 * Drives product selection for a select-products session. It subscribes to every selection side's
 * StateChanging and StateChanged events, vetoing changes while a fitting view is active and
 * resetting the session after a change. A FittingController is created lazily on first access and
 * can be disposed for recreation. While that controller is initialized, navigation briefly
 * detaches StateChanged so the navigation itself does not reset the session.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;
using SimpleCustomWpfMessageBox = ProFit.Controls.CustomMessageCore.SimpleCustomWpfMessageBox;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;
using CustomMessageBoxIcon = ProFit.Controls.CustomMessageCore.CustomMessageBoxIcon;
using FittingSide = ProFit.Framework.Components.FittingSide;

namespace ProFit.Application.MVC
{
    public class SelectionController : Controller<SelectionModel, ISelectionView, SelectionViewType, SelectProductsSessionController>
    {
        #region Fields

        /// <summary>
        /// Null until the FittingController property is first read, and again after
        /// DisposeFittingController.
        /// </summary>
        private FittingController _FittingController;

        #endregion Fields

        #region Constructors

        public SelectionController(SelectProductsSessionController parent) : base(parent)
        {
            Model.SelectionManager.Selections.ForEach(s =>
                {
                    s.StateChanging += SelectionManagerSide_StateChanging;
                    s.StateChanged += SelectionManagerSide_StateChanged;
                });
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Starts as Left and is replaced only after SetCurrentSelection succeeds.
        /// </summary>
        public FittingSide InvalidSide { get; private set; } = FittingSide.Left;

        public bool IsFittingControllerInitialized
        {
            get
            {
                // False while the fitting controller or its model does not exist.
                return _FittingController?.Model?.Initialized ?? false;
            }
        }

        #endregion Properties

        public override void Dispose()
        {
            // Detaches the two handlers added in the constructor from every selection side.
            Model.SelectionManager.Selections.ForEach(s =>
            {
                s.StateChanging -= SelectionManagerSide_StateChanging;
                s.StateChanged -= SelectionManagerSide_StateChanged;
            });
            base.Dispose();
        }

        #region Object Methods

        protected override ISelectionView CreateView(SelectionViewType viewType)
        {
            return AppController.Instance.ViewFactory.CreateSelectionView(this, viewType);
        }

        #endregion Object Methods

        #region Methods

        /// <summary>
        /// Lazily creates the fitting controller with the parent session controller as its parent;
        /// later reads return the same instance.
        /// </summary>
        internal FittingController FittingController
        {
            get
            {
                if (_FittingController == null)
                {
                    _FittingController = AppController.Instance.CreateFittingController(Parent);
                }

                return _FittingController;
            }
        }

        internal void DisposeFittingController()
        {
            _FittingController?.Dispose();
            // Clearing the field makes the next FittingController read create a new controller.
            _FittingController = null;
        }

        public override NavigationResult NavigateToView(SelectionViewType type)
        {
            // The flag is read once, so the finally block re-attaches exactly what was detached,
            // even if initialization changes during navigation.
            var isFittingControllerInitialized = IsFittingControllerInitialized;
            try
            {
                if (isFittingControllerInitialized)
                {
                    Model.SelectionManager.Selections.ForEach(s => s.StateChanged -= SelectionManagerSide_StateChanged);
                }
                // The finally block restores the StateChanged handlers whether navigation returns
                // or throws.
                return base.NavigateToView(type);
            }
            finally
            {
                if (isFittingControllerInitialized)
                {
                    Model.SelectionManager.Selections.ForEach(s => s.StateChanged += SelectionManagerSide_StateChanged);
                }
            }
        }

        private void SelectionManagerSide_StateChanging(object sender, CancelEventArgs e)
        {
            // Cancels any selection change while the grandparent's active view is a fitting view
            // and allows it otherwise.
            e.Cancel = Parent.Parent.ActiveView is IFittingView;
        }

        private void SelectionManagerSide_StateChanged(object sender, Side side)
        {
            Parent.ResetSession();
        }

        /// <summary>
        /// Applies the chosen hearing aids and records the side the model reports as invalid. The
        /// view is alerted about that side before InvalidSide is updated.
        /// </summary>
        internal void SetCurrentSelection(IReadOnlyPair<IOfficeSystemHearingAid> hearingAids)
        {
            try
            {
                Model.SetCurrentSelection(hearingAids, out var invalidSide);
                Parent.CurrentView.AlertToInvalidSelectionsButWillProceed(invalidSide);

                InvalidSide = invalidSide;
            }
            catch (NotSupportedException)
            {
                throw;
            }
            catch (CommunicationsException)
            {
                throw;
            }
            catch (ProductSelectionDeserializedProductNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var logger = BasicLogManager.GetLogger(GetType());
                logger.Error($"An error has occurred setting an initial item - Session = {hearingAids.FirstOrDefault()?.CreateDateUtc:O}", ex);
                Parent.CurrentView.AlertToErrorWithInitialItem();
            }
        }

        /// <summary>
        /// A deserialization failure is logged, shown to the user, and then turned into
        /// CancelException. Only an exception thrown while the call returns its task reaches this
        /// catch; a fault stored in the task reaches whoever awaits it.
        /// </summary>
        internal Task<BinauralFittingCondition> CreateFittingConditionAsync(IOfficeSystemFittingSession retrievedSession)
        {
            try
            {
                return Model.CreateFittingConditionAsync(retrievedSession);
            }
            catch (UnableToDeserializeFittingException e)
            {
                BasicLogManager.GetLogger(GetType()).Info("Unable to load fitting from office system", e);

                SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CFC407B0_5D1A_47CA_8794_8E2C1A41FD23), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.D4C834CF_7DAF_4A15_BF1F_4E5251AADC88),
                    MessageBoxButtons.OK, CustomMessageBoxIcon.BadOperation);
                throw new CancelException();
            }
        }

        #endregion Methods
    }
}
