namespace ProFit.Application.FittingViews.RealTime
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;

    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.HearingAid;

    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingLogicCore.Managers;
    using ProFit.Application.FittingLogicCore.RealTime;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;

    using ProFitStringEnums;

    /// <summary>
    /// Provides the view model logic for the Real Time Panel.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RealTimePanelViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// The _real time provider
        /// </summary>
        private readonly IRealTimeProvider _realTimeProvider;

        /// <summary>
        /// The _real time manager
        /// </summary>
        private readonly IRealTimeManager _realTimeManager;

        /// <summary>
        /// The _selected data type
        /// </summary>
        private DataTypeInfo _selectedDataType;

        /// <summary>
        /// The RIGHT input monitor value
        /// </summary>
        private double _rightInputMonitorValue;

        /// <summary>
        /// The LEFT input monitor value
        /// </summary>
        private double _leftInputMonitorValue;

        /// <summary>
        /// The minium value
        /// </summary>
        private double _miniumumValue;

        /// <summary>
        /// The maxium value
        /// </summary>
        private double _maxiumumValue;

        /// <summary>
        /// The step size
        /// </summary>
        private int _stepSize;

        /// <summary>
        /// The _speech mapping
        /// </summary>
        private bool _speechMappingEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimePanelViewModel" /> class.
        /// </summary>
        /// <param name="realTimeProvider">The real time provider.</param>
        /// <param name="realTimeManager">The real time manager.</param>
        /// <param name="context">The context.</param>
        [ImportingConstructor]
        public RealTimePanelViewModel(
            IRealTimeProvider realTimeProvider,
            IRealTimeManager realTimeManager,
            IFittingViewModelContext context)
            : base(context)
        {
            // The provider and manager are held for the whole life of the instance; event
            // subscriptions on them are made only in SetActive and removed in SetInactive.
            this._realTimeProvider = realTimeProvider;
            this._realTimeManager = realTimeManager;
            // Both ear meters start at zero so the panel shows no level until real-time data
            // arrives for a running session.
            this.LeftInputMonitorValue = 0;
            this.RightInputMonitorValue = 0;
            // The meter scale defaults to 50 to 90 with a step of 5, giving nine tick marks: 50,
            // 55, 60, 65, 70, 75, 80, 85, 90.
            this.MinimumValue = 50;
            this.MaximumValue = 90;
            this.StepSize = 5;
        }

        /// <summary>
        /// Handles the DataCaptureModeChanged event of the RealTimePanelViewModel_
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RealTimePanelViewModel_DataCaptureModeChanged(object sender, EventArgs e)
        {
            // Keeps the panel's selected data type in step with the capture manager's mode. If no
            // entry in DataTypes matches, FirstOrDefault yields null and the SelectedDataType
            // setter then dereferences it.
            this.SelectedDataType =
                this.ViewsMenuViewModel.DataTypes.FirstOrDefault(x => x.DataType == this._realTimeProvider.CaptureManager_GetCaptureManager().DataCaptureMode);
        }

        /// <summary>
        /// Gets or sets the captures view model.
        /// </summary>
        /// <value>
        /// The captures view model.
        /// </value>
        [Import]
        public CaptureDisplayMenuViewModel CapturesViewModel { get; set; }

        /// <summary>
        /// Gets or sets the display menu view model.
        /// </summary>
        /// <value>
        /// The display menu view model.
        /// </value>
        [Import]
        public DisplayMenuViewModel DisplayMenuViewModel { get; set; }

        /// <summary>
        /// Gets or sets the views menu view model.
        /// </summary>
        /// <value>
        /// The views menu view model.
        /// </value>
        [Import]
        public ViewsMenuViewModel ViewsMenuViewModel { get; set; }

        /// <summary>
        /// Gets or sets the real time control view model.
        /// </summary>
        /// <value>
        /// The real time control view model.
        /// </value>
        [Import]
        public RealTimeControlViewModel RealTimeControlVM { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is sound card valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is sound card valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsSoundCardValid { get; set; }

        /// <summary>
        /// Gets or sets the selected data type.
        /// </summary>
        /// <value>
        /// The selected data type.
        /// </value>
        public DataTypeInfo SelectedDataType
        {
            get { return this._selectedDataType; }
            set
            {
                // The value is stored and change notification raised before the click command
                // runs, so bindings see the new selection first.
                this.SetProperty(ref this._selectedDataType, value);
                // Running the selected entry's click command pushes the choice on to the entry
                // itself. A null value fails here, after the field has already been set.
                this._selectedDataType.ClickCommand.Execute(Array.Empty<object>());
            }
        }

        /// <summary>
        /// Sets the active.
        /// </summary>
        protected override void SetActive()
        {
            // The shared RealTimeControlVM is handed to the three menu view models before they are
            // activated, so that anything they do on activation can already reach it.
            base.SetActive();
            this.CapturesViewModel.RealTimeControlVM = this.RealTimeControlVM;
            this.DisplayMenuViewModel.RealTimeControlVM = this.RealTimeControlVM;
            this.ViewsMenuViewModel.RealTimeControlVM = this.RealTimeControlVM;
            this.RealTimeControlVM.IsActive = true;
            this.CapturesViewModel.IsActive = true;
            this.DisplayMenuViewModel.IsActive = true;
            this.ViewsMenuViewModel.IsActive = true;

            // Each instrument's preset change recalculates SpeechMappingEnabled, because the
            // tinnitus microphone mute state is read from the current preset.
            this.ViewModelContext.Instruments.ForEach(f =>
                f.CurrentPresetChanged += this.OnCurrentPresetChanged);

            // Worked out once on activation because no change event has been received yet while
            // the panel was inactive.
            this.UpdateSpeechMappingEnabled();

            // This runs before the DataCaptureModeChanged subscription below, so the initial sync
            // is done explicitly here rather than waiting for an event.
            this.SelectedDataType =
                this.ViewsMenuViewModel.DataTypes.FirstOrDefault(x => x.DataType == this._realTimeProvider.CaptureManager_GetCaptureManager().DataCaptureMode);
            this._realTimeProvider.Mediator_RealTimePresentationAvailableChanged += this.RealTimeProvider_Mediator_RealTimePresentationAvailableChanged;
            this._realTimeProvider.Mediator_RealTimeRunningChanged += this.RealTimeProvider_Mediator_RealTimeRunningChanged;
            // The capture manager is fetched again on each call; SetInactive must unsubscribe from
            // the same instance or the handler stays attached.
            this._realTimeProvider.CaptureManager_GetCaptureManager().DataCaptureModeChanged += this.RealTimePanelViewModel_DataCaptureModeChanged;

            this._realTimeManager.RealTimeDataAvailable += this.RealTimeManager_RealTimeDataAvailable;
            // Raised last so that the binding reads the running state once all subscriptions are
            // in place.
            this.OnPropertyChanged(nameof(this.IsRealTimeCurrentlyPolling));
        }

        /// <summary>
        /// Updates the speech mapping enabled.
        /// </summary>
        private void UpdateSpeechMappingEnabled()
        {
            // Speech mapping is enabled only if at least one viewed instrument does not have its
            // tinnitus microphone muted and a real-time presentation is available. With no viewed
            // instruments, All returns true, so the result is false.
            this.SpeechMappingEnabled = !this.Instruments.ViewFrom(this.CurrentSide).All(f => f.TinnitusManager.IsTinnitusMicMuted)
                && this._realTimeProvider.Mediator_IsRealTimePresentationAvailable;
        }

        /// <summary>
        /// Called when [current preset changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnCurrentPresetChanged(object sender, EventArgs e)
        {
            this.UpdateSpeechMappingEnabled();
        }

        /// <summary>
        /// Handles the Mediator_RealTimePresentationAvailableChanged event of the RealTimeProvider control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RealTimeProvider_Mediator_RealTimePresentationAvailableChanged(object sender, EventArgs e)
        {
            this.UpdateSpeechMappingEnabled();
        }

        /// <summary>
        /// Handles the Mediator_RealTimeRunningChanged event of the RealTimeProvider control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RealTimeProvider_Mediator_RealTimeRunningChanged(object sender, EventArgs e)
        {
            // When we turn off the real time we want to clear the data display views.
            if (!this._realTimeProvider.Mediator_RealTimeRunningSide.IsSideIncluded(Side.Left))
            {
                // A side that is no longer running has its meter reset to 0 so that a stale level
                // is not left on screen; a side that is still running keeps its value.
                this.LeftInputMonitorValue = 0;
            }

            if (!this._realTimeProvider.Mediator_RealTimeRunningSide.IsSideIncluded(Side.Right))
            {
                this.RightInputMonitorValue = 0;
            }

            this.OnPropertyChanged(nameof(this.IsRealTimeCurrentlyPolling));
        }

        /// <summary>
        /// Gets a value indicating whether is real time currently polling.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the real time session has started; otherwise, <c>false</c>.
        /// </value>
        public bool IsRealTimeCurrentlyPolling
        {
            // Read live from the provider rather than cached, which is why the running-changed
            // handler raises change notification for it by name.
            get { return this._realTimeProvider.Mediator_RealTimeIsRunning; }
        }

        /// <summary>
        /// Handles the <see cref="E:RealTimeDataAvailable" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RealTimeDataAvailableEventArgs" /> instance containing the event data.</param>
        private void RealTimeManager_RealTimeDataAvailable(object sender, RealTimeDataAvailableEventArgs e)
        {
            // Data is dropped when no session is running or when it belongs to an ear outside the
            // current fitting side, so a hidden ear's meter stays at zero.
            if (!this._realTimeProvider.Mediator_RealTimeIsRunning || !this.CurrentSide.IsSideIncluded(e.Side))
            {
                return;
            }

            switch (e.Side)
            {
                case Side.Left:
                    // A missing RealTimeData payload is shown as 0 rather than leaving the
                    // previous level displayed.
                    this.LeftInputMonitorValue = e.RealTimeData?.InputLevelInDbSpl ?? 0;
                    break;
                case Side.Right:
                    this.RightInputMonitorValue = e.RealTimeData?.InputLevelInDbSpl ?? 0;
                    break;
            }
        }

        /// <summary>
        /// Sets the inactive.
        /// </summary>
        protected override void SetInactive()
        {
            // Teardown mirrors SetActive: the child view models are deactivated first, then their
            // RealTimeControlVM reference is cleared.
            base.SetInactive();
            this.CapturesViewModel.IsActive = false;
            this.DisplayMenuViewModel.IsActive = false;
            this.ViewsMenuViewModel.IsActive = false;
            this.RealTimeControlVM.IsActive = false;
            this.CapturesViewModel.RealTimeControlVM = null;
            this.DisplayMenuViewModel.RealTimeControlVM = null;
            this.ViewsMenuViewModel.RealTimeControlVM = null;

            // Every handler added in SetActive is removed here; any handler left behind would keep
            // this view model alive and keep updating it while inactive.
            this.ViewModelContext.Instruments.ForEach(f =>
                f.CurrentPresetChanged -= this.OnCurrentPresetChanged);

            this._realTimeProvider.Mediator_RealTimePresentationAvailableChanged -= this.RealTimeProvider_Mediator_RealTimePresentationAvailableChanged;

            this._realTimeProvider.Mediator_RealTimeRunningChanged -= this.RealTimeProvider_Mediator_RealTimeRunningChanged;
            this._realTimeProvider.CaptureManager_GetCaptureManager().DataCaptureModeChanged -= this.RealTimePanelViewModel_DataCaptureModeChanged;
            this._realTimeManager.RealTimeDataAvailable -= this.RealTimeManager_RealTimeDataAvailable;

            // Both meters are cleared so that reactivating the panel does not briefly show levels
            // from the earlier session.
            this.LeftInputMonitorValue = 0;
            this.RightInputMonitorValue = 0;
        }

        /// <summary>
        /// Raises the <see cref="E:SideChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);

            // Only the meter for the ear that leaves the view is cleared. For any other side value
            // both meters keep their levels.
            if (this.CurrentSide == FittingSide.Left)
            {
                this.RightInputMonitorValue = 0;
            }
            else if (this.CurrentSide == FittingSide.Right)
            {
                this.LeftInputMonitorValue = 0;
            }

            // The set of viewed instruments has changed, so the tinnitus microphone condition is
            // checked again.
            this.UpdateSpeechMappingEnabled();
        }

        /// <summary>
        /// Gets or sets the right input monitor value.
        /// </summary>
        /// <value>
        /// The right input monitor value.
        /// </value>
        public double RightInputMonitorValue
        {
            get { return this._rightInputMonitorValue; }
            set { this.SetProperty(ref this._rightInputMonitorValue, value); }
        }

        /// <summary>
        /// Gets or sets the left input monitor value.
        /// </summary>
        /// <value>
        /// The left input monitor value.
        /// </value>
        public double LeftInputMonitorValue
        {
            get { return this._leftInputMonitorValue; }
            set { this.SetProperty(ref this._leftInputMonitorValue, value); }
        }

        /// <summary>
        /// Gets the left input monitor visible.
        /// </summary>
        /// <value>
        /// The left input monitor visible.
        /// </value>
        public Visibility LeftInputMonitorVisible
        {
            get
            {
                // The left meter is shown only when a left device exists and the left side is not
                // a CROS transmitter.
                return this.HasLeftDevice && !this.ViewModelContext.CurrentSideProvider.CrosTransmitterSide.IsSideIncluded(FittingSide.Left)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the right input monitor visible.
        /// </summary>
        /// <value>
        /// The right input monitor visible.
        /// </value>
        public Visibility RightInputMonitorVisible
        {
            get
            {
                // Same rule as the left meter, applied to the right side.
                return this.HasRightDevice && !this.ViewModelContext.CurrentSideProvider.CrosTransmitterSide.IsSideIncluded(FittingSide.Right)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        public double MinimumValue
        {
            get { return this._miniumumValue; }
            set { this.SetProperty(ref this._miniumumValue, value); }
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public double MaximumValue
        {
            get { return this._maxiumumValue; }
            set { this.SetProperty(ref this._maxiumumValue, value); }
        }

        /// <summary>
        /// Gets or sets the step size.
        /// </summary>
        /// <value>
        /// The step size.
        /// </value>
        public int StepSize
        {
            get { return this._stepSize; }
            set { this.SetProperty(ref this._stepSize, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is speech mapping enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is speech mapping enabled; otherwise, <c>false</c>.
        /// </value>
        public bool SpeechMappingEnabled
        {
            get
            {
                return this._speechMappingEnabled;
            }

            set
            {
                this.SetProperty(ref this._speechMappingEnabled, value);
            }
        }
    }
}
