namespace ProFit.Application.FittingViews.RealTime {
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Threading;
    using Zenrovio.Shared.Framework.MVVM;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Application.FittingLogicCore.RealTime;
    using ProFit.Framework.Components;
    using Zenrovio.Shared.Controls.WPF;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Defines a ViewModel for RealTimeControlView.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RealTimeControlViewModel : AdjustmentFittingViewModel {
        /// <summary>
        /// Backing field for <see cref="RealTimeControlToolTip"/>.
        /// </summary>
        private string _realTimeControlToolTip;

        /// <summary>
        /// A value indicating whether the realtime view is presented.
        /// </summary>
        private bool _isRealTimeViewPresented;

        /// <summary>
        /// A real time provider.
        /// </summary>
        private readonly IRealTimeProvider _realTimeProvider;

        /// <summary>
        /// Services that can display a message to the user.
        /// </summary>
        [Import]
        public IDisplayServices DisplayServices { get; set; }

        /// <summary>
        /// A current memory index provider.
        /// </summary>
        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;

        /// <summary>
        /// A memory environment memory provider.
        /// </summary>
        private readonly IMemoryEnvironmentProvider _memoryEnvironmentProvider;

        /// <summary>
        /// A fitting feature support service.
        /// </summary>
        private readonly IFittingFeatureSupportService _fittingFeatureSupportService;

        /// <summary>
        /// If the view model has shown the capture message. Used to prevent the message being displayed multiple times.
        /// </summary>
        private bool _isCanCaptureMsgShown;

        /// <summary>
        /// Backing field for <see cref="RealTimeButtonCommand"/>.
        /// </summary>
        private DelegateCommand _realTimeButtonCommand;

        /// <summary>
        /// Backing field for <see cref="CloseRealTimeButtonCommand"/>.
        /// </summary>
        private DelegateCommand _closeRealTimeButtonCommand;

        /// <summary>
        /// Backing field for <see cref="CaptureSingleCommand"/>.
        /// </summary>
        private DelegateCommand _captureSingleCommand;

        /// <summary>
        /// Backing field for <see cref="CaptureAvgCommand"/>.
        /// </summary>
        private DelegateCommand _captureAvgCommand;

        /// <summary>
        /// Backing field for <see cref="CapturePlayPauseCommand"/>.
        /// </summary>
        private DelegateCommand _capturePlayPauseCommand;

        /// <summary>
        /// Backing field for <see cref="ViewsMenuIsOpen"/>.
        /// </summary>
        private bool _viewsMenuIsOpen;

        /// <summary>
        /// Backing field for <see cref="ViewsMenuCommand"/>.
        /// </summary>
        private DelegateCommand _viewsMenuCommand;

        /// <summary>
        /// Backing field for <see cref="CaptureDisplayMenuIsOpen"/>.
        /// </summary>
        private bool _captureDisplayMenuIsOpen;

        /// <summary>
        /// Backing field for <see cref="CaptureDisplayMenuCommand"/>.
        /// </summary>
        private DelegateCommand _captureDisplayMenuCommand;

        /// <summary>
        /// Backing field for <see cref="DisplayMenuIsOpen"/>.
        /// </summary>
        private bool _displayMenuIsOpen;

        /// <summary>
        /// Backing field for <see cref="DisplayMenuCommand"/>.
        /// </summary>
        private DelegateCommand _displayMenuCommand;

        /// <summary>
        /// Initializes an instance of the <see cref="RealTimeControlViewModel"/> class.
        /// </summary>
        /// <param name="displayMenuViewModel">The display menu.</param>
        /// <param name="captureDisplayMenuViewModel">The capture display menu.</param>
        /// <param name="viewsMenuViewModel">The views menu.</param>
        /// <param name="realTimeProvider">A real time provider.</param>
        /// <param name="context">The fitting context.</param>
        /// <param name="currentMemoryIndexProvider">The current memory index provider.</param>
        /// <param name="memoryEnvironmentProvider">The memory environment provider.</param>
        /// <param name="fittingFeatureSupportService">The fitting feature support service.</param>
        [ImportingConstructor]
        public RealTimeControlViewModel(
            DisplayMenuViewModel displayMenuViewModel,
            CaptureDisplayMenuViewModel captureDisplayMenuViewModel,
            ViewsMenuViewModel viewsMenuViewModel,
            IRealTimeProvider realTimeProvider,
            IFittingViewModelContext context,
            ICurrentMemoryIndexProvider currentMemoryIndexProvider,
            IMemoryEnvironmentProvider memoryEnvironmentProvider,
            IFittingFeatureSupportService fittingFeatureSupportService
        )
            : base(context) {
            // Each menu gets a back-reference to this view model. Because the export is Shared,
            // the menus always point at the one instance the container hands out.
            this.DisplayMenuViewModel = displayMenuViewModel;
            this.DisplayMenuViewModel.RealTimeControlVM = this;
            this.CaptureDisplayMenuViewModel = captureDisplayMenuViewModel;
            this.CaptureDisplayMenuViewModel.RealTimeControlVM = this;
            this.ViewsMenuViewModel = viewsMenuViewModel;
            this.ViewsMenuViewModel.RealTimeControlVM = this;

            // These providers are only stored here. Event subscriptions wait until SetActive, so
            // an inactive view model holds no handlers on them.
            _realTimeProvider = realTimeProvider;
            _currentMemoryIndexProvider = currentMemoryIndexProvider;
            _memoryEnvironmentProvider = memoryEnvironmentProvider;
            _fittingFeatureSupportService = fittingFeatureSupportService;
        }

        /// <summary>
        /// Called when the view model becomes active.
        /// </summary>
        protected override void SetActive() {
            base.SetActive();

            // Subscriptions made here must match the removals in SetInactive one for one. An
            // unmatched add would leave a handler running after deactivation, and a second
            // activation would run it twice.
            _realTimeProvider.Mediator_RealTimeViewPresentedChanged += OnUpdateUIState;
            _realTimeProvider.Mediator_RealTimePresentationRulesChanged += OnUpdateUIState;
            _realTimeProvider.Mediator_RealTimeRunningChanged += OnRealTimeRunningChanged;
            _realTimeProvider.CaptureManager_CaptureOverTimeActiveChanged += OnCaptureOverTimeActiveChanged;
            // The tooltip text is read again on each activation. Assigning the field directly
            // raises no property change, so a bound tooltip only picks it up on its next read.
            _realTimeControlToolTip = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeControlViewToolTip);
            
            // Update the UI state.
            OnUpdateUIState(null, null);

            _currentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged += MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
            _fittingFeatureSupportService.SupportedFittingFeaturesChanged += ActiveViewServices_SupportedFeaturesChanged;
            // A side without a VirtualHearingAid gets no subscription. The detach method applies
            // the same test, so add and remove stay paired as long as VirtualHearingAid does not
            // change while the view is active.
            AttachToInstrumentConnectedChanged(this.LeftFI);
            AttachToInstrumentConnectedChanged(this.RightFI);
        }

        /// <summary>
        /// Called when the view model becomes inactive.
        /// </summary>
        protected override void SetInactive() {
            // Handlers are removed before base.SetInactive, the reverse of SetActive, which calls
            // the base first.
            _realTimeProvider.Mediator_RealTimeViewPresentedChanged -= OnUpdateUIState;
            _realTimeProvider.Mediator_RealTimePresentationRulesChanged -= OnUpdateUIState;
            _realTimeProvider.Mediator_RealTimeRunningChanged -= OnRealTimeRunningChanged;
            _realTimeProvider.CaptureManager_CaptureOverTimeActiveChanged -= OnCaptureOverTimeActiveChanged;
            _currentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _memoryEnvironmentProvider.CurrentMemoryEnvironmentChanged -= MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged;
            _fittingFeatureSupportService.SupportedFittingFeaturesChanged -= ActiveViewServices_SupportedFeaturesChanged;
            DetachFromInstrumentConnectedChanged(this.LeftFI);
            DetachFromInstrumentConnectedChanged(this.RightFI);

            base.SetInactive();
        }

        /// <summary>
        /// Attaches to instrument connected-changed events for the supplied fitting instrument.
        /// </summary>
        /// <param name="fittingInstrument">A fitting instrument.</param>
        private void AttachToInstrumentConnectedChanged(IFittingInstrument fittingInstrument) {
            // Must use the same condition as DetachFromInstrumentConnectedChanged, otherwise a
            // handler could be left attached or a removal could be skipped.
            if (fittingInstrument.VirtualHearingAid != null) {
                fittingInstrument.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnectedModeChanged;
            }
        }

        /// <summary>
        /// Detaches from instrument connected-changed events for the supplied fitting instrument.
        /// </summary>
        /// <param name="fittingInstrument">A fitting instrument.</param>
        private void DetachFromInstrumentConnectedChanged(IFittingInstrument fittingInstrument) {
            if (fittingInstrument.VirtualHearingAid != null) {
                fittingInstrument.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnectedModeChanged;
            }
        }

        /// <summary>
        /// Called when the supported fitting features changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Empty.</param>
        private void ActiveViewServices_SupportedFeaturesChanged(object sender, EventArgs e) {
            // Only the notification is raised here, because IsCurrentViewSoundView is computed on
            // every read from the provider.
            this.OnPropertyChanged(nameof(IsCurrentViewSoundView));
        }

        /// <summary>
        /// Called when the instrument connect state changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Connect State Changed event arguments.</param>
        private void FittingInstrument_LiveDisconnectedModeChanged(object sender, EventArgs e) {
            FireCanExecuteChangedOnAllMenuCommands();
        }

        /// <summary>
        /// Called when the side changes.
        /// </summary>
        /// <param name="e">Empty.</param>
        protected override void OnSideChanged(EventArgs e) {
            base.OnSideChanged(e);
            FireCanExecuteChangedOnAllMenuCommands();
        }

        /// <summary>
        /// Called when the current memory environment provider changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Empty.</param>
        private void MemoryEnvironmentProvider_CurrentMemoryEnvironmentChanged(object sender, EventArgs e) {
            // The refresh is queued on the dispatcher of the thread raising the event, not run
            // inline, so the commands are re-queried after the current memory-environment change
            // has finished.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(FireCanExecuteChangedOnAllMenuCommands));
        }

        /// <summary>
        /// Called when the current memory index has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Empty.</param>
        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e) {
            FireCanExecuteChangedOnAllMenuCommands();
        }

        /// <summary>
        /// Updates the UI state for real time.
        /// </summary>
        /// <param name="o">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnUpdateUIState(object o, EventArgs e) {
            // The presented state is updated before the commands are re-queried, so they see the
            // new IsRealTimeViewPresented value.
            UpdateRealTimeViewPresentedState();
            FireCanExecuteChangedOnAllMenuCommands();
            // RefreshPlayPauseIndicators also calls FireCanExecuteChangedOnAllMenuCommands, so the
            // commands are re-queried twice here. The repeat is harmless because it only raises
            // notifications.
            RefreshPlayPauseIndicators();
            this.OnPropertyChanged(nameof(CurrentViewSupportsSpeechMappingMenu));
            this.OnPropertyChanged(nameof(IsRealTimeSupportedForCurrentSide));
        }

        /// <summary>
        /// Fires can execute changed for all of the menu commands.
        /// </summary>
        private void FireCanExecuteChangedOnAllMenuCommands() {
            // Each getter creates its command on first use, so this also creates any command not
            // yet bound.
            RealTimeButtonCommand.FireCanExecuteChanged();
            CaptureSingleCommand.FireCanExecuteChanged();
            CaptureAvgCommand.FireCanExecuteChanged();
            CapturePlayPauseCommand.FireCanExecuteChanged();
            ViewsMenuCommand.FireCanExecuteChanged();
            CaptureDisplayMenuCommand.FireCanExecuteChanged();
            DisplayMenuCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Called when the realtime running status changes.
        /// </summary>
        /// <param name="o">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnRealTimeRunningChanged(object o, EventArgs e) {
            RefreshPlayPauseIndicators();
            FireCanExecuteChangedOnAllMenuCommands();
        }

        /// <summary>
        /// Called when the capture over time active property changes.
        /// </summary>
        /// <param name="o">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnCaptureOverTimeActiveChanged(object o, EventArgs e) {
            this.OnPropertyChanged(nameof(this.IsCaptureOverTimeActive));
        }

        /// <summary>
        /// Can capture an additional set.
        /// </summary>
        /// <returns>Whether an additional set can be captured.</returns>
        private bool CanCapture() {
            // No capture manager means no capture. That case returns false silently, with no
            // message to the user.
            var captureManager = _realTimeProvider.CaptureManager_GetCaptureManager();

            if (captureManager == null) { return false; }

            // Asks whether room remains for exactly one more capture. An averaged capture is
            // checked the same way, by one set.
            if (!captureManager.CanCaptureAdditional(1)) {
                string captureUnavailMessage;
                if (this.IsRealTimeRunning) {
                    // While streaming, the message is filled with the number 20 in the current
                    // culture's formatting. When paused, a different message with no placeholder
                    // is shown.
                    captureUnavailMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCaptureMsgSingleCaptureUnavailable),
                        20.ToString(System.Globalization.CultureInfo.CurrentCulture));
                }
                else {
                    captureUnavailMessage = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCaptureMsgPlayStateCaptureUnavailable);
                }

                // The flag is set around the display call so the message is not shown again if
                // CanCapture is re-entered while it is open. It is cleared afterwards, so a later
                // failed capture shows it again.
                if (!this._isCanCaptureMsgShown) {
                    this._isCanCaptureMsgShown = true;
                    this.DisplayServices.DisplayInfo(string.Empty, captureUnavailMessage);
                    this._isCanCaptureMsgShown = false;
                }
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refresh indicators that play/pause state has changed.
        /// </summary>
        private void RefreshPlayPauseIndicators() {
            OnPropertyChanged(nameof(this.PlayPauseToolTip));
            OnPropertyChanged(nameof(this.IsRealTimeRunning));
            FireCanExecuteChangedOnAllMenuCommands();
        }

        /// <summary>
        /// Gets a value indicating whether the current memory slider has the speech mapping menu.
        /// </summary>
        public bool CurrentViewSupportsSpeechMappingMenu {
            get {
                return _realTimeProvider.CurrentViewSupportsSpeechMappingMenu;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current side is a live connect side and supports real time.
        /// </summary>
        public bool IsRealTimeSupportedForCurrentSide {
            get {
                return _realTimeProvider.Mediator_IsRealTimePresentationAvailable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current side supports live real-time data.
        /// </summary>
        private bool IsLiveRealTimeDataSupportedInCurrentState {
            get {
                // Live data needs presentation to be available and the current side not to be on
                // the provider's ignored-side list.
                return this.IsRealTimeSupportedForCurrentSide && !this.IsRealTimeIgnored;
            }
        }

        /// <summary>
        /// Gets a value indicating if realtime is running.
        /// </summary>
        public bool IsRealTimeRunning {
            get {
                return _realTimeProvider.Mediator_RealTimeIsRunning;
            }
        }

        /// <summary>
        /// Gets a value indicating if realtime is ignored for the current side.
        /// </summary>
        private bool IsRealTimeIgnored {
            get {
                // The ignored sides are a side set, so both sides count as ignored when either one
                // is the current side.
                return this._realTimeProvider.Mediator_IsRealTimeIgnoredSide.IsSideIncluded(this.CurrentSide);
            }
        }

        /// <summary>
        /// Gets or sets the value of the tooltip for the real time control view.
        /// </summary>
        public string RealTimeControlToolTip {
            get {
                return _realTimeControlToolTip;
            }
            set {
                SetProperty(ref _realTimeControlToolTip, value);
            }
        }

        /// <summary>
        /// Gets the display menu.
        /// </summary>
        public DisplayMenuViewModel DisplayMenuViewModel { get; private set; }

        /// <summary>
        /// Gets the capture display menu.
        /// </summary>
        public CaptureDisplayMenuViewModel CaptureDisplayMenuViewModel { get; private set; }

        /// <summary>
        /// Gets the views menu.
        /// </summary>
        public ViewsMenuViewModel ViewsMenuViewModel { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the realtime view is presented.
        /// </summary>
        public bool IsRealTimeViewPresented {
            get {
                return _isRealTimeViewPresented;
            }
            set {
                SetProperty(ref _isRealTimeViewPresented, value);
            }
        }

        /// <summary>
        /// Updates the realtime view presented state.
        /// </summary>
        private void UpdateRealTimeViewPresentedState() {
            // On the sound view with a non-External instrument, the view counts as presented
            // whenever presentation is available, whatever the mediator flag says. Otherwise the
            // mediator flag decides.
            if (IsCurrentViewSoundView && this.GetACurrentFittingInstrument().Source != FittingInstrumentSource.External && _realTimeProvider.Mediator_IsRealTimePresentationAvailable) {
                IsRealTimeViewPresented = true;
            } else {
                IsRealTimeViewPresented = _realTimeProvider.Mediator_IsRealTimeViewPresented;
            }
        }

        /// <summary>
        /// Gets the real time command.
        /// </summary>
        public DelegateCommand RealTimeButtonCommand {
            get {
                if (_realTimeButtonCommand == null) {
                    _realTimeButtonCommand = new DelegateCommand(
                        param => {
                            // On the sound view the button does not toggle the mediator. It only
                            // re-derives the presented state, which stays forced on there.
                            if (!this.IsCurrentViewSoundView) {
                                _realTimeProvider.Mediator_SetRealTimeViewPresented(!_realTimeProvider.Mediator_IsRealTimeViewPresented);
                            }
                            UpdateRealTimeViewPresentedState();
                        },
                        param => _realTimeProvider.Mediator_IsRealTimePresentationAvailable);
                }
                return _realTimeButtonCommand;
            }
        }

        /// <summary>
        /// The command to close the real time view.
        /// </summary>
        public DelegateCommand CloseRealTimeButtonCommand {
            get {
                if (_closeRealTimeButtonCommand == null) {
                    _closeRealTimeButtonCommand = new DelegateCommand(
                        param => {
                            // Closing is ignored on the sound view, where the live view cannot be
                            // hidden. This command has no can-execute test, so it is always
                            // enabled.
                            if (!this.IsCurrentViewSoundView) {
                                _realTimeProvider.Mediator_SetRealTimeViewPresented(false);
                                UpdateRealTimeViewPresentedState();
                            }
                        });
                }
                return _closeRealTimeButtonCommand;
            }
        }

        /// <summary>
        /// Gets the capture single command.
        /// </summary>
        public DelegateCommand CaptureSingleCommand {
            get {
                if (_captureSingleCommand == null) {
                    _captureSingleCommand = new DelegateCommand(
                        param => {
                            // CanCapture can show a message as a side effect, so it is checked
                            // only when the user actually runs the command, never in the
                            // can-execute test.
                            if (CanCapture()) {
                                _realTimeProvider.CaptureManager_CaptureSnapshot();
                            }
                        },
                        param => {
                            // Captures need running data on a side that is not ignored. A paused
                            // stream disables the button, so CanCapture's paused-state message
                            // shows only if the state changes after the query.
                            if (!IsRealTimeRunning || IsRealTimeIgnored) {
                                return false;
                            }
                            return true;
                        });
                }
                return _captureSingleCommand;
            }
        }

        /// <summary>
        /// Gets the capture average command.
        /// </summary>
        public DelegateCommand CaptureAvgCommand {
            get {
                if (_captureAvgCommand == null) {
                    _captureAvgCommand = new DelegateCommand(
                        param => {
                            var captureManager = _realTimeProvider.CaptureManager_GetCaptureManager();
                            if (captureManager == null) {
                                return;
                            }

                            // If an averaged capture is already running, the toggle stops it
                            // without a capacity check. Only starting one requires room for
                            // another capture.
                            if (captureManager.IsCaptureOverTimeActive || CanCapture()) {
                                _realTimeProvider.CaptureManager_ToggleRealTimeCaptureOverTime();
                            }
                        },
                        param => {
                            if (!IsRealTimeRunning || IsRealTimeIgnored) {
                                return false;
                            }
                            return true;
                        });
                }
                return _captureAvgCommand;
            }
        }

        /// <summary>
        /// Gets a value indicating whether capture over time is curretly active.
        /// </summary>
        public bool IsCaptureOverTimeActive {
            get {
                // Reports false when there is no capture manager, rather than failing.
                return _realTimeProvider.CaptureManager_GetCaptureManager()?.IsCaptureOverTimeActive ?? false;
            }
        }

        /// <summary>
        /// Gets the capture play command.
        /// </summary>
        public DelegateCommand CapturePlayPauseCommand {
            get {
                if (_capturePlayPauseCommand == null) {
                    _capturePlayPauseCommand = new DelegateCommand(
                        param => {
                            if (IsRealTimeRunning) {
                                _realTimeProvider.StopRealTimeData();
                            } else {
                                _realTimeProvider.StartRealTimeData();
                            }
                        },
                        param => {
                            bool canTogglePlayPause = false;

                            // Play/pause needs a live-fitting side and a live instrument on the
                            // current side, and also the same live-data test as the captures.
                            if (IsAnySideLiveFitting && IsCurrentSideConnectedWithLiveInstrument) {
                                canTogglePlayPause = this.IsLiveRealTimeDataSupportedInCurrentState;
                            }

                            return canTogglePlayPause;
                        });
                }
                return _capturePlayPauseCommand;
            }
        }

        /// <summary>
        /// Gets the tooltip for the play/pause button.
        /// </summary>
        public string PlayPauseToolTip {
            get {
                if (!IsRealTimeRunning) {
                    // The tooltip names the action the button will take: play while stopped, pause
                    // while running.
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeControlPlayToolTip);
                } else {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeControlPauseToolTip);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the views popup menu is open.
        /// </summary>
        public bool ViewsMenuIsOpen {
            get {
                return _viewsMenuIsOpen;
            }
            set {
                SetProperty(ref _viewsMenuIsOpen, value);
            }
        }

        /// <summary>
        /// Gets the views menu toggle command.
        /// </summary>
        public DelegateCommand ViewsMenuCommand {
            get {
                if (_viewsMenuCommand == null) {
                    _viewsMenuCommand = new DelegateCommand(
                        param => {
                            ViewsMenuIsOpen = true;
                        },
                        param => {
                            // The data-type menu opens only while streaming. The command only
                            // opens the popup; closing it is left to the binding on
                            // ViewsMenuIsOpen.
                            return IsRealTimeRunning;
                        }
                    );
                }
                return _viewsMenuCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the capture display popup menu is open.
        /// </summary>
        public bool CaptureDisplayMenuIsOpen {
            get {
                return _captureDisplayMenuIsOpen;
            }
            set {
                SetProperty(ref _captureDisplayMenuIsOpen, value);
            }
        }

        /// <summary>
        /// Gets the captures display menu toggle command.
        /// </summary>
        public DelegateCommand CaptureDisplayMenuCommand {
            get {
                if (_captureDisplayMenuCommand == null) {
                    _captureDisplayMenuCommand = new DelegateCommand(
                        param => {
                            CaptureDisplayMenuIsOpen = true;
                        },
                        param => {
                            return IsRealTimeSupportedForCurrentSide;
                        }
                    );
                }
                return _captureDisplayMenuCommand;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the display popup menu is open.
        /// </summary>
        public bool DisplayMenuIsOpen {
            get {
                return _displayMenuIsOpen;
            }
            set {
                SetProperty(ref _displayMenuIsOpen, value);
                
                // The enabled states are refreshed only on opening, because
                // DisplayOptionInfo.Enabled is computed and raises no change notification of its
                // own.
                if (value) {
                    foreach (var optionInfo in this.DisplayMenuViewModel.DisplayOptions) {
                        optionInfo.FireEnabledChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the display menu toggle command.
        /// </summary>
        public DelegateCommand DisplayMenuCommand {
            get {
                if (_displayMenuCommand == null) {
                    _displayMenuCommand = new DelegateCommand(
                        param => {
                            DisplayMenuIsOpen = true;
                        },
                        param => {
                            return IsRealTimeSupportedForCurrentSide;
                        }
                    );
                }
                return _displayMenuCommand; 
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the current view is the sound view.
        /// </summary>
        public bool IsCurrentViewSoundView {
            get {
                return _realTimeProvider.IsCurrentViewSoundView();
            }
        }
    }
}
