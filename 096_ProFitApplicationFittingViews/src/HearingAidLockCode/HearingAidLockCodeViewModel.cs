/*
 * Lets the user turn a hearing-aid lock code on or off per side inside one undo transaction. The
 * constructor builds an Off/On adjustment for each present side, seeded from the connected device,
 * or disabled when the side's instrument is not device-sourced. SetActive subscribes to position
 * changes and opens the transaction. Each change then writes either the lock code saved in user
 * preferences or the string "0" into both sides' device models. OK ends the transaction with a
 * label that depends on whether any side is on, and Cancel rolls it back; both raise
 * CloseCommandExecuted. SetInactive rolls back a transaction that neither command closed.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.ProductSelection;
using ProFit.Framework.Components;
using ProFit.Framework.Communications;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.HearingAidLockCode
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HearingAidLockCodeViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// True from the transaction started in SetActive until OK or Cancel closes it. SetInactive
        /// checks it to decide whether a rollback is still needed.
        /// </summary>
        private bool _transactionStillActive;
        /// <summary>
        /// Maps a fitting instrument to its side's entry in HearingAidLockCodeAdjustment and wraps
        /// it as adjustment info. RefreshAdjustmentViewModels hands it to the view model factory.
        /// </summary>
        private readonly GetAdjustment _getHearingAidLockCodeAdjustment;
        private DelegateCommand _okCommand;
        private DelegateCommand _cancelCommand;

        /// <summary>
        /// Per-side Off/On adjustment, indexed by side. An entry stays null when the constructor
        /// finds no device on that side.
        /// </summary>
        public Pair<IFittingAdjustment<bool>> HearingAidLockCodeAdjustment = new Pair<IFittingAdjustment<bool>>(null, null);

        /// <summary>
        /// HearingAidLockCodeViewModel constructor
        /// </summary>
        /// <param name="context">The context of the fitting view</param>
        /// <param name="validCode">Indicates if the assigned lock code is valid</param>
        [ImportingConstructor]
        public HearingAidLockCodeViewModel(
            IFittingViewModelContext context,
            bool validCode)
            : base(context)
        {
            IsHearingAidLockCodeSupported = true;
            ValidHearingAidLockCode = validCode;

            // fittingSide collects every present side, while liveSide collects only device-sourced
            // ones. For example, a left device plus a right instrument from another source gives
            // Left|Right and Left.
            FittingSide fittingSide = FittingSide.None;

            var liveSide = FittingSide.None;

            if (HasLeftDevice)
            {
                fittingSide = fittingSide.AddSide(FittingSide.Left);

                var leftAdj = new FittingAdjustmentBase<bool>(
                    new[] { false, true },
                    new[] { "Off", "On" },
                    false,
                    false);

                // Only a device-sourced side starts from the device's IsHearingAidLockCodeDefined
                // and counts as live. Any other side keeps position false and is marked disabled.
                if (context.LeftInstrument.Source == FittingInstrumentSource.Device)
                {
                    HearingAidLockCodeAdjustment.Left = leftAdj;

                    IDeviceModel dev = GetDeviceModel(Side.Left);
                    HearingAidLockCodeAdjustment.Left.Position = dev.IsHearingAidLockCodeDefined;

                    liveSide = liveSide.AddSide(FittingSide.Left);
                }
                else
                {
                    leftAdj.Enabled = false;
                    HearingAidLockCodeAdjustment.Left = leftAdj;
                }
            }

            if (HasRightDevice)
            {
                fittingSide = fittingSide.AddSide(FittingSide.Right);

                var rightAdj = new FittingAdjustmentBase<bool>(
                    new[] { false, true },
                    new[] { "Off", "On" },
                    false,
                    false);

                if (context.RightInstrument.Source == FittingInstrumentSource.Device)
                {
                    HearingAidLockCodeAdjustment.Right = rightAdj;

                    IDeviceModel dev = GetDeviceModel(Side.Right);
                    HearingAidLockCodeAdjustment.Right.Position = dev.IsHearingAidLockCodeDefined;

                    liveSide = liveSide.AddSide(FittingSide.Right);
                }
                else
                {
                    rightAdj.Enabled = false;
                    HearingAidLockCodeAdjustment.Right = rightAdj;
                }
            }

            FittingSide = fittingSide;
            HearingAidLockCodeLiveSide = liveSide;

            HearingAidLockCodeAdjustmentGroup = new BinauralBooleanAdjustmentContainerViewModel
            {
                CurrentSide = FittingSide,
                SupportedSide = SupportedSide
            };

            // Evaluated per instrument at refresh time, so it reads whatever the pair holds for
            // fi.Side then. The empty string goes in as the second argument.
            _getHearingAidLockCodeAdjustment = fi =>
                    CreateAdjustmentInfo(HearingAidLockCodeAdjustment[fi.Side], string.Empty);
        }

        public bool IsHearingAidLockCodeSupported
        {
            get;
        }

        public FittingSide FittingSide
        {
            get;
        }

        public FittingSide HearingAidLockCodeLiveSide
        {
            get;
        }

        public BinauralBooleanAdjustmentCompositeViewModel HearingAidLockCode
        {
            get;
            set;
        }

        public BinauralBooleanAdjustmentContainerViewModel HearingAidLockCodeAdjustmentGroup
        {
            get;
        }

        public bool ValidHearingAidLockCode
        {
            get;
            set;
        }

        #region Ok Command

        private void ExecuteOK(object parameter)
        {
            // Check if any side is set to On.
            bool anySideOn = false;

            // Each single side of FeatureSupportedSide is checked, and one side at true is enough
            // to pick the enabled label for the undo entry. Otherwise the off label is used.
            foreach (var side in FeatureSupportedSide.GetSingleSideIterator())
            {
                if (HearingAidLockCodeAdjustment[side].Position)
                {
                    anySideOn = true;
                }
            }

            if (anySideOn)
            {
                GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HearingAidLockCodeEnabled));
            }
            else
            {
                GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HearingAidLockCodeOff));
            }

            // Cleared once the transaction is ended, so SetInactive does not roll back the
            // committed change.
            _transactionStillActive = false;

            // false reports the close as not canceled.
            FireCloseCommandExecuted(false);
        }

        public ICommand OkCommand => _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOK));

        #endregion

        #region Cancel Command

        private void ExecuteCancel(object parameter)
        {
            // The transaction opened in SetActive is rolled back. The flag is then cleared so
            // SetInactive does not roll back a second time before the close event reports a
            // cancel.
            GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack();
            _transactionStillActive = false;

            FireCloseCommandExecuted(true);
        }

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancel));

        #endregion

        public event EventHandler<CloseCommandEventArgs> CloseCommandExecuted;

        private void FireCloseCommandExecuted(bool isCanceled)
        {
            CloseCommandExecuted?.Invoke(this, new CloseCommandEventArgs(isCanceled));
        }

        protected override void SetActive()
        {
            // Handlers are attached only for device-sourced sides, the same sides the constructor
            // made live. Position changes on other sides trigger no device write.
            if (HasLeftDevice && ViewModelContext.LeftInstrument.Source == FittingInstrumentSource.Device)
            {
                HearingAidLockCodeAdjustment.Left.PositionChanged += HearingAidLockCodeViewModel_PositionChanged;
            }

            if (HasRightDevice && ViewModelContext.RightInstrument.Source == FittingInstrumentSource.Device)
            {
                HearingAidLockCodeAdjustment.Right.PositionChanged += HearingAidLockCodeViewModel_PositionChanged;
            }

            base.SetActive();

            // The transaction is begun after base activation, so every later position change
            // happens while it is open until OK, Cancel or deactivation closes it.
            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UndoHearingAidLockCodeChange));
            _transactionStillActive = true;
        }

        protected override void SetInactive()
        {
            // Handlers are detached for every present side, including sides that were not
            // device-sourced and so were never subscribed in SetActive.
            base.SetInactive();

            if (HasLeftDevice)
            {
                HearingAidLockCodeAdjustment.Left.PositionChanged -= HearingAidLockCodeViewModel_PositionChanged;
            }

            if (HasRightDevice)
            {
                HearingAidLockCodeAdjustment.Right.PositionChanged -= HearingAidLockCodeViewModel_PositionChanged;
            }

            // Leaving the view without OK or Cancel rolls the still-open transaction back.
            if (_transactionStillActive)
            {
                GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack();
            }
        }

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // Rebuilds the composite view model from the previous one, using a factory with the
            // translated name and a fixed tooltip, and the per-side adjustment source built in the
            // constructor.
            HearingAidLockCode = this.RefreshAdjustmentViewModel(
                HearingAidLockCode,
                new BooleanAdjustmentViewModelFactory() { Name = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HearingAidLockCode), GetToolTip = (adj, side) => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.LockCodeDisableDesc) },
                _getHearingAidLockCodeAdjustment);

            // The group holds this single composite, and its CurrentSide is reset to the sides
            // found in the constructor.
            HearingAidLockCodeAdjustmentGroup.BooleanAdjustments = new[]
            {
                HearingAidLockCode
            };
            HearingAidLockCodeAdjustmentGroup.CurrentSide = FittingSide;
        }

        /// <summary>
        /// Retrieve the side's IDeviceModel object.
        /// </summary>
        /// <param name="side">The hearing aid side.</param>
        /// <returns>The IDeviceModel object for the provided side.</returns>
        private IDeviceModel GetDeviceModel(Side side)
        {
            // Every step is null-conditional, so a missing instrument, communication service or
            // manager yields null instead of throwing.
            return Instruments[side]?.CommServices?.CommunicationsManager?.GetDeviceModel(side);
        }

        /// <summary>
        /// Event handler for when the lockcode programming field changes for a side.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The PositionChangedEventArgs that contains the position changed info.</param>
        private void HearingAidLockCodeViewModel_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            // A change on either side is tracked once, then written to both present sides with the
            // same new position.
            TrackData.TrackHearingAidLockCodeChecked(e.NewPosition);
            // A new preferences facade is created for each change, and its HearingAidLockCode is
            // the value passed to both sides.
            var result = new GeneralTabUserPreferencesFacade();

            string lockCode = result.HearingAidLockCode;

            if (HasLeftDevice)
            {
                SetHearingAidLockCode(LeftFI, Side.Left, e.NewPosition, lockCode);
            }

            if (HasRightDevice)
            {
                SetHearingAidLockCode(RightFI, Side.Right, e.NewPosition, lockCode);
            }
        }

        /// <summary>
        /// Update a side's HearingAidLockCode value with the value in the user preferences
        /// </summary>
        /// <param name="fi">The IFittingInstrument object for the side.</param>
        /// <param name="side">The hearing aid side.</param>
        /// <param name="newPosition">Indicates the value of the new position for the side.</param>
        /// <param name="hearingAidLockCode">The saved codes that the user has stored in the user preferences.</param>
        private void SetHearingAidLockCode(IFittingInstrument fi, Side side, bool newPosition, string hearingAidLockCode)
        {
            IDeviceModel deviceModel = GetDeviceModel(side);

            // Check if the source is from device
            bool isDefinedLockCode = newPosition && fi.Source == FittingInstrumentSource.Device;

            // The saved code is written only when the new position is true and the side's source
            // is a device; otherwise the string "0" is written. For example, switching to Off
            // writes "0" on both sides.
            deviceModel.HearingAidLockCode = (isDefinedLockCode) ? hearingAidLockCode : "0";
        }
    }
}
