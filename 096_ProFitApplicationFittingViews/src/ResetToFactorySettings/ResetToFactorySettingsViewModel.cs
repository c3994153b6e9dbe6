/*
 * Drives a dialog that resets instruments to factory settings one side at a time, showing its
 * state through bindable text, visibility and enable flags. SetActive keeps only sides in live
 * fitting, subscribes to their connection status and picks the current side; SetInactive removes
 * those subscriptions and is meant to pair with it. ExecuteReset walks the current side's single
 * sides not yet completed, runs each side's reset task through the task runner and records
 * finished sides in _completedSides, so a later run skips them. Status events, task outcomes and
 * progress events move the view between the ready, working, disconnected, failed and done states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services;
using PRINOZO.Fitting.Services.ResetToFactorySettings;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.SideButtonControl;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.ResetToFactorySettings
{
    /// <summary>
    /// The NonShared policy makes MEF create a new instance for each import, so every dialog has
    /// its own completed-side and state tracking.
    /// </summary>
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class ResetToFactorySettingsViewModel : PropertyChangedViewModel
    {
        #region Command Functions
        private DelegateCommand _resetCommand;
        private DelegateCommand _cancelCommand;

        /// <summary>
        /// Commands are created on first read and cached; each is built with only an execute
        /// delegate.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                if (_resetCommand == null)
                {
                    _resetCommand = new DelegateCommand(ExecuteReset);
                }
                return _resetCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new DelegateCommand(ExecuteCancel);
                }
                return _cancelCommand;
            }
        }
        #endregion Command Functions

        #region Cancel Command Logic
        /// <summary>
        /// Cancel command executed event.
        /// </summary>
        public event EventHandler<CloseCommandEventArgs> CancelCommandExecuted;

        /// <summary>
        /// Copies the event to a local before invoking, so a handler removed between the null check
        /// and the call cannot cause a null reference; every caller here passes true.
        /// </summary>
        private void FireCancelCommandExecuted(bool isCanceled)
        {
            var handlers = CancelCommandExecuted;
            handlers?.Invoke(this, new CloseCommandEventArgs(isCanceled));
        }
        #endregion Cancel Command Logic

        #region Display Properties
        public string StatusText
        {
            get { return _statusText; }
            set { SetProperty(ref _statusText, value); }
        }

        public Visibility StatusVisibility
        {
            get { return _statusVisibility; }
            set { SetProperty(ref _statusVisibility, value); }
        }

        public Visibility ProgressVisibility
        {
            get { return _progressVisibility; }
            set { SetProperty(ref _progressVisibility, value); }
        }

        public string InstructionsText
        {
            get { return _instructionsText; }
            set { SetProperty(ref _instructionsText, value); }
        }

        public Visibility WarningVisibility
        {
            get { return _warningVisibility; }
            set { SetProperty(ref _warningVisibility, value); }
        }
        public string WarningText
        {
            get { return _warningText; }
            set { SetProperty(ref _warningText, value); }
        }

        public int ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value); }
        }

        public string ResetText
        {
            get { return _resetText; }
            set { SetProperty(ref _resetText, value); }
        }

        public bool EnableReset
        {
            get { return _enableReset; }
            set { SetProperty(ref _enableReset, value); }
        }

        public string CancelText
        {
            get { return _cancelText; }
            set { SetProperty(ref _cancelText, value); }
        }

        public bool EnableCancel
        {
            get { return _enableCancel; }
            set { SetProperty(ref _enableCancel, value); }
        }

        public bool EnableSides
        {
            get { return _enableSides; }
            set { SetProperty(ref _enableSides, value); }
        }

        /// <summary>
        /// While Failed is true, connection status events are ignored; ResetControls or Working
        /// clears it.
        /// </summary>
        public bool Failed
        {
            get { return _failed; }
            set { SetProperty(ref _failed, value); }
        }

        /// <summary>
        /// Starts true, which would make ExecuteReset close the dialog; SetActive's call to
        /// ResetControls clears it. After Done it turns the Reset button into an OK button.
        /// </summary>
        public bool Finished
        {
            get { return _finished; }
            set { SetProperty(ref _finished, value); }
        }

        public bool IsWorking
        {
            get { return _isWorking; }
            set { SetProperty(ref _isWorking, value); }
        }

        #endregion Display Properties

        #region Data Properties

        /// <summary>
        /// Accumulates sides whose reset succeeded; nothing here clears it, so those sides are
        /// skipped by later runs and their status events are ignored.
        /// </summary>
        private readonly SideHelper _completedSides = new SideHelper(FittingSide.None);

        public FittingSide CrosTransmitterSide => FittingSide.None;

        /// <summary>
        /// Sides the caller allows; SetActive narrows this to the sides in live fitting and stores
        /// the result in SupportedSide.
        /// </summary>
        readonly FittingSide _supportedResetSide = FittingSide.None;
        public FittingSide SupportedSide { get; private set; }
        /// <summary>
        /// The single side whose task is running, or None; during a run, status events matter only
        /// for the side included here.
        /// </summary>
        private FittingSide _runningSide = FittingSide.None;

        private string _statusText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Status);
        private Visibility _statusVisibility;
        private Visibility _progressVisibility;
        private string _instructionsText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Messages);
        private Visibility _warningVisibility;
        private string _warningText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Warning);
        private int _progressValue;
        private string _resetText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Reset);
        private bool _enableReset = true;
        private string _cancelText = UITranslator.GetString(ProFitStringKeys.Common_Cancel);
        private bool _enableCancel = true;
        private bool _enableSides = true;
        private bool _failed;
        private bool _finished = true;
        private bool _isWorking;

        /// <summary>
        /// ResetControls runs only when SetProperty reports a change, so choosing another side
        /// returns the dialog to its ready state.
        /// </summary>
        public FittingSide CurrentSide
        {
            get { return _currentSide; }
            set
            {
                if (SetProperty(ref _currentSide, value))
                {
                    ResetControls();
                }
            }
        }
        private FittingSide _currentSide = FittingSide.None;

        public bool AllowSideChange => true;
        /// <summary>
        /// Side requested by the caller; SetActive uses it only when it has a value other than None
        /// that lies within SupportedSide.
        /// </summary>
        private readonly FittingSide? _currentResetSide;

        public bool DisplayBinauralToggleButton => IsBinauralSupported;

        /// <summary>
        /// True only when SupportedSide is still Binaural after SetActive removes the sides that
        /// are not in live fitting.
        /// </summary>
        public bool IsBinauralSupported => SupportedSide == FittingSide.Binaural;

        readonly IResetToFactorySettingsCommunicationsServicesProvider _resetToFactorySettingsCommunicationsServices;

        readonly IPair<ISideButtonDeviceInformationViewModel> _deviceInformationViewModels;

        public ISideButtonDeviceInformationViewModel LeftInstrumentInfo => _deviceInformationViewModels.Left;

        public ISideButtonDeviceInformationViewModel RightInstrumentInfo => _deviceInformationViewModels.Right;
        #endregion

        /// <summary>
        /// The provider is passed through ThrowIfNull, the current side defaults to null, and the
        /// pair of device view models starts empty until SetActive fills it.
        /// </summary>
        [ImportingConstructor]
        public ResetToFactorySettingsViewModel(
            IResetToFactorySettingsCommunicationsServicesProvider setToShipSettingsServicesProvider,
            FittingSide supportedResetSide,
            FittingSide? currentResetSide = null)
        {
            _resetToFactorySettingsCommunicationsServices =
                setToShipSettingsServicesProvider.ThrowIfNull(nameof(setToShipSettingsServicesProvider));
            _supportedResetSide = supportedResetSide;
            _currentResetSide = currentResetSide;
            _deviceInformationViewModels = new PairViewModel<ISideButtonDeviceInformationViewModel>();

        }

        /// <summary>
        /// Must run before the dialog is used. Example: supported Binaural with only the left side
        /// in live fitting gives SupportedSide Left, so a requested Right fails the inclusion check
        /// and CurrentSide becomes Left.
        /// </summary>
        public void SetActive()
        {
            var supportedSide = _supportedResetSide;

            foreach (var side in _supportedResetSide.GetSingleSideIterator())
            {
                // A side not in live fitting is removed from the supported set and gets neither a
                // status subscription nor a device view model.
                if (_resetToFactorySettingsCommunicationsServices.ConnectionStatusServices[side].IsInLiveFitting == true)
                {
                    _resetToFactorySettingsCommunicationsServices.ConnectionStatusServices[side].FittingConnectionStatusChanged += ConnectionStatusServices_FittingConnectionStatusChanged;
                    _deviceInformationViewModels[side] = new DiscoveryDataSideButtonDeviceInfoViewModel(_resetToFactorySettingsCommunicationsServices.AidDiscoveryData[side]);
                }
                else
                {
                    supportedSide = supportedSide.RemoveSide(side);
                }
            }

            SupportedSide = supportedSide;

            if (_currentResetSide.HasValue && _currentResetSide != FittingSide.None
                && SupportedSide.IsSideIncluded(_currentResetSide.GetValueOrDefault()))
            {
                CurrentSide = _currentResetSide.Value;
            }
            else
            {
                // Falling back to the whole supported set means all remaining sides are reset
                // together when no usable side was requested.
                CurrentSide = SupportedSide;
            }

            // Runs even if the CurrentSide assignment already called ResetControls, so the
            // controls are refreshed when the side did not change.
            ResetControls();
        }

        /// <summary>
        /// Unsubscribes from SupportedSide's sides, the same set SetActive subscribed.
        /// </summary>
        public void SetInactive()
        {
            foreach (FittingSide side in SupportedSide.GetSingleSideIterator())
            {
                _resetToFactorySettingsCommunicationsServices.ConnectionStatusServices[side].FittingConnectionStatusChanged -= ConnectionStatusServices_FittingConnectionStatusChanged;
            }
        }

        #region instrument status and state functions

        /// <summary>
        /// Expects the sender to be a SideCommunicationsAdapter, whose Side is read directly.
        /// Outside a run, a disconnect fails the dialog and any other status refreshes the ready
        /// state. During a run only the running side counts: a disconnect fails, any status other
        /// than InFitting shows the disconnected warning, and InFitting restores the controls.
        /// </summary>
        private void ConnectionStatusServices_FittingConnectionStatusChanged(object sender, FittingConnectionStatusEventArgs e)
        {
            Side status_side = (sender as SideCommunicationsAdapter).Side;

            if (_completedSides.IsSideIncluded(status_side) || Failed)
            {
                return;
            }
            if (CurrentSide.IsSideIncluded(status_side))
            {
                if (IsWorking == false)
                {
                    if (e.NewStatus == FittingConnectionStatus.Disconnected)
                    {
                        SetFailedState();
                    }
                    else
                    {
                        ResetControls();
                    }
                }
                else if (IsWorking == true && _runningSide.IsSideIncluded(status_side))
                {
                    if (e.NewStatus == FittingConnectionStatus.Disconnected)
                    {
                        SetFailedState();
                    }
                    else if (e.NewStatus != FittingConnectionStatus.InFitting)
                    {
                        SetDisconnectedState();
                    }
                    else
                    {
                        ResetControls();
                    }
                }
            }

        }

        /// <summary>
        /// Reset is disabled but side selection stays enabled, and Failed is left unchanged, so a
        /// later status event or side change can bring back the ready state.
        /// </summary>
        private void SetDisconnectedState()
        {
            WarningText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Disconnected);
            WarningVisibility = Visibility.Visible;
            EnableReset = false;
            EnableCancel = true;
            EnableSides = true;
            DisplayFailedMessage();
        }

        /// <summary>
        /// Failed set to true stops status handling and the sides are locked, leaving Cancel as the
        /// only enabled action until ResetControls or Working runs.
        /// </summary>
        private void SetFailedState()
        {
            WarningVisibility = Visibility.Collapsed;
            Failed = true;
            EnableReset = false;
            EnableCancel = true;
            EnableSides = false;
            DisplayFailedMessage();
        }

        /// <summary>
        /// Clears the run tracking and returns to the ready state. Reset is enabled only if every
        /// side of CurrentSide that is not yet completed is connected and in fitting; otherwise the
        /// disconnected warning is shown.
        /// </summary>
        private void ResetControls()
        {
            Finished = IsWorking = Failed = false;
            _runningSide = FittingSide.None;
            ResetText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Reset);
            InstructionsText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Messages);
            ProgressValue = 0;

            if (DoesTheCurrentSideContainADisconnectedAid())
            {
                SetDisconnectedState();
            }
            else
            {
                EnableReset = true;
                WarningVisibility = Visibility.Visible;
                WarningText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Warning);
                StatusText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Status);
                StatusVisibility = Visibility.Visible;
                ProgressVisibility = Visibility.Visible;
            }

            EnableCancel = true;
            EnableSides = true;
        }

        /// <summary>
        /// Checks only sides not yet completed: for example, CurrentSide Binaural with Left done
        /// looks at Right alone.
        /// </summary>
        private bool DoesTheCurrentSideContainADisconnectedAid()
        {
            var sidesConnected = _resetToFactorySettingsCommunicationsServices.ConnectionStatusServices.ViewFrom(CurrentSide.RemoveSide(_completedSides.Side));
            return sidesConnected.Any(x => !x.IsInstrumentConnectedAndInFitting);
        }

        /// <summary>
        /// Locks every input and hides the warning for the run; ExecuteReset calls it before the
        /// first side.
        /// </summary>
        private void Working()
        {
            Failed = false;
            IsWorking = true;
            Finished = false;
            ProgressValue = 0;
            EnableReset = false;
            EnableCancel = false;
            EnableSides = false;
            WarningVisibility = Visibility.Collapsed;
            StatusVisibility = Visibility.Visible;
            ProgressVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Reset becomes an enabled OK button while Finished is true, so the next press closes the
        /// dialog; Cancel and the sides are locked and progress is hidden.
        /// </summary>
        private void Done()
        {
            Finished = true;
            IsWorking = false;
            ResetText = UITranslator.GetString(ProFitStringKeys.Common_Ok);
            WarningVisibility = Visibility.Collapsed;
            WarningText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Warning);
            StatusText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Success);
            InstructionsText = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Cleanup);
            EnableReset = true;
            EnableCancel = false;
            EnableSides = false;
            StatusVisibility = Visibility.Hidden;
            ProgressVisibility = Visibility.Hidden;
        }

        private void UpdateProgress(int value, string statusText)
        {
            ProgressValue = value;
            StatusText = statusText;
        }
        #endregion instrument status and state functions

        #region Execute Functions
        /// <summary>
        /// A second press after success closes the dialog through the cancel event. Otherwise the
        /// remaining sides run in order, stopping at the first side that is disconnected before it
        /// starts or whose task does not succeed; Success is tracked only when the completed set
        /// equals CurrentSide.
        /// </summary>
        private async void ExecuteReset(object parameter)
        {
            if (Finished && !Failed)
            {
                FireCancelCommandExecuted(true);
            }
            else
            {
                Working();
                // The busy cursor is released when the using block ends, after the loop's awaits
                // have finished.
                using (ApplicationCursorManager.SetDisposableCursor(CursorType.BusyCursor))
                {
                    var log = BasicLogManager.GetLogger(GetType());
                    log.Info(log.MakeSummaryString("ResetToFactory Started (" + CurrentSide + ")"));

                    // The filter is evaluated lazily, but the loop adds only the side just yielded
                    // to _completedSides, so sides still to come are checked correctly.
                    var incompleteSides = CurrentSide.GetSingleDormerex2SideIterator().Where(side => !_completedSides.IsSideIncluded(side));
                    foreach (var side in incompleteSides)
                    {
                        _runningSide = side.ToFittingSide();

                        if (!_resetToFactorySettingsCommunicationsServices.ConnectionStatusServices[side].IsInstrumentConnectedAndInFitting)
                        {
                            SetDisconnectedState();
                            break;
                        }

                        // Sides completed before a break stay recorded, so a later run resets only
                        // the rest.
                        if (!(await ExecuteFactoryResetOneSide(side)).IsSuccess)
                        {
                            break;
                        }
                        _completedSides.Add(side);
                        _runningSide = FittingSide.None;
                    }

                    // Example: CurrentSide Binaural with Left done and Right disconnected leaves
                    // _completedSides at Left, so Fail is tracked and Done is skipped, and the
                    // disconnected or failed state stays on screen.
                    if (_completedSides.Side == CurrentSide)
                    {
                        TrackData.ResetToFactoryResult("Success");
                        Done();
                    }
                    else
                    {
                        TrackData.ResetToFactoryResult("Fail");
                    }
                }
            }
        }


        /// <summary>
        /// IsDisconnect separates a disconnect from a task failure; both are unsuccessful results.
        /// </summary>
        private class SetToShipSettingsResult
        {
            public bool IsSuccess { get; }
            public bool IsDisconnect { get; }

            public SetToShipSettingsResult(bool isSuccess, bool isDisconnect)
            {
                IsSuccess = isSuccess;
                IsDisconnect = isDisconnect;
            }
        }

        /// <summary>
        /// Returns success without doing anything when the side is outside CurrentSide. After
        /// ConfigureAwait(false), the rest of this method, including the state setters, may run off
        /// the UI thread.
        /// </summary>
        private async Task<SetToShipSettingsResult> ExecuteFactoryResetOneSide(Side side)
        {
            if (CurrentSide.IsSideIncluded(side))
            {
                var taskOneSide = _resetToFactorySettingsCommunicationsServices.GetResetToFactorySettingsTaskForSide(side.ToFittingSide());

                taskOneSide.ProgressChanged += FactoryResetTask_OnProgressChanged;
                try
                {
                    await _resetToFactorySettingsCommunicationsServices.TaskRunner.ExecuteTaskAsync(taskOneSide).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    var log = BasicLogManager.GetLogger("Ship Settings");
                    log.Error(e);
                    if (taskOneSide.Status == CommunicationsTaskStatus.Failed)
                    {
                        SetFailedState();
                        return new SetToShipSettingsResult(false, false);
                    }
                }
                finally
                {
                    // Unsubscribing in finally detaches the handler on every path, including the
                    // early return.
                    taskOneSide.ProgressChanged -= FactoryResetTask_OnProgressChanged;
                }

                if (taskOneSide.Status == CommunicationsTaskStatus.CompletedWithDisconnectedException)
                {
                    SetDisconnectedState();
                    return new SetToShipSettingsResult(false, true);
                }
            }

            return new SetToShipSettingsResult(true, false);
        }

        /// <summary>
        /// Maps each progress stage to a fixed percentage (5, 30, 75, 100) and a localized status
        /// formatted with the side name looked up under the Common_ key for e.Side. A stage not
        /// listed resets progress to 0 with the generic status text.
        /// </summary>
        private void FactoryResetTask_OnProgressChanged(object sender, ResetToFactorySettingsProgressEventArgs e)
        {
            var setToShipProgress = 0;
            var setToShipStatus = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Status);
            var setToShipSide = UITranslator.GetString("Common_" + e.Side);
            switch (e.ResetToFactorySettingsProgress)
            {
                case ResetToFactorySettingsProgress.SendingResetToFactorySettingCommand:
                    setToShipProgress = 5;
                    setToShipStatus = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Sending_ResetPacket);
                    setToShipStatus = string.Format(CultureInfo.InvariantCulture, setToShipStatus, setToShipSide);
                    break;
                case ResetToFactorySettingsProgress.SuccessResetPacket:
                    setToShipProgress = 30;
                    setToShipStatus = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Working);
                    setToShipStatus = string.Format(CultureInfo.InvariantCulture, setToShipStatus, setToShipSide);
                    break;
                case ResetToFactorySettingsProgress.Resetting:
                    setToShipProgress = 75;
                    setToShipStatus = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Working);
                    setToShipStatus = string.Format(CultureInfo.InvariantCulture, setToShipStatus, setToShipSide);
                    break;
                case ResetToFactorySettingsProgress.Reset:
                    setToShipProgress = 100;
                    setToShipStatus = UITranslator.GetString(ProFitStringKeys.Controls_ResetToFactorySettings_Success_OneSide);
                    setToShipStatus = string.Format(CultureInfo.InvariantCulture, setToShipStatus, setToShipSide);
                    break;
            }
            UpdateProgress(setToShipProgress, setToShipStatus);
            if (e.ResetToFactorySettingsProgress == ResetToFactorySettingsProgress.Reset)
            {
                // Pause a little bit so the user can see the success message.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Closes through the same event as a finished reset, always passing true.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            FireCancelCommandExecuted(true);
        }

        /// <summary>
        /// Used by both the disconnected and failed states; it overwrites any progress status text.
        /// </summary>
        private void DisplayFailedMessage()
        {
            StatusText = UITranslator.GetString(ProFitStringKeys.Common_Failed);
            StatusVisibility = Visibility.Visible;
        }

        #endregion Execute Functions
    }
}
