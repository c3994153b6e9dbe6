using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Class for determining the state of recovery. Used to determine
    /// the state of Recovery depending on Initial state and State changes.
    /// 
    /// The idea behind this class was to get Recovery into a single manager
    /// class, so messaging could be consistent for user, and recovery could 
    /// be in as few places as possible in the Views.
    /// 
    /// Called via signal (sometimes from multiple places), and determines UI state
    /// from there.
    /// </summary>
    internal class CommunicationsRecoveryManager
    {
        /// <summary>
        /// Both side lists hold only single sides (Left or Right), without duplicates, because the
        /// helpers expand Both. A side leaves the success list when it fails again and leaves the
        /// failed list when it recovers.
        /// </summary>
        private readonly CommunicationsController _controller;
        private readonly CommunicationsRecoveryViewModel _viewModel;

        private DispatcherTimer _recoverySuccessfulTimer;

        private IWPFDialog _wirelessRecoveryDialog;

        /// <summary>
        /// Side the user last retried or cancelled, taken from the failed list at that moment. None
        /// until the first Ok or Cancel.
        /// </summary>
        private FittingSide _recoveryAttemptedSide = FittingSide.None;

        /// <summary>
        /// Pending waits keyed by side. Each entry is released once and removed on Ok or Cancel.
        /// </summary>
        private readonly Dictionary<FittingSide, CommunicationsRecoveryManagerRetryState> _retryStates = new();

        private readonly List<FittingSide> _failedRecoverySides = new List<FittingSide>();
        private readonly List<FittingSide> _successfulRecoverySides = new List<FittingSide>();

        public CommunicationsRecoveryManager(CommunicationsController communicationsController)
        {
            _controller = communicationsController;
            _viewModel = new CommunicationsRecoveryViewModel(this);
        }
    
        /// <summary>
        /// Ok handler. With failed sides it hides the popup, records the attempted side, and clears
        /// those sides from the failed list (DisplayRecovery adds them back if the retry fails). It
        /// then releases each waiting retry state as approved. With no failed sides it only hides
        /// the popup.
        /// </summary>
        public void PerformRecovery()
        {
            if (_failedRecoverySides.Count > 0)
            {
                ShowRecoveryPopup(false);

                // Must run before RemoveFailedRecoverySide because it reads the failed list.
                SetRecoveryAttemptedSide();
                // Reset the failed recovery state as we are attempting to recover the hardware again.
                // If the failed handler is called, it will get added back in.
                RemoveFailedRecoverySide(_recoveryAttemptedSide);

                // Unblock communications.
                foreach (var side in _recoveryAttemptedSide.GetSingleSideIterator())
                {
                    if (_retryStates.TryGetValue(side, out var retryManager))
                    {
                        // No Cancel, retry manager.
                        retryManager.HandleRecoveryAttempt(isCancelledByUser: false);
                        _retryStates.Remove(side);
                    }
                }
            }
            else
            {
                ShowRecoveryPopup(false);
            }
        }

        /// <summary>
        /// Same steps as Ok, but signals the waits as not approved, and it always runs. With no
        /// failed sides the attempted side keeps its previous value, and the loop uses that.
        /// </summary>
        public void CancelRecovery()
        {
            ShowRecoveryPopup(false);

            SetRecoveryAttemptedSide();
            // Reset the failed recovery state as we are attempting to recover the hardware again.
            // If the failed handler is called, it will get added back in.
            RemoveFailedRecoverySide(_recoveryAttemptedSide);

            // Cancel recovery.
            foreach (var side in _recoveryAttemptedSide.GetSingleSideIterator())
            {
                if (_retryStates.TryGetValue(side, out var retryManager))
                {
                    retryManager.HandleRecoveryAttempt(isCancelledByUser: true);
                    _retryStates.Remove(side);
                }

            }
        }

        /// <summary>
        /// Two failed sides give Both and one gives that side. An empty list leaves the previous
        /// value unchanged.
        /// </summary>
        public void SetRecoveryAttemptedSide()
        {
            if (_failedRecoverySides.Count == 2)
            {
                _recoveryAttemptedSide = FittingSide.Binaural;
            }
            if (_failedRecoverySides.Contains(FittingSide.Left) && _failedRecoverySides.Count == 1)
            {
                _recoveryAttemptedSide = FittingSide.Left;
            }
            if (_failedRecoverySides.Contains(FittingSide.Right) && _failedRecoverySides.Count == 1)
            {
                _recoveryAttemptedSide = FittingSide.Right;
            }
        }

        /// <summary>
        /// Broadcasted when a particular hardware fails communication. Will initiate recovery state.
        /// </summary>
        public void DisplayRecovery(FittingSide side, bool isInitial, CommunicationsRecoveryManagerRetryState retryState)
        {
            // Replaces any earlier retry state for the same side. The earlier one is not signalled
            // here.
            _retryStates[side] = retryState;

            _viewModel.CanInitiateRecovery = true;

            LogDebugInfo(side + " side needs to be recovered");

            AddFailedRecoverySide(side);
            RemoveSuccessfulRecoverySide(side);

            // The popup is closed and recreated only when the text changed or none is open, so
            // repeated failures with the same text do not reopen it.
            if (UpdateRecoveryText(isInitial) || _wirelessRecoveryDialog == null)
            {
                ShowRecoveryPopup(true);
            }
        }

        /// <summary>
        /// Broadcasted when a particular hardware becomes successful in recovering communication
        /// </summary>
        public void DisplayRecoverySucceeded(FittingSide side)
        {
            // Retry is disabled while the success message is shown.
            _viewModel.CanInitiateRecovery = false;

            LogDebugInfo("Recovery for side " + side + "was successful");

            RemoveFailedRecoverySide(side);
            AddSuccessfulRecoverySide(side);

            if (UpdateRecoveryText(false) || _wirelessRecoveryDialog == null)
            {
                ShowRecoveryPopup(true);
            }

            // The success text stays up for five seconds before RecoverySuccessful runs.
            BeginRecoverySuccessfulTimer();
        }

        /// <summary>
        /// Change the recovery message based on our current recovery state.
        /// Returns true if text was changed
        /// </summary>
        private bool UpdateRecoveryText(bool isInitial)
        {
            //Only update if recovery text needs to be changed
            if (DetermineRecoveryText(isInitial) != _viewModel.RecoveryText)
            {
                _viewModel.RecoveryText = DetermineRecoveryText(isInitial);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order of choice: initial failure text by failed sides and programmer type; then success
        /// text once at least as many sides succeeded as were attempted; then mixed results when
        /// Both was attempted; then a per-side fallback; then the generic default. Example:
        /// attempted Right with success list [Right] gives 1 &lt;= 1 and the right-side success
        /// text.
        /// </summary>
        private string DetermineRecoveryText(bool isInitial)
        {
            var isProgrammerWireless = _controller.CommServices.CommunicationsManager.ProgrammerModel.IsProgrammerWireless;

            // This is checking whether recovery is starting and if it is,
            // we always want to use the initial text (with the exception of a couple scenarios that we'll cover elsewhere).
            if (isInitial)
            {
                if (_failedRecoverySides.Count == 2)
                {
                    if (!isProgrammerWireless)
                    {
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Both_Sides_Power_and_Connection_Loss_Wired_Text2);
                    }
                    else
                    {
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Both_Sides_Power_and_Connection_Loss_Wireless_Text3);
                    }
                }
                else if (_failedRecoverySides.Contains(FittingSide.Right))
                {
                    if (!isProgrammerWireless)
                    {
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Right_Side_Power_and_Connection_Loss_Wired_Text2);
                    }
                    else
                    {
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Right_Side_Power_and_Connection_Loss_Wireless_Text3);
                    }
                }
                else if (_failedRecoverySides.Contains(FittingSide.Left))
                {
                    if (!isProgrammerWireless)
                    {
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Left_Side_Power_and_Connection_Loss_Wired_Text2);
                    }
                    else
                    {
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Left_Side_Power_and_Connection_Loss_Wireless_Text3);
                    }
                }
            }


            // Now checking whether every attempted recovery side has succeeded
            if (_recoveryAttemptedSide.GetSingleSideIterator().Count() <= _successfulRecoverySides.Count)
            {
                // Check two different cases when both sides are being attempted.
                // Case 1: both sides succeeded
                if (_recoveryAttemptedSide == FittingSide.Binaural && _successfulRecoverySides.Count == 2)
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Both_Sides_Connection_Successfully_Regained_No_Text_HIF_Device_No_PFS2_Text);
                }
                // Case 2: only one side was attempted initially and succeeded, but the other was added later and succeeded as well
                else if (_recoveryAttemptedSide == FittingSide.Right || 
                        (_recoveryAttemptedSide == FittingSide.Binaural && _successfulRecoverySides.Contains(FittingSide.Right)))
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Right_Side_Connection_Successfully_Regained_No_Text_HIF_Device_No_PFS2_Text);
                }
                else if (_recoveryAttemptedSide == FittingSide.Left ||
                            (_recoveryAttemptedSide == FittingSide.Binaural && _successfulRecoverySides.Contains(FittingSide.Left)))
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Left_Side_Connection_Successfully_Regained_No_Text_HIF_Device_No_PFS2_Text);
                }
            }
            //Now considering some tricky cases
            if (_recoveryAttemptedSide == FittingSide.Binaural)
            {
                if (_failedRecoverySides.Count == 2)
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Both_Sides_Try_Next_Steps_HIF_Device_No_PFS2_Text);
                }
                else if (_successfulRecoverySides.Count > 0)
                {
                    //One side succeeded, we know the other failed at this point 
                    if (_failedRecoverySides.Contains(FittingSide.Left) || _successfulRecoverySides.Contains(FittingSide.Right))
                    {
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Left_Side_Try_Next_Steps_Right_Side_Successful_No_Text_HIF_Device_No_PFS2_Text);
                    }
                    else if (_failedRecoverySides.Contains(FittingSide.Right) || _successfulRecoverySides.Contains(FittingSide.Left))
                    {
                        return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Right_Side_Try_Next_Steps_Left_Side_Successful_No_Text_HIF_Device_No_PFS2_Text);
                    }
                }
            }
            //Default message for if something else is wrong, should not reach this if all else works as it should
            if (_failedRecoverySides.Contains(FittingSide.Left))
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Left_Side_Try_Next_Steps_HIF_Device_No_PFS2_Text);
            }
            else if (_failedRecoverySides.Contains(FittingSide.Right))
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_Right_Side_Try_Next_Steps_HIF_Device_No_PFS2_Text);
            }

            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RemoteProgramming_All_Sides_Power_and_Connection_Loss_Default_Text);
        }

        private void AddFailedRecoverySide(FittingSide side)
        {
            foreach (var item in side.GetSingleSideIterator())
            {
                if (!_failedRecoverySides.Contains(item))
                {
                    _failedRecoverySides.Add(item);
                }
            }
        }

        private void RemoveFailedRecoverySide(FittingSide side)
        {
            foreach (var item in side.GetSingleSideIterator())
            {
                if (_failedRecoverySides.Contains(item))
                {
                    _failedRecoverySides.Remove(item);
                }
            }
        }

        private void AddSuccessfulRecoverySide(FittingSide side)
        {
            foreach (var item in side.GetSingleSideIterator())
            {
                if (!_successfulRecoverySides.Contains(item))
                {
                    _successfulRecoverySides.Add(item);
                }
            }
        }

        private void RemoveSuccessfulRecoverySide(FittingSide side)
        {
            foreach (var item in side.GetSingleSideIterator())
            {
                if (_successfulRecoverySides.Contains(item))
                {
                    _successfulRecoverySides.Remove(item);
                }
            }
        }

        #region Recovery Popup Display Logic

        /// <summary>
        /// Replaces any running timer so only one is pending, and each success restarts the five
        /// seconds.
        /// </summary>
        private void BeginRecoverySuccessfulTimer()
        {
            LogDebugInfo("Beginning recovery successful timer...");

            if (_recoverySuccessfulTimer != null)
            {
                _recoverySuccessfulTimer.Stop();
                _recoverySuccessfulTimer = null;
            }

            // This constructor starts the timer at once on the current dispatcher. It ticks every
            // five seconds until stopped.
            _recoverySuccessfulTimer = new DispatcherTimer(
                new TimeSpan(0, 0, 5),
                DispatcherPriority.Normal,
                RecoverySuccessful,
                Dispatcher.CurrentDispatcher);
        }

        /// <summary>
        /// Fired when recovery successful has been displayed
        /// long enough.
        /// </summary>
        private void RecoverySuccessful(object sender, EventArgs e)
        {
            LogDebugInfo("RecoverySuccessful timer fired.");

            // Clear list as we don't care about sides that were once successful.
            _successfulRecoverySides.Clear();

            //Automatically bring down the recovery popup if there are no remaining failed sides
            if (_failedRecoverySides.Count == 0)
            {
                _recoverySuccessfulTimer?.Stop();
                _recoverySuccessfulTimer = null;
                ShowRecoveryPopup(false);
            }
        }

        /// <summary>
        /// Shows (or hides) our Recovery popup
        /// </summary>
        private void ShowRecoveryPopup(bool show)
        {
            // Any open popup is always closed first. Showing therefore recreates it, while hiding
            // or suppression leaves none open.
            _wirelessRecoveryDialog?.PerformClose();
            _wirelessRecoveryDialog = null;

            // Recovery shouldn't be shown during firmware update or after the expected communications error shown after update
            if (CurrentViewManager.Instance.SuppressRecoveryDialog)
            {
                // Leaves no dialog reference, so the next failure or success tries to show the
                // popup again.
                return;
            }

            if (!show)
            {
                return;
            }

            _wirelessRecoveryDialog = WPFDialog.CreateDialog(
                String.Empty,
                false,
                new RecoveryControl
                {
                    DataContext = _viewModel
                });

            _wirelessRecoveryDialog.ShowDialog();
        }
        #endregion

        #region Logging

        private void LogDebugInfo(string s)
        {
            // Invariant culture keeps the log format independent of the user's locale.
            BasicLogManager.GetLogger(GetType()).Info(string.Format(CultureInfo.InvariantCulture, "CommunicationsViewModel->RecoveryViewModel: {0}", s));
        }

        #endregion

        /// <summary>
        /// View Model for the Recovery Display
        /// </summary>
        private class CommunicationsRecoveryViewModel : PropertyChangedViewModel
        {
            /// <summary>
            /// The commands have no CanExecute, so CanInitiateRecovery is exposed for the view to
            /// bind. Ok and Cancel go straight to the manager.
            /// </summary>
            private readonly CommunicationsRecoveryManager _recoveryManager;

            public CommunicationsRecoveryViewModel(CommunicationsRecoveryManager recoveryManager)
            {
                _recoveryManager = recoveryManager;

                OkCommand = new DelegateCommand(ExecuteOk);
                CancelCommand = new DelegateCommand(ExecuteCancel);
            }

            private bool _canInitiateRecovery;
            public bool CanInitiateRecovery
            {
                get => _canInitiateRecovery;
                set => SetProperty(ref _canInitiateRecovery, value);
            }

            private string _recoveryText;
            public string RecoveryText
            {
                get => _recoveryText;
                set => SetProperty(ref _recoveryText, value);
            }

            public ICommand OkCommand { get; }
            private void ExecuteOk(object parameter)
            {
                _recoveryManager.PerformRecovery();
            }

            public ICommand CancelCommand { get; }
            private void ExecuteCancel(object parameter)
            {
                _recoveryManager.CancelRecovery();
            }
        }
    }
}
