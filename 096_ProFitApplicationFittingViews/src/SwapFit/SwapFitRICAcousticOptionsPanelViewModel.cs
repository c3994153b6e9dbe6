/*
 * Extends the BTE acoustic options panel for swap fit with RIC receiver handling. It takes the
 * receiver type and matrix adjustments from the receiver change side manager, tracks a
 * resistive-ID receiver flag and tracks whether a receiver change was left incomplete.
 * SubscribeToAdjustments and UnsubscribeFromAdjustments hook and release those adjustments and the
 * manager's events. SetActive decides whether an incomplete change should be resumed, and
 * RefreshAdjustmentViewModels re-raises the receiver labels and RID state before the base refresh.
 * UpdateSideData writes the selected receiver, matrix and coupling values back to the side's
 * settings data.
 */
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Application.FittingViews.AcousticOptions;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Managers;

namespace ProFit.Application.FittingViews.SwapFit
{
    public class SwapFitRICAcousticOptionsPanelViewModel : SwapFitBTEAcousticOptionsPanelViewModel
    {
        bool _hasRIDReceiver;
        bool _wasIncompleteReceiverChange;

        /// <summary>
        /// Kept so UnsubscribeFromAdjustments can detach from and dispose the adjustments obtained
        /// from the manager.
        /// </summary>
        FittingAdjustmentBase<RicReceiverType> _receiverTypeAdjustment;
        FittingAdjustmentBase<Matrix> _matrixAdjustment;

        private readonly ReceiverChangeSideManager _receiverChangeSideManager;
        protected readonly AcousticOptionsSideManager _acousticOptionsSideManager;

        public SwapFitRICAcousticOptionsPanelViewModel(
            IFittingViewModelContext context,
            FittingSide side, SettingsData sideData,
            DeviceType deviceType,
            ReceiverChangeSideManager receiverChangeSideManager,
            AcousticOptionsSideManager acousticOptionsSideManager
            )
            : base(context, side, sideData, deviceType)
        {
            _receiverChangeSideManager = receiverChangeSideManager;
            _acousticOptionsSideManager = acousticOptionsSideManager;
        }

        public FittingSide ControlSide => SwapFitSide;
        public bool HasRIDReceiver { get => _hasRIDReceiver; set => SetProperty(ref _hasRIDReceiver, value); }

        public bool WasIncompleteReceiverChange
        {
            get => _wasIncompleteReceiverChange;
            set => SetProperty(ref _wasIncompleteReceiverChange, value);
        }

        protected override void SetActive()
        {
            base.SetActive();

            // A change counts as incomplete only when no resistive-ID receiver is present and the
            // manager still reports a change in progress. HasRIDReceiver holds its last value
            // here, because UpdateRIDState runs later in RefreshAdjustmentViewModels.
            WasIncompleteReceiverChange = !HasRIDReceiver && _receiverChangeSideManager.IsReceiverChangeInProgress;
            if (WasIncompleteReceiverChange)
            {
                _receiverChangeSideManager.SelectIncompletePosition();
            }

            // Runs after any incomplete position was selected, so the receiver labels shown
            // reflect that selection.
            RefreshAdjustmentViewModels();
        }

        public override DeviceType TemplateDeviceType => DeviceType.RIC;

        protected override void SubscribeToAdjustments()
        {
            base.SubscribeToAdjustments();

            // Both adjustments come from the manager and report position changes to the same
            // inherited handler.
            _receiverTypeAdjustment = _receiverChangeSideManager.ReceiverTypeAdjustment;
            _receiverTypeAdjustment.PositionChanged += Adjustment_PositionChanged;

            _matrixAdjustment = _receiverChangeSideManager.ReceiverMatrixAdjustment;
            _matrixAdjustment.PositionChanged += Adjustment_PositionChanged;

            _receiverChangeSideManager.ReceiverTypeChangedFromUnSelected += ReceiverChangeSideManagerOnReceiverTypeChangedFromUnSelected;
            _receiverChangeSideManager.ResistiveIDStateChange += ReceiverChangeSideManager_ResistiveIdStateChange;
        }

        public event EventHandler IncompleteStateChanged;

        /// <summary>
        /// Leaving the unselected receiver type clears the incomplete flag, and listeners are told
        /// through IncompleteStateChanged with the same event arguments.
        /// </summary>
        void ReceiverChangeSideManagerOnReceiverTypeChangedFromUnSelected(object sender, EventArgs e)
        {
            WasIncompleteReceiverChange = false;
            IncompleteStateChanged?.Invoke(this, e);
        }

        protected override void UnsubscribeFromAdjustments()
        {
            base.UnsubscribeFromAdjustments();

            // The null checks let this run safely a second time or before any subscription. Each
            // adjustment is detached, disposed and cleared.
            if (_receiverTypeAdjustment != null)
            {
                _receiverTypeAdjustment.PositionChanged -= Adjustment_PositionChanged;
                _receiverTypeAdjustment.Dispose();
                _receiverTypeAdjustment = null;
            }
            if (_matrixAdjustment != null)
            {
                _matrixAdjustment.PositionChanged -= Adjustment_PositionChanged;
                _matrixAdjustment.Dispose();
                _matrixAdjustment = null;
            }

            _receiverChangeSideManager.ReceiverTypeChangedFromUnSelected -= ReceiverChangeSideManagerOnReceiverTypeChangedFromUnSelected;
            _receiverChangeSideManager.ResistiveIDStateChange -= ReceiverChangeSideManager_ResistiveIdStateChange;
        }

        protected override void RefreshAdjustmentViewModels()
        {
            // The receiver labels and RID state are refreshed before the base refresh runs.
            RefreshReceiverType();
            RefreshMatrix();
            UpdateRIDState();

            base.RefreshAdjustmentViewModels();
        }

        protected override void UpdateSideData()
        {
            // The null-conditional reads mean a missing selection service sets every one of these
            // fields to null.
            SideData.ReceiverType = AcousticOptionsSelectionService?.RicReceiverTypeSelected;
            SideData.Connector = AcousticOptionsSelectionService?.BteConnector?.Position;
            SideData.ReceiverMatrix = StringToMatrix(AcousticOptionsSelectionService?.RicReceiverMatrixSelected);
            SideData.TubeSize = AcousticOptionsSelectionService?.TubeSize?.Position;
            SideData.Earpiece = AcousticOptionsSelectionService?.Earpiece?.Position;
            SideData.Earbud = AcousticOptionsSelectionService?.Earbud?.Position;

            base.UpdateSideData();
        }

        /// <summary>
        /// Null or empty text gives null instead of a Matrix; any other text is passed to the
        /// Matrix constructor.
        /// </summary>
        private static Matrix StringToMatrix(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                return new Matrix(data);
            }

            return null;
        }


        private void ReceiverChangeSideManager_ResistiveIdStateChange(object sender, EventArgs e)
        {
            UpdateRIDState();
        }

        private void UpdateRIDState()
        {
            // False when the manager is null or reports no resistive-ID receiver.
            HasRIDReceiver = _receiverChangeSideManager?.HasResistiveIDReceiver ?? false;
        }

        #region Adjustments

        /// <summary>
        /// Reads the label for the adjustment's current position, so it needs
        /// SubscribeToAdjustments to have set the adjustment.
        /// </summary>
        public string ReceiverType => _receiverTypeAdjustment.GetCatLabelForCurrentPosition();

        /// <summary>
        /// Only raises the change notification, so bindings re-read the label from the adjustment.
        /// </summary>
        private void RefreshReceiverType()
        {
            OnPropertyChanged(nameof(ReceiverType));
        }

        public string Matrix => _matrixAdjustment.GetCatLabelForCurrentPosition();

        private void RefreshMatrix()
        {
            OnPropertyChanged(nameof(Matrix));
        }

        #endregion
    }
}
