/*
 * Runs the acoustic-options screen for a binaural fitting and ties its panel view model, its
 * controller and an undo transaction together. Activation opens an undo transaction. The OK and
 * Update commands check with the affected-feature checker, then commit the transaction; Update
 * also performs the receiver change and reopens a fresh transaction. Cancel, close and exit paths
 * roll back any transaction still open, then raise CloseCommandExecuted carrying ExitSession.
 * While the screen holds an incomplete receiver change, an invalid receiver or a cable mismatch,
 * leaving it first asks the user, and declining to stay exits to GetStarted. A busy flag disables
 * OK, Cancel and Update while the commit check is running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using PRINOZO.Fitting.Services.ReceiverChange;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using static ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.FittingViews.AcousticOptions
{
    /// <summary>
    /// Created fresh for each import, so each screen instance owns its own controller, panel view
    /// model and transaction state.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class AcousticOptionsViewModel : BinauralFittingViewModel, IDisposable
    {
        /// <summary>
        /// Built from Instruments in the constructor; it decides whether committed changes affect
        /// feature data and prompts the user about it.
        /// </summary>
        private readonly AcousticOptionsAffectedFeatureChecker _acousticOptionsAffectedFeatureChecker;

        /// <summary>
        /// Used only after a failed receiver-change update, to surface or log the exceptions
        /// reported per side.
        /// </summary>
        private readonly UnhandledExceptionManager _unhandledExceptionManager;

        /// <summary>
        /// isChangedByBestFitPro only matters when isInitial is true. For example, (isInitial
        /// false, isReceiverChange true, incomplete false, BestFitPro true) returns
        /// AcousticOptionsReceiverChangeWarningString, while (true, any, any, true) returns
        /// AcousticOptionsBestFitProChangedTitleString.
        /// </summary>
        public static ProFitStringKeys GetTitleStringKey(bool isInitial, bool isReceiverChange, bool incompleteReceiverChange, bool isChangedByBestFitPro)
        {
            ProFitStringKeys titleKey = isChangedByBestFitPro ? AcousticOptionsBestFitProChangedTitleString : AcousticOptionsOrdinaryTitleString;
            // Outside the initial case, an incomplete receiver change outranks a plain receiver
            // change.
            if (!isInitial)
            {
                if (incompleteReceiverChange)
                {
                    return AcousticOptionsIncompleteReceiverChangeTitleString;
                }
                else
                {
                    return isReceiverChange
                        ? AcousticOptionsReceiverChangeWarningString
                        : AcousticOptionsOrdinaryTitleString;
                }
            }
            return titleKey;
        }

        /// <summary>
        /// The panel is created before the controller because the controller is constructed around
        /// it.
        /// </summary>
        [ImportingConstructor]
        public AcousticOptionsViewModel(IFittingViewModelContext context, UnhandledExceptionManager unhandledExceptionManager)
            : base(context)
        {
            _unhandledExceptionManager = unhandledExceptionManager;
            AcousticOptionsPanelViewModel = new AcousticOptionsPanelViewModel();
            // Panel property changes are relayed to the commands' CanExecuteChanged so the bound
            // buttons re-query their state.
            AcousticOptionsPanelViewModel.PropertyChanged += AcousticsViewModelPropertyChanged;
            Controller = new AcousticOptionsController(context, AcousticOptionsPanelViewModel);
            _acousticOptionsAffectedFeatureChecker = new AcousticOptionsAffectedFeatureChecker(Instruments);
        }

        /// <summary>
        /// Unsubscribes from the panel before disposing it; afterwards both Controller and
        /// AcousticOptionsPanelViewModel are null.
        /// </summary>
        public void Dispose()
        {
            Controller?.Dispose();
            Controller = null;
            AcousticOptionsPanelViewModel.PropertyChanged -= AcousticsViewModelPropertyChanged;
            AcousticOptionsPanelViewModel.Dispose();
            AcousticOptionsPanelViewModel = null;
        }

        /// <summary>
        /// Filled by property import; the activation methods tolerate it being null.
        /// </summary>
        [Import]
        public FittingFormulaViewModel FittingFormulaViewModel { get; set; }

        /// <summary>
        /// The undo transaction is opened before the formula view model and controller are
        /// activated, so anything they change from here on is inside the transaction that Commit or
        /// Rollback later closes.
        /// </summary>
        protected override void SetActive()
        {
            //suppress the DataRecoveryWindow dialog, because that's what we're ostensibly resuming from
            AppController.Instance.SuppressRecoveryDialogDueToReceiverChange = true;

            BeginTransaction();

            FittingFormulaViewModel?.SetActive();
            Controller.SetActive();

            base.SetActive();
        }

        /// <summary>
        /// Deactivation does not end the undo transaction; that happens only through the commit,
        /// rollback and close paths.
        /// </summary>
        protected override void SetInactive()
        {
            AppController.Instance.SuppressRecoveryDialogDueToReceiverChange = false;
            FittingFormulaViewModel?.SetInactive();
            Controller.SetInActive();

            base.SetInactive();
        }

        /// <summary>
        /// Sent with CloseCommandExecuted; CancelChangesAndClose sets it from StartingSession and
        /// ExitToGetStarted forces it to true.
        /// </summary>
        public bool ExitSession { get; set; }

        public event EventHandler<CloseCommandEventArgs> CloseCommandExecuted;
        /// <summary>
        /// Rolls back only if a transaction is still open, so a close that follows a commit or
        /// rollback does not undo anything twice.
        /// </summary>
        private void FireCloseCommandExecuted()
        {
            if (_transactionStillActive)
            {
                RollbackTransaction();
            }

            CloseCommandExecuted?.Invoke(this, new CloseCommandEventArgs(ExitSession));
        }

        public AcousticOptionsController Controller { get; private set; }

        // AcousticOptionsPanelViewModel is readonly, should not get set in other spots of code!
        public AcousticOptionsPanelViewModel AcousticOptionsPanelViewModel { get; private set; }

        /// <summary>
        /// Starts as a pair of nulls and is replaced only by the Update command with the per-side
        /// component state.
        /// </summary>
        public IReadOnlyPair<ComponentStateAfterReceiverChange?> ReceiverChangeResults { get; private set; } = new Pair<ComponentStateAfterReceiverChange?>(null, null);

        #region AcousticOptionsPanelViewModel Events and Helper Functions

        /// <summary>
        /// The message to be displayed when the user is navigating away from Acoustics with an incomplete receiver change.
        /// Depends on whether it's still initial or if they are already in session.
        /// </summary>
        public string IncompleteReceiverChangeMessage
        {
            get
            {
                return AcousticOptionsPanelViewModel.IsInitial
                    ? UITranslator.GetString(AcousticOptionsIncompleteReceiverChange)
                    : UITranslator.GetString(AcousticOptionsIncompleteReceiverChangeInSession);
            }
        }

        /// <summary>
        /// The case labels are literal property names, so renaming a panel property silently stops
        /// its button from refreshing.
        /// </summary>
        private void AcousticsViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // OKButton_CanExecute itself only checks the busy flag; raising the event makes
                // WPF re-query the command.
                case "OkButtonVisible":
                    OKButtonCommand.FireCanExecuteChanged();
                    break;
                case "UpdateButtonVisible":
                case "UpdateButtonEnabled":
                    UpdateButtonCommand.FireCanExecuteChanged();
                    break;
                case "CancelButtonVisible":
                    CancelButtonCommand.FireCanExecuteChanged();
                    break;
                case "CloseButtonVisible":
                    CloseButtonCommand.FireCanExecuteChanged();
                    break;
            }
        }

        #endregion //AcousticsPanel Events and Helper Functions

        // AcousticsPanel Container 'Form' Events and Helper Functions
        #region Close Button

        private DelegateCommand _closeButtonCommand;
        public DelegateCommand CloseButtonCommand
        {
            get
            {
                if (_closeButtonCommand == null)
                {
                    _closeButtonCommand = new DelegateCommand(CloseButton_Execute);
                }
                return _closeButtonCommand;
            }
        }

        /// <summary>
        /// Returns true whenever a blocking condition exists, whether the user stays or exits, so
        /// the caller never proceeds to close normally.
        /// </summary>
        private bool CloseButton_Interrupt()
        {
            if (AcousticOptionsPanelViewModel.IncompleteReceiverChange || AcousticOptionsPanelViewModel.EitherInstalledReceiverSideInvalid || AcousticOptionsPanelViewModel.EitherInstalledReceiverTypeInvalid || AcousticOptionsPanelViewModel.HasCableMismatch)
            {
                // Cancel and exit to GetStarted if the user doesn't choose to continue (not yes)
                if (!ShouldStayOnAcousticOptions())
                {
                    ExitToGetStarted();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// CloseButtonCommand is built without a can-execute callback, and the busy flag does not
        /// re-query it.
        /// </summary>
        private void CloseButton_Execute(object param)
        {
            if (CloseButton_Interrupt()) return;

            FireCloseCommandExecuted();
        }

        #endregion //Close Button

        #region OK Button

        /// <summary>
        /// Initial and BestFitPro gives SaveSettingsCommit, initial otherwise gives ConfirmCommit,
        /// and in session it is OKCommit.
        /// </summary>
        public string OKButtonTitle
        {
            get
            {
                if (AcousticOptionsPanelViewModel.IsInitial)
                {
                    return AcousticOptionsPanelViewModel.IsChangedByBestFitPro
                        ? UITranslator.GetString(SaveSettingsCommit)
                        : UITranslator.GetString(ConfirmCommit);
                }

                return UITranslator.GetString(OKCommit);
            }
        }

        private DelegateCommand _okButtonCommand;

        public DelegateCommand OKButtonCommand
        {
            get
            {
                if (_okButtonCommand == null)
                {
                    _okButtonCommand = new DelegateCommand(OKButton_Execute, OKButton_CanExecute);
                }
                return _okButtonCommand;
            }
        }

        /// <summary>
        /// True only while CheckCanChangesBeCommitted runs; it gates OK, Cancel and Update.
        /// </summary>
        private bool _checkingIfChangesCanBeCommitted;

        /// <summary>
        /// Checks fewer conditions than the Close and Cancel interrupts: an invalid receiver type
        /// or cable mismatch alone does not stop OK here.
        /// </summary>
        private bool OKButton_Interrupt()
        {
            if (AcousticOptionsPanelViewModel.IncompleteReceiverChange || AcousticOptionsPanelViewModel.EitherInstalledReceiverSideInvalid)
            {
                // Cancel and exit to GetStarted if the user doesn't choose to continue (not yes)
                if (!ShouldStayOnAcousticOptions())
                {
                    ExitToGetStarted();
                }
                return true;
            }

            return false;
        }

        private bool OKButton_CanExecute(object arg)
        {
            return !_checkingIfChangesCanBeCommitted;
        }

        /// <summary>
        /// Runs as async void, so the wait cursor stays until the awaited feature clearing and the
        /// close have finished.
        /// </summary>
        private async void OKButton_Execute(object param)
        {
            if (OKButton_Interrupt()) return;

            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
            {
                // If the user declines, UndoChanges may roll back and reopen the transaction, and
                // the screen stays open.
                if (!CheckCanChangesBeCommitted())
                {
                    UndoChanges();
                    return;
                }

                // Captured before flags are cleared and the transaction is committed, so the
                // completion logs below reflect each side's state when OK was pressed.
                var leftHasHardwareChange = Controller.LeftDeviceController.HasHardwareChange;
                var rightHasHardwareChange = Controller.RightDeviceController.HasHardwareChange;

                // On the initial screen, the BTE self-check baseline and the receiver-change flags
                // are reset before committing.
                if (AcousticOptionsPanelViewModel.IsInitial)
                {
                    Controller.ClearSelfCheckBaseLineDataForBTEs();
                    Controller.ClearReceiverChangeFlags();
                }

                if (Controller.Dirty)
                {
                    Controller.UpdateReceiverTypeFromDevice();
                }

                // Commits the RIC cable size on each side that has a receiver-change manager.
                UpdateReceiverInfo();

                // Feature clearing runs inside a binaural event transaction, and the undo
                // transaction is committed only after it completes.
                using (FittingDataManager.CreateBinauralEventTransaction())
                {
                    await _acousticOptionsAffectedFeatureChecker.ClearFeatureDataIfNecessaryAsync();
                }

                CommitTransaction();

                // Completion is logged per side, only for sides that had a hardware change.
                if (leftHasHardwareChange)
                {
                    LeftFI.ReceiverChangeSideManager?.LogReceiverChangeComplete();
                }

                if (rightHasHardwareChange)
                {
                    RightFI.ReceiverChangeSideManager?.LogReceiverChangeComplete();
                }

                // The transaction is already committed here, so the close does not roll it back.
                FireCloseCommandExecuted();
            }
        }

        #endregion

        #region CANCEL BUTTON

        private DelegateCommand _cancelButtonCommand;

        public DelegateCommand CancelButtonCommand
        {
            get
            {
                if (_cancelButtonCommand == null)
                {
                    _cancelButtonCommand = new DelegateCommand(CancelButton_Execute, CancelButton_CanExecute);
                }
                return _cancelButtonCommand;
            }
        }

        private bool CancelButton_Interrupt()
        {
            if (AcousticOptionsPanelViewModel.IncompleteReceiverChange || AcousticOptionsPanelViewModel.EitherInstalledReceiverSideInvalid || AcousticOptionsPanelViewModel.EitherInstalledReceiverTypeInvalid || AcousticOptionsPanelViewModel.HasCableMismatch)
            {
                // Cancel and exit to GetStarted if the user doesn't choose to continue (not yes)
                if (!ShouldStayOnAcousticOptions())
                {
                    ExitToGetStarted();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Also disabled while the panel reports Updating, so a receiver change in progress cannot
        /// be cancelled mid-way.
        /// </summary>
        private bool CancelButton_CanExecute(object arg)
        {
            return !_checkingIfChangesCanBeCommitted && AcousticOptionsPanelViewModel.UpdatingState != ReceiverChangeUpdateState.Updating;
        }

        /// <summary>
        /// Unlike Close, a non-blocked Cancel rolls back and may end the session through
        /// CancelChangesAndClose.
        /// </summary>
        private void CancelButton_Execute(object param)
        {
            if (CancelButton_Interrupt()) return;

            CancelChangesAndClose();
        }

        #endregion //CANCEL BUTTON

        #region Update Button

        /// <summary>
        /// Only the initial, non-BestFitPro case shows YesCommit; every other case shows
        /// SaveButtonTitle.
        /// </summary>
        public string UpdateButtonTitle
        {
            get
            {
                if (AcousticOptionsPanelViewModel.IsInitial)
                {
                    return AcousticOptionsPanelViewModel.IsChangedByBestFitPro
                        ? UITranslator.GetString(SaveButtonTitle)
                        : UITranslator.GetString(YesCommit);
                }

                return UITranslator.GetString(SaveButtonTitle);
            }
        }

        private DelegateCommand _updateButtonCommand;
        public DelegateCommand UpdateButtonCommand
        {
            get
            {
                if (_updateButtonCommand == null)
                {
                    _updateButtonCommand = new DelegateCommand(UpdateButtonCommand_Execute, UpdateButtonCommand_CanExecute);
                }
                return _updateButtonCommand;
            }
        }

        /// <summary>
        /// Follows the panel's UpdateButtonEnabled, which the panel reports through
        /// PropertyChanged, and the busy flag.
        /// </summary>
        private bool UpdateButtonCommand_CanExecute(object arg)
        {
            return AcousticOptionsPanelViewModel.UpdateButtonEnabled && !_checkingIfChangesCanBeCommitted;
        }

        /// <summary>
        /// The results and success flag are declared outside the cursor scope because both the
        /// transaction block and the closing decisions after it need them.
        /// </summary>
        private async void UpdateButtonCommand_Execute(object param)
        {
            var (results, updateSucceeded) = (default(IReadOnlyPair<ReceiverChangeResult>), default(bool));
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
            {
                if (!CheckCanChangesBeCommitted())
                {
                    UndoChanges();
                    return;
                }

                // The update only proceeds from the Pending state and only when the controller
                // confirms every device is connected; otherwise it returns silently.
                if (AcousticOptionsPanelViewModel.UpdatingState != ReceiverChangeUpdateState.Pending ||
                    !await Controller.EnsureAllConnected())
                {
                    return;
                }

                var eventTransactionContext = new EventTransactionContext(
                    TransactionType.InitialConfigurationLegacyMoves);

                // The empty Dispatcher.Invoke at ApplicationIdle priority makes pending dispatcher
                // work of higher priority run before the receiver change starts.
                using (FittingDataManager.CreateBinauralEventTransaction(eventTransactionContext))
                {
                    /* Included due to #5709, commit fitting-side preferences before
                     * they might get blown away by updates to the HearingAid class.
                    */
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                    await _acousticOptionsAffectedFeatureChecker.ClearEagerFeaturesForSidesAsync();

                    Controller.DataTrackChanges();

                    // Each side yields a ReceiverChangeResult carrying its success flag, its
                    // component state and any unexpected exception.
                    results = await Controller.PerformReceiverChangeOnApplicableSides();

                    ReceiverChangeResults = results.Convert(r => r.ComponentState);

                    // Success requires every side to succeed; one failing side sends the flow to
                    // exception reporting.
                    updateSucceeded = results.All(x => x.SuccessfullyCompleted);

                    // Receiver-change flags are cleared per side, only on sides whose update state
                    // reached Completed.
                    if (AcousticOptionsPanelViewModel.LeftDevice.UpdatingState == ReceiverChangeUpdateState.Completed)
                    {
                        Controller.LeftDeviceController.ClearReceiverChangeFlags();
                    }

                    if (AcousticOptionsPanelViewModel.RightDevice.UpdatingState == ReceiverChangeUpdateState.Completed)
                    {
                        Controller.RightDeviceController.ClearReceiverChangeFlags();
                    }

                    await _acousticOptionsAffectedFeatureChecker.ClearFeatureDataIfNecessaryAsync();
                }

                // After the commit, the undo stack is cleared and a new transaction is opened, so
                // the screen can stay open with later edits still undoable as a separate step.
                CommitTransaction();

                // clear the undo stack here, because we didn't clear when the update first completed
                // and we don't want to allow the user to undo this after they've clicked 'Yes'
                GlobalFittingData.Instance.UndoMgr.ClearStacks();

                BeginTransaction();

                // When none of the close conditions below matches, the method returns with the
                // screen still open and the new transaction active.
                if (updateSucceeded)
                {
                    // All over an empty sequence is true, so a starting session with no RIC
                    // instruments also closes here.
                    if (AcousticOptionsPanelViewModel.StartingSession)
                    {
                        // Give the user a chance to configure RIC resistive receivers once the session starts if that's all there is to change
                        if (SupportedInstruments.Where(fi => fi.ReceiverChangeSideManager.IsARic).All(fi => fi.ReceiverChangeSideManager.HasResistiveIDReceiver))
                        {
                            FireCloseCommandExecuted();
                            return;
                        }
                    }
                    else
                    {
                        // If the receiver change completely successfully, and the cable doesn't need to be configured, JUST CLOSE!
                        if (results.Any(r => r.ComponentState == ComponentStateAfterReceiverChange.AlreadyCompatible))
                        {
                            FireCloseCommandExecuted();
                            return;
                        }
                    }
                }
                else
                {
                    // Only the first side visited that has an exception is shown to the user;
                    // exceptions from any later side are only logged, each tagged with its side.
                    var exceptionShownToUser = false;
                    results.ForEachSide((result, side) =>
                    {
                        if (result.UnexpectedException == null)
                        {
                            return;
                        }

                        var contextInformation = nameof(UpdateButtonCommand_Execute) + $" (Side: {side})";
                        if (!exceptionShownToUser)
                        {
                            _unhandledExceptionManager.HandleUnhandledException(result.UnexpectedException, contextInformation);
                            exceptionShownToUser = true;
                        }
                        else
                        {
                            _unhandledExceptionManager.LogException(result.UnexpectedException, false, contextInformation);
                        }
                    });
                }
            }
        }

        #endregion //Update Button

        /// <summary>
        /// Rolls back first, so the receiver info committed afterwards in session reflects the
        /// restored state.
        /// </summary>
        private void CancelChangesAndClose()
        {
            if (_transactionStillActive)
            {
                RollbackTransaction();
            }

            if (!AcousticOptionsPanelViewModel.StartingSession)
            {
                // In DesignExperience it's ok to leave in a change made in AcousticOptions because when the RIC is reconneced
                // it will be detected and won't affect the data. In the iA, which requires disconnecting, this is not the case,
                // thus it's important to udpate the receiver info to the current state even if the app is in session.
                UpdateReceiverInfo();
            }

            // Cancelling from a starting session asks the host to leave the session; in session it
            // just closes the screen.
            ExitSession = AcousticOptionsPanelViewModel.StartingSession;
            FireCloseCommandExecuted();
        }

        // AcousticsPanel Container 'Form' Events and Helper Functions
        private void UpdateReceiverInfo()
        {
            UpdateReceiverInfo(LeftFI);
            UpdateReceiverInfo(RightFI);
        }

        /// <summary>
        /// Sides without an instrument or without a receiver-change manager are skipped.
        /// </summary>
        private void UpdateReceiverInfo(IFittingInstrument fi)
        {
            if (fi?.ReceiverChangeSideManager != null)
            {
                fi.ReceiverChangeSideManager.CommitRicCableSizeChange();
            }
        }

        /// <summary>
        /// Used when the user declines to stay on this screen; it always requests an exit from the
        /// session.
        /// </summary>
        internal void ExitToGetStarted()
        {
            if (_transactionStillActive)
            {
                RollbackTransaction();
            }
            ExitSession = true;
            FireCloseCommandExecuted();
        }

        /// <summary>
        /// Returns true at once when neither side is dirty or has a hardware change, so no prompt
        /// is shown.
        /// </summary>
        internal bool CheckCanChangesBeCommitted()
        {
            if (!Controller.Dirty && !Controller.LeftDeviceController.HasHardwareChange && !Controller.RightDeviceController.HasHardwareChange)
            {
                return true;
            }

            try
            {
                // The finally block clears the flag even if the checker throws, so the buttons
                // cannot stay disabled.
                SetCheckingIfChangesCanBeCommittedFlag(true);

                var controllers = new Pair<AcousticOptionsDeviceController>(
                    Controller.LeftDeviceController,
                    Controller.RightDeviceController);

                // Affected sides are the dirty sides plus any side with a hardware change; for
                // example, a settings-only edit on the left and a hardware change on the right
                // gives both sides.
                var affectedSides = controllers.GetTrueSide(controller => controller.Dirty);

                if (Controller.LeftDeviceController.HasHardwareChange)
                {
                    affectedSides = affectedSides.AddSide(FittingSide.Left);
                }
                if (Controller.RightDeviceController.HasHardwareChange)
                {
                    affectedSides = affectedSides.AddSide(FittingSide.Right);
                }

                // This is true only when none of the affected sides has a
                // hardware change, meaning only software or settings changed.
                var sidesWithNoHardwareChange = controllers
                    .ViewFrom(affectedSides)
                    .All(controller => !controller.HasHardwareChange);

                // In the example above the second argument is false, because the right side among
                // the affected sides has a hardware change; a left-only settings edit would make
                // it true.
                return _acousticOptionsAffectedFeatureChecker.CheckFeaturesAndPromptUserIfNecessary(affectedSides, sidesWithNoHardwareChange);
            }
            finally
            {
                SetCheckingIfChangesCanBeCommittedFlag(false);
            }
        }

        /// <summary>
        /// Skips the notifications when the value does not change; Close is not re-queried because
        /// it has no can-execute callback.
        /// </summary>
        private void SetCheckingIfChangesCanBeCommittedFlag(bool newValue)
        {
            if (_checkingIfChangesCanBeCommitted == newValue)
            {
                return;
            }

            _checkingIfChangesCanBeCommitted = newValue;
            // Disable OK and Cancel button while checking.  Otherwise, the user can click OK or Cancel twice
            // and possibly introduce some unexpected behavior.
            OKButtonCommand.FireCanExecuteChanged();
            CancelButtonCommand.FireCanExecuteChanged();
            UpdateButtonCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Returns true when the user chooses to stay. The message is chosen by priority: invalid
        /// receiver side, then invalid receiver type, then cable mismatch, then incomplete receiver
        /// change.
        /// </summary>
        private bool ShouldStayOnAcousticOptions()
        {
            // Figure out the string to display for the side(s)
            var sidesString = string.Empty;
            var titleString = string.Empty;
            // The per-device flags are read separately; if the combined flag is set but neither
            // device's flag is, this throws.
            if (AcousticOptionsPanelViewModel.EitherInstalledReceiverSideInvalid)
            {
                titleString = UITranslator.GetString(IncompleteSelectionTitle);
                if (AcousticOptionsPanelViewModel.LeftDevice.InstalledReceiverSideInvalid)
                {
                    sidesString = AcousticOptionsPanelViewModel.RightDevice.InstalledReceiverSideInvalid
                        ? UITranslator.GetString(BothLeftAndRightInvalidSide)
                        : UITranslator.GetString(AcousticOptionsInvalidSide);
                }
                else if (AcousticOptionsPanelViewModel.RightDevice.InstalledReceiverSideInvalid)
                {
                    sidesString = UITranslator.GetString(AcousticOptionsVentInvalidSide);
                }
                else
                {
                    throw new System.Exception("Neither device has an invalid receiver attached");
                }
            }
            else if (AcousticOptionsPanelViewModel.EitherInstalledReceiverTypeInvalid)
            {
                titleString = UITranslator.GetString(IncompleteSelectionTitle);
                // Formats the message in singular or plural depending on which sides report an
                // invalid installed receiver type.
                sidesString = AcousticOptionsPanelViewModel.Devices
                    .GetTrueSide(d => d.IsInstalledReceiverTypeInvalid)
                    .FormatPluralSideString(
                        UITranslator.GetString(SingleSideInvalidReceiverType),
                        UITranslator.GetString(BothSidesInvalidReceiverType),
                        SideStringStyle.CapitalizeFirstLetter, SideStringPluralOption.Binaural);
            }
            else if (AcousticOptionsPanelViewModel.HasCableMismatch)
            {
                titleString = UITranslator.GetString(IncompleteSelectionTitle);

                // Each instrument's adjustment receiver type is mapped to its cable type; sides
                // using NotAStockCable and sides using SevenPin fill the two message slots.
                var receivers = Instruments.Convert(instrument => instrument.ReceiverChangeSideManager.AdjustmentReceiverType.GetCableType());
                var naaTrueSides = receivers.GetTrueSide((receiver) => receiver == RicCableType.NotAStockCable);
                var stockCableTrueSides = receivers.GetTrueSide((receiver) => receiver == RicCableType.SevenPin);
                sidesString = UITranslator.GetFormattedString(CableMismatchMessage,
                                        naaTrueSides.GetCapitalizedSideString(SideStringPluralOption.Plural),
                                        stockCableTrueSides.GetCapitalizedSideString(SideStringPluralOption.Plural));
            }
            else if (AcousticOptionsPanelViewModel.IncompleteReceiverChange)
            {
                // The same throw-on-neither rule applies as for the invalid-side case above.
                titleString = UITranslator.GetString(AcousticOptionsIncompleteReceiverChangeTitleString);
                if (AcousticOptionsPanelViewModel.LeftDevice.IncompleteReceiverChange)
                {
                    sidesString = AcousticOptionsPanelViewModel.RightDevice.IncompleteReceiverChange
                        ? UITranslator.GetString(AcousticOptionsReceiverChangeBothSides)
                        : UITranslator.GetString(AcousticOptionsReceiverChangeLeftSide);
                }
                else if (AcousticOptionsPanelViewModel.RightDevice.IncompleteReceiverChange)
                {
                    sidesString = UITranslator.GetString(AcousticOptionsReceiverChangeVent);
                }
                else
                {
                    throw new System.Exception("Neither device was in an incomplete receiver change state");
                }
            }
            else
            {
                // No condition applies, so no dialog is shown.
                return false;
            }

            // Look for instruments with play/pause in progress
            var playPauseManagedFittingInstruments = SupportedInstruments
                .Where(fi => (fi.TinnitusManager.TinnitusPlayPauseManager != null) && (fi.CanCommunicateWithLiveInstrument || fi.TinnitusManager.TinnitusPlayPauseManager.IsPlayPauseSimulated));
            // Collects the preset indices with a paused stimulus intent from instruments that have
            // a play/pause manager and are either live-connected or simulated.
            var programIndicesWithPausedStimulusIntent = new List<int>();
            foreach (var fi in playPauseManagedFittingInstruments)
            {
                var presetIndices = fi.TinnitusManager?.TinnitusPlayPauseManager?.PresetsWithPausedStimulusIntent;
                if (presetIndices != null)
                {
                    // The union removes duplicates when both sides report the same preset.
                    programIndicesWithPausedStimulusIntent = programIndicesWithPausedStimulusIntent.Union(presetIndices).ToList();
                }
            }

            // Report the programs with play/pause issues to the end user.
            if (programIndicesWithPausedStimulusIntent.Count > 0)
            {
                // Indices are converted using the first instrument's virtual hearing aid, so the
                // labels follow that instrument's program layout.
                var programIndicesStrings = PresetUtils.GetDispayableProgramIndices(Instruments.First().VirtualHearingAid, programIndicesWithPausedStimulusIntent);
                // Append the message
                sidesString += System.Environment.NewLine + System.Environment.NewLine;
                if (programIndicesWithPausedStimulusIntent.Count == 1)
                {
                    sidesString += string.Format(System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(SliderControlPlayPausedTinnitusStimulusWarning), programIndicesStrings[0]);
                }
                else
                {
                    // With three entries A, B, C and a comma list separator, this gives "A, B" and
                    // a separate last entry "C" for the plural message.
                    var commaSeparatedProgramIndices = string.Join(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ", programIndicesStrings[..^1]);
                    var lastProgramIndex = programIndicesStrings[programIndicesStrings.Length - 1].ToString(System.Globalization.CultureInfo.CurrentCulture);
                    sidesString += string.Format(System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(SliderControlPlayPausedTinnitusStimuliWarning), commaSeparatedProgramIndices, lastProgramIndex);
                }
            }

            var keepString = UITranslator.GetString(OKCommit);
            // The first button, the default one, carries the OKCommit text; the second is Stay.
            var dialogResult = SimpleCustomWpfMessageBox.ShowWithCustomButtons(sidesString,
                titleString,
                keepString,
                isButton1Default: true,
                UITranslator.GetString(StayButtonLabel),
                false,
                CustomMessageBoxIcon.Warning);

            // Only the OK button's text, compared case-insensitively, counts as leaving; any other
            // result means the user stays.
            return !string.Equals(keepString, dialogResult, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The transaction is labelled with the ordinary title, and the active flag lets the close
        /// paths know a rollback is still owed.
        /// </summary>
        public void BeginTransaction()
        {
            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(UITranslator.GetString(AcousticOptionsOrdinaryTitleString));
            _transactionStillActive = true;
        }

        /// <summary>
        /// A transaction with no changes is aborted instead of ended, so no empty undo step is
        /// recorded.
        /// </summary>
        public void CommitTransaction()
        {
            if (Controller.Dirty)
            {
                GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
                // clear the undo stack here, because we didn't clear after committing the hw/sw changes
                // because we wanted the user to be able to undo any settings changes between when they
                // clicked Ok and up until the point where they started the session (i.e. if they're
                // waiting a long time & have a weak signal)
                GlobalFittingData.Instance.UndoMgr.ClearStacks();
            }
            else
            {
                GlobalFittingData.Instance.UndoMgr.UndoTransactionAbort();
            }
            Controller.DataTrackChanges();
            _transactionStillActive = false;
        }

        /// <summary>
        /// After the undo rollback or abort, the controller is told to roll back its own tracked
        /// changes, and the transaction is marked closed.
        /// </summary>
        public void RollbackTransaction()
        {
            if (Controller.Dirty)
            {
                // #3559 - Need to Rollback in a Transaction in case we've changed software during
                // InitialAcoustics.  If we don't, it will cause those changes to go back to the
                // defaults after the rollback when the power switches on. Normally we would want
                // that, but it is in the session data and causes issues later, resulting in the software
                // being changed back to what it was when the user first entered InitialAcoustics
                using (FittingDataManager.CreateBinauralEventTransaction())
                {
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack();
                }
            }
            else
            {
                // Abort if nothing is dirty so we don't put an empty undo step into the Redo Stack
                GlobalFittingData.Instance.UndoMgr.UndoTransactionAbort();
            }

            Controller.RollbackChanges();

            _transactionStillActive = false;
        }

        /// <summary>
        /// Set by BeginTransaction and cleared by Commit and Rollback; every close path checks it
        /// before rolling back.
        /// </summary>
        private bool _transactionStillActive;

        /// <summary>
        /// Runs when the user declines to commit; it restarts the transaction only if neither side
        /// has a hardware change, otherwise the open transaction is left unchanged.
        /// </summary>
        private void UndoChanges()
        {
            //#5683 - This is ok because I've only seen a CableMismatch result in UndoChanges being called while in the session.
            //If that becomes a thing during the postSessionAcoustics this might not work.
            if (_transactionStillActive &&
                !Controller.LeftDeviceController.HasHardwareChange &&
                !Controller.RightDeviceController.HasHardwareChange)
            {
                RollbackTransaction();
                BeginTransaction();
            }
        }

    }
}
