/*
 * Backs a device access settings dialog with two per-side boolean settings: whether a hearing aid
 * lock code is set, and whether the device may be read by any Zenrovio Inspire. The constructor
 * builds one adjustment of each kind for every side that has a device, and enables only live
 * instruments. RefreshAdjustmentViewModels wraps those adjustments into binaural view models held
 * in two container groups. SetActive attaches change handlers for live sides and opens an undo
 * transaction, and the handlers write checkbox changes straight to the device models. OK ends the
 * transaction, while Cancel, or deactivation without OK, rolls it back; both commands then raise
 * CloseDialogEvent for the host.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Resources.GlobalResources;

using ProFitStringEnums;

using Zenrovio.Shared.Framework.MVVM;

using System.Windows.Input;

namespace ProFit.Application.FittingViews
{
    public class DeviceAccessSettingsViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Replaced on every RefreshAdjustmentViewModels call, then placed as the only entry of
        /// DeviceReadRuleCompositeAdjustmentVMGroup.
        /// </summary>
        public BinauralBooleanAdjustmentCompositeViewModel DeviceReadRuleCompositeAdjustmentVM;
        /// <summary>
        /// True from SetActive until OK or Cancel finishes the undo transaction. SetInactive checks
        /// it so that it rolls back only a transaction neither command closed.
        /// </summary>
        private bool _transactionStillActive = false;
        /// <summary>
        /// Replaced on every refresh, like the read rule view model, and used as the sole member of
        /// HearingAidLockCodeAdjustmentGroup.
        /// </summary>
        public BinauralBooleanAdjustmentCompositeViewModel HearingAidLockCode;
        /// <summary>
        /// Maps an instrument to the lock code adjustment of its side by indexing
        /// HearingAidLockCodeAdjustment with fi.Side. It is set once in the constructor and reused
        /// on every refresh.
        /// </summary>
        private readonly GetAdjustment _getHearingAidLockCodeAdjustment;
        private DelegateCommand _okCommand;
        private DelegateCommand _cancelCommand;

        /// <summary>
        /// A side stays null when it has no device. Otherwise the constructor fills it, and
        /// disables it when the instrument is not live.
        /// </summary>
        private readonly Pair<IFittingAdjustment<bool>> ReadRuleAdjustment = new Pair<IFittingAdjustment<bool>>(null, null);

        /// <summary>
        /// Filled per side like the read rule pair. On a live side, its starting position mirrors
        /// whether the device already reports a lock code.
        /// </summary>
        public Pair<IFittingAdjustment<bool>> HearingAidLockCodeAdjustment =
            new Pair<IFittingAdjustment<bool>>(null, null);

        public DeviceAccessSettingsViewModel(IFittingViewModelContext context, bool validCode, IEditHALockCodeKey editHaLockCodeKey)
            : base(context)
        {
            EditHaLockCodeKey = editHaLockCodeKey;
            ValidHearingAidLockCode = validCode;

            // Both variables collect side flags. fittingside gathers every side with a device, and
            // hearingaidLockCodeLiveSide gathers only the live ones. Example: a live left and a
            // non-live right give Left|Right and Left.
            var fittingside = FittingSide.None;
            var hearingaidLockCodeLiveSide = FittingSide.None;

            if (HasLeftDevice)
            {
                fittingside = fittingside.AddSide(FittingSide.Left);

                // Two positions, false and true, with unchecked and checked labels; it starts at
                // false, which a non-live side keeps.
                var hearingAidLockCodeAdjustmentSource = new FittingAdjustmentBase<bool>(
                                     new[] {false, true},
                                     new[]
                                     {ProFitStringKeys.HearingAidLockCodeUnchecked, ProFitStringKeys.HearingAidLockCodeChecked},
                                     false);
                // The read rule adjustment receives the left instrument plus the same positions
                // and labels; its starting position is not set here.
                var readRuleAdjustmentSource = new DeviceReadRuleAdjustment(LeftFI, new[] {false, true},
                                                                       new[]
                                                                       {ProFitStringKeys.HearingAidLockCodeUnchecked, ProFitStringKeys.HearingAidLockCodeChecked});

                // Only a live side is seeded from its device model and later gets handlers in
                // SetActive. A non-live side still gets both adjustments, but disabled.
                if (context.LeftInstrument.Source == FittingInstrumentSource.Live)
                {
                    HearingAidLockCodeAdjustment.Left = hearingAidLockCodeAdjustmentSource;

                    var deviceModel = GetDeviceModel(PRINOZO.Common.ComponentFramework.Data.Side.Left);
                    // The checkbox starts checked when the device already has a lock code defined.
                    hearingAidLockCodeAdjustmentSource.Position = deviceModel.IsHearingAidLockCodeDefined;

                    hearingaidLockCodeLiveSide = hearingaidLockCodeLiveSide.AddSide(FittingSide.Left);

                    ReadRuleAdjustment.Left = readRuleAdjustmentSource;
                }
                else
                {
                    hearingAidLockCodeAdjustmentSource.Enabled = false;
                    HearingAidLockCodeAdjustment.Left = hearingAidLockCodeAdjustmentSource;

                    readRuleAdjustmentSource.Enabled = false;
                    ReadRuleAdjustment.Left = readRuleAdjustmentSource;
                }
            }

            // Mirrors the left-side block for the right device.
            if (HasRightDevice)
            {
                fittingside = fittingside.AddSide(FittingSide.Right);

                var hearingAidLockCodeAdjustmentSource = new FittingAdjustmentBase<bool>(
                                     new[] {false, true},
                                     new[]
                                     {ProFitStringKeys.HearingAidLockCodeUnchecked, ProFitStringKeys.HearingAidLockCodeChecked},
                                     false);
                var readRuleAdjustmentSource = new DeviceReadRuleAdjustment(RightFI, new[] {false, true},
                                                                        new[]
                                                                        {ProFitStringKeys.HearingAidLockCodeUnchecked, ProFitStringKeys.HearingAidLockCodeChecked});

                if (context.RightInstrument.Source == FittingInstrumentSource.Live)
                {
                    HearingAidLockCodeAdjustment.Right = hearingAidLockCodeAdjustmentSource;

                    var deviceModel = GetDeviceModel(PRINOZO.Common.ComponentFramework.Data.Side.Right);
                    hearingAidLockCodeAdjustmentSource.Position = deviceModel.IsHearingAidLockCodeDefined;

                    hearingaidLockCodeLiveSide = hearingaidLockCodeLiveSide.AddSide(FittingSide.Right);

                    ReadRuleAdjustment.Right = readRuleAdjustmentSource;
                }
                else
                {
                    hearingAidLockCodeAdjustmentSource.Enabled = false;
                    HearingAidLockCodeAdjustment.Right = hearingAidLockCodeAdjustmentSource;

                    readRuleAdjustmentSource.Enabled = false;
                    ReadRuleAdjustment.Right = readRuleAdjustmentSource;
                }
            }

            FittingSide = fittingside;
            HearingAidLockCodeLiveSide = hearingaidLockCodeLiveSide;

            // SupportedSide comes from the base class here; RefreshAdjustmentViewModels later
            // overwrites it with FittingSide.
            HearingAidLockCodeAdjustmentGroup = new BinauralBooleanAdjustmentContainerViewModel
            {
                CurrentSide = FittingSide,
                SupportedSide = SupportedSide,
            };

            _getHearingAidLockCodeAdjustment =
            fi => CreateAdjustmentInfo(HearingAidLockCodeAdjustment[fi.Side], string.Empty);

            DeviceReadRuleCompositeAdjustmentVMGroup = new BinauralBooleanAdjustmentContainerViewModel
            {
                CurrentSide = FittingSide,
                SupportedSide = SupportedSide,
            };
        }

        public IEditHALockCodeKey EditHaLockCodeKey { get; }

        public event System.EventHandler CloseDialogEvent;

        /// <summary>
        /// Raised as the last step of OK and Cancel, after the undo transaction and tracking are
        /// handled.
        /// </summary>
        private void FireCloseDialogEvent()
        {
            CloseDialogEvent?.Invoke(this, System.EventArgs.Empty);
        }

        public BinauralBooleanAdjustmentContainerViewModel DeviceReadRuleCompositeAdjustmentVMGroup { get; }

        /// <summary>
        /// Case-insensitive check of the EnableUnrestrictedReadRule setting. "TRUE" or "true" gives
        /// true, while a missing setting or other text such as "yes" gives false.
        /// </summary>
        public static bool UnrestrictedReadRuleEnabled()
        {
            string configValue = AppConfigSettings.GetAppSettingFromAnywhere("EnableUnrestrictedReadRule");
            if (configValue != null && configValue.ToLowerInvariant() == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Re-reads the configuration on every get, so the read rule checkbox is offered only while
        /// that setting is on.
        /// </summary>
        public bool IsDeviceReadRuleAvailable
        {
            get
            {
                return UnrestrictedReadRuleEnabled();
            }
        }

        /// <summary>
        /// Depends only on the UI configuration feature, not on which devices are connected.
        /// </summary>
        public bool IsHearingAidLockCodeEnabled
        {
            get
            {
                return UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.HearingAidLockCode);
            }
        }

        public FittingSide FittingSide { get; }

        public FittingSide HearingAidLockCodeLiveSide { get; }

        public BinauralBooleanAdjustmentContainerViewModel HearingAidLockCodeAdjustmentGroup { get; }

        public bool ValidHearingAidLockCode { get; set; }

        /// <summary>
        /// Closes the transaction opened in SetActive under the dialog title, so this dialog's
        /// device changes form one undo step. The flag is then cleared so SetInactive will not roll
        /// them back.
        /// </summary>
        private void ExecuteOK(object parameter)
        {
            GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd(UITranslator.GetString(ProFitStringKeys.DeviceAccessSettingsTitle));
            _transactionStillActive = false;

            TrackData.DeviceAccessSettingsOkButtonClicked();
            FireCloseDialogEvent();
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOK)); }
        }

        /// <summary>
        /// Rolls back the transaction opened in SetActive, then clears the flag so SetInactive does
        /// not roll back a second time.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack();
            _transactionStillActive = false;

            TrackData.DeviceAccessSettingsCancelButtonClicked();
            FireCloseDialogEvent();
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancel)); }
        }

        /// <summary>
        /// Handlers are attached only on live sides, matching the adjustments the constructor
        /// enabled. The undo transaction opens after base activation, so handler writes from here
        /// until OK or Cancel happen inside it.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            if (HasLeftDevice && ViewModelContext.LeftInstrument.Source == FittingInstrumentSource.Live)
            {
                HearingAidLockCodeAdjustment.Left.PositionChanged += HearingAidLockCodeViewModel_PositionChanged;
                ReadRuleAdjustment.Left.PositionChanged += OnReadRuleAdjustment_PositionChangeAttempted;
            }
            if (HasRightDevice && ViewModelContext.RightInstrument.Source == FittingInstrumentSource.Live)
            {
                HearingAidLockCodeAdjustment.Right.PositionChanged += HearingAidLockCodeViewModel_PositionChanged;
                ReadRuleAdjustment.Right.PositionChanged += OnReadRuleAdjustment_PositionChangeAttempted;
            }

            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(UITranslator.GetString(ProFitStringKeys.DeviceAccessSettingsTransaction));
            _transactionStillActive = true;
        }

        /// <summary>
        /// Detaches from every present side. On non-live sides nothing was attached, and removing a
        /// handler that was never added has no effect in C#.
        /// </summary>
        protected override void SetInactive()
        {
            if (HasLeftDevice)
            {
                HearingAidLockCodeAdjustment.Left.PositionChanged -= HearingAidLockCodeViewModel_PositionChanged;
                ReadRuleAdjustment.Left.PositionChanged -= OnReadRuleAdjustment_PositionChangeAttempted;
            }
            if (HasRightDevice)
            {
                HearingAidLockCodeAdjustment.Right.PositionChanged -= HearingAidLockCodeViewModel_PositionChanged;
                ReadRuleAdjustment.Right.PositionChanged -= OnReadRuleAdjustment_PositionChangeAttempted;
            }

            base.SetInactive();

            // Reached when the view deactivates without OK or Cancel, for example if the dialog is
            // closed another way. The still-open transaction is rolled back.
            if (_transactionStillActive)
            {
                GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack();
            }
        }

        /// <summary>
        /// Each refresh passes the previous composite to RefreshAdjustmentViewModel, stores the
        /// result, and resets each group's list. Both the current and supported sides of each group
        /// are set to FittingSide, the sides that have a device.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            HearingAidLockCode = RefreshAdjustmentViewModel(HearingAidLockCode,
                                                  new BooleanAdjustmentViewModelFactory()
                                                  {
                                                      Name = UITranslator.GetString(ProFitStringKeys.EnableHearingAidLockCode),
                                                      GetToolTip = (adj, side) => null
                                                  },
                                                  _getHearingAidLockCodeAdjustment);

            HearingAidLockCodeAdjustmentGroup.BooleanAdjustments = new[]
            {
                HearingAidLockCode
            };
            HearingAidLockCodeAdjustmentGroup.CurrentSide = FittingSide;
            HearingAidLockCodeAdjustmentGroup.SupportedSide = FittingSide;

            // This getter is built inline on each refresh, unlike the stored lock code getter.
            // Both look up the adjustment for the instrument's side.
            DeviceReadRuleCompositeAdjustmentVM = RefreshAdjustmentViewModel(DeviceReadRuleCompositeAdjustmentVM,
                                                  new BooleanAdjustmentViewModelFactory()
                                                  {
                                                      Name = UITranslator.GetString(ProFitStringKeys.AllowedToBeReadByAnyZenrovioInspire),
                                                      GetToolTip = (adj, side) => null
                                                  },
                                                  fi => CreateAdjustmentInfo(ReadRuleAdjustment[fi.Side], string.Empty));

            DeviceReadRuleCompositeAdjustmentVMGroup.BooleanAdjustments = new[]
            {
                DeviceReadRuleCompositeAdjustmentVM
            };
            DeviceReadRuleCompositeAdjustmentVMGroup.CurrentSide = FittingSide;
            DeviceReadRuleCompositeAdjustmentVMGroup.SupportedSide = FittingSide;
        }

        /// <summary>
        /// Returns null when the instrument has no communication services or no communications
        /// manager, because of the null-conditional chain.
        /// </summary>
        private IDeviceModel GetDeviceModel(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return GetInstrument(side).CommServices?.CommunicationsManager?.GetDeviceModel(side);
        }

        /// <summary>
        /// This method will be called when the 'Allowed to be read by any Zenrovio InSPIRE v6.4' checkbox changes value
        /// </summary>
        /// <param name="sender"> The Adjustment view model sending the event. </param>
        /// <param name="e"> The event arguments. </param>
        private void OnReadRuleAdjustment_PositionChangeAttempted(object sender, PositionChangedEventArgs<bool> e)
        {
            // Both sides are passed, but the setter writes only to a side that is present, live
            // and equal to CurrentSide. So a change reaches only the device on the current side.
            SetAllowedToBeReadByAnyZenrovioInspireFlag(HasLeftDevice, PRINOZO.Common.ComponentFramework.Data.Side.Left, e.NewPosition);
            SetAllowedToBeReadByAnyZenrovioInspireFlag(HasRightDevice, PRINOZO.Common.ComponentFramework.Data.Side.Right, e.NewPosition);

            TrackData.TrackDeviceReadRuleCheckboxes(e.NewPosition);
        }

        /// <summary>
        /// Reads the lock code from the user's general preferences on each change and applies it to
        /// every present side, live or not.
        /// </summary>
        private void HearingAidLockCodeViewModel_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            TrackData.TrackHearingAidLockCodeChecked(e.NewPosition);
            string hearingAidLockCode = new GeneralTabUserPreferencesFacade().HearingAidLockCode;
            SetHearingAidLockCode(HasLeftDevice, PRINOZO.Common.ComponentFramework.Data.Side.Left, e.NewPosition, hearingAidLockCode);
            SetHearingAidLockCode(HasRightDevice, PRINOZO.Common.ComponentFramework.Data.Side.Right, e.NewPosition, hearingAidLockCode);
        }

        /// <summary>
        /// All three conditions must hold: the device is present, the instrument is live, and the
        /// side equals CurrentSide. A missing device model or fitting configuration is skipped
        /// without error.
        /// </summary>
        private void SetAllowedToBeReadByAnyZenrovioInspireFlag(bool isDeviceAvailable, PRINOZO.Common.ComponentFramework.Data.Side side, bool position)
        {
            IFittingInstrument instrument = GetInstrument(side);
            if (isDeviceAvailable && instrument.Source == FittingInstrumentSource.Live && CurrentSide == SideConversions.ToFittingSide(side))
            {
                IDeviceModel deviceModel = instrument.CommServices?.CommunicationsManager?.GetDeviceModel(side);
                if (deviceModel?.FittingConfiguration != null)
                {
                    deviceModel.FittingConfiguration.AllowedToBeReadByAnyZenrovioInspire = position;
                }
            }
        }

        /// <summary>
        /// Example: newPosition true on a live side sends the preference code. newPosition false,
        /// or a non-live instrument, sends "0".
        /// </summary>
        private void SetHearingAidLockCode(bool isDeviceAvailable, PRINOZO.Common.ComponentFramework.Data.Side side, bool newPosition, string hearingAidLockCode)
        {
            if (isDeviceAvailable)
            {
                IDeviceModel deviceModel = GetDeviceModel(side);
                IFittingInstrument instrument = GetInstrument(side);
                //hearingAidLockCode value is sent as 0 to device , when we are clearing the lock code
                bool isHearingAidLocked = newPosition && instrument.Source == FittingInstrumentSource.Live;
                deviceModel.HearingAidLockCode = isHearingAidLocked ? hearingAidLockCode : "0";
            }
        }
    }
}
