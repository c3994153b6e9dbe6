namespace ProFit.Application.FittingViews.RealTime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel.Composition;

    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
    using PRINOZO.VirtualFitting.Features.Tinnitus;

    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingLogicCore.RealTime;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;

    using ProFitStringEnums;

    using Zenrovio.Shared.Framework.MVVM;

    /// <summary>
    /// Provides the view model logic for the Views menu.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ViewsMenuViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// The current memory index provider
        /// </summary>
        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;

        /// <summary>
        /// The _bars style
        /// </summary>
        private DisplayStyleInfo _barsStyle;

        /// <summary>
        /// The _lines style
        /// </summary>
        private DisplayStyleInfo _linesStyle;

        /// <summary>
        /// The _close view popup
        /// </summary>
        private DelegateCommand _closeViewPopup;

        /// <summary>
        /// Gets or sets the real time provider.
        /// </summary>
        /// <value>
        /// The real time provider.
        /// </value>
        public IRealTimeProvider RealTimeProvider { get; set; }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public string PopupLabel => UITranslator.GetString(ProFitStringKeys.menuView);

        /// <summary>
        /// Gets the data types.
        /// </summary>
        /// <value>
        /// The data types.
        /// </value>
        public List<DataTypeInfo> DataTypes { get; private set; }

        /// <summary>
        /// Gets the styles.
        /// </summary>
        /// <value>
        /// The styles.
        /// </value>
        public List<DisplayStyleInfo> Styles { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewsMenuViewModel" /> class.
        /// </summary>
        /// <param name="realTimeProvider">The real time provider.</param>
        /// <param name="context">The context.</param>
        /// <param name="currentMemoryIndexProvider">The current memory index provider.</param>
        [ImportingConstructor]
        public ViewsMenuViewModel(
            IRealTimeProvider realTimeProvider,
            IFittingViewModelContext context,
            ICurrentMemoryIndexProvider currentMemoryIndexProvider)
            : base(context)
        {
            // The provider is exposed publicly for bindings and is also used by the style commands
            // created below.
            this.RealTimeProvider = realTimeProvider;
            this._currentMemoryIndexProvider = currentMemoryIndexProvider;
            // The order of this list is relied on: UpdateTextBasedOnFrequencyTranslation renames
            // entries 0 and 1 by index.
            this.DataTypes = new List<DataTypeInfo>
                                 {
                                     new DataTypeInfo(UITranslator.GetString(ProFitStringKeys.DeviceResponse), RealTimeDataType.Output, this),
                                     new DataTypeInfo(UITranslator.GetString(ProFitStringKeys.prescribedResponse), RealTimeDataType.Target, this),
                                     new DataTypeInfo(UITranslator.GetString(ProFitStringKeys.menuAudiogramRealear), RealTimeDataType.Audiogram, this)
                                 };
            this.Styles = new List<DisplayStyleInfo>();
            // One DisplayStyleInfo is created for each style the provider reports. A style counts
            // as checked only while it is active and the microphone is not muted for the selected
            // preset, and it can be chosen only when the microphone is not muted.
            this.RealTimeProvider.EnumerateDisplayStyles(
                (style, name) =>
                    {
                       this.Styles.Add(new DisplayStyleInfo(name, style, obj => this.RealTimeProvider.DisplayManager_DisplayStyle = style, () => (this.RealTimeProvider.DisplayManager_DisplayStyle == style && !this.IsMicrophoneOffForSelectedPreset), obj => !this.IsMicrophoneOffForSelectedPreset));
                    });

            // Styles 0 and 1 are taken as bars and lines. If either is not reported, the property
            // is null and DisplayStyle_PropertyChanged throws on it.
            this.BarsStyle = this.Styles.FirstOrDefault(x => x.DisplayStyle == 0);
            this.LinesStyle = this.Styles.FirstOrDefault(x => x.DisplayStyle == 1);
        }

        /// <summary>
        /// Gets or sets the selected data type.
        /// </summary>
        /// <value>
        /// The selected data type.
        /// </value>
        public DataTypeInfo SelectedDataType
        {
            get
            {
                // First throws unless exactly one entry reports IsChecked, so some data type must
                // always be checked whenever this getter is read.
                return this.DataTypes.First(x => x.IsChecked == true);
            }
            set
            {
                // Selection happens through the entry's own click command; the getter then reports
                // whatever entry became checked.
                value.ClickCommand.Execute(null);
                this.OnPropertyChanged(nameof(this.SelectedDataType));
            }
        }

        /// <summary>
        /// Gets or sets the bars style.
        /// </summary>
        /// <value>
        /// The bars style.
        /// </value>
        public DisplayStyleInfo BarsStyle
        {
            get
            {
                return this._barsStyle;
            }

            set
            {
                this.SetProperty(ref this._barsStyle, value);
            }
        }

        /// <summary>
        /// Gets or sets the lines style.
        /// </summary>
        /// <value>
        /// The lines style.
        /// </value>
        public DisplayStyleInfo LinesStyle
        {
            get
            {
                return this._linesStyle;
            }

            set
            {
                this.SetProperty(ref this._linesStyle, value);
            }
        }

        /// <summary>
        /// Sets the active state of this instance. Implementers should override
        /// this method to perform whatever actions are required to configure
        /// themselves as active (for example, subscribing to events, or starting timers.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            // The capture manager can be null here, so the subscription is guarded; SetInactive
            // applies the same guard.
            var captureManager = this.RealTimeProvider.CaptureManager_GetCaptureManager();
            if (captureManager != null)
            {
                captureManager.DataCaptureModeChanged += this.DataCaptureModeChanged;
            }

            this.RealTimeProvider.DisplayManager_SoundViewDisplayStyleChanged += this.DisplayStyle_PropertyChanged;

            // Subscribes to the frequency translation switch on every preset of every supported
            // instrument, not only the current one, so that a later preset change is still
            // followed.
            foreach (var fi in this.SupportedInstruments)
            {
                var freq = fi.VirtualHearingAid.GetComponent<IFrequencyTranslationFeature>();

                if (freq != null)
                {
                    foreach (var freqPreset in freq.FeaturePresets)
                    {
                        freqPreset.IsFrequencyTranslationEnabled.PositionChanged += this.OnFrequencyTranslationEnabledChanged_EventSubscription;
                    }
                }

                fi.BestFitter.BestFitComplete += this.BestFitter_BestFitComplete_EventSubscription;
            }

            // Called once to bring the bars and lines check marks in line with the current display
            // style.
            this.DisplayStyle_PropertyChanged(this, new EventArgs());

            // The data type labels may depend on a frequency translation state set while this view
            // was inactive.
            this.UpdateTextBasedOnFrequencyTranslation();

            this.RealTimeProvider.Mediator_RealTimeRunningChanged += this.RealTimeProvider_Mediator_RealTimeRunningChanged;

            this._currentMemoryIndexProvider.CurrentMemoryIndexChanged += this.CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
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
            get { return this.RealTimeProvider.Mediator_RealTimeIsRunning; }
        }

        /// <summary>
        /// Handles the Mediator_RealTimeRunningChanged event of the RealTimeProvider control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void RealTimeProvider_Mediator_RealTimeRunningChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.IsRealTimeCurrentlyPolling));
        }

        /// <summary>
        /// Handles the BestFitComplete event of the BestFitter control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="BestFitCompleteEventArgs" /> instance containing the event data.</param>
        private void BestFitter_BestFitComplete_EventSubscription(object sender, BestFitCompleteEventArgs e)
        {
            this.RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Sets the inactive state of this instance. Implementers should override
        /// this method to perform whatever actions are required to configure
        /// themselves as inactive (for example, unsubscribing from events,
        /// or stopping timers.
        /// </summary>
        protected override void SetInactive()
        {
            var captureManager = this.RealTimeProvider.CaptureManager_GetCaptureManager();
            if (captureManager != null)
            {
                captureManager.DataCaptureModeChanged -= this.DataCaptureModeChanged;
            }

            this.RealTimeProvider.DisplayManager_SoundViewDisplayStyleChanged -= this.DisplayStyle_PropertyChanged;

            foreach (var fi in this.SupportedInstruments)
            {
                var freq = fi.VirtualHearingAid.GetComponent<IFrequencyTranslationFeature>();

                if (freq != null)
                {
                    foreach (var freqPreset in freq.FeaturePresets)
                    {
                        freqPreset.IsFrequencyTranslationEnabled.PositionChanged -= this.OnFrequencyTranslationEnabledChanged_EventSubscription;
                    }
                }

                fi.BestFitter.BestFitComplete -= this.BestFitter_BestFitComplete_EventSubscription;
            }

            this.RealTimeProvider.Mediator_RealTimeRunningChanged -= this.RealTimeProvider_Mediator_RealTimeRunningChanged;

            this._currentMemoryIndexProvider.CurrentMemoryIndexChanged -= this.CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            // Unlike SetActive, the base call is made last here, after all the unsubscriptions.
            base.SetInactive();
        }

        /// <summary>
        /// Refreshes the data type names and the adjustment view models.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            // The labels are refreshed before the base refresh, so a best fit that changes
            // frequency translation also updates the names.
            this.UpdateTextBasedOnFrequencyTranslation();
            base.RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Called when [frequency translation enabled changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnFrequencyTranslationEnabledChanged_EventSubscription(object sender, EventArgs args)
        {
            this.UpdateTextBasedOnFrequencyTranslation();
        }

        /// <summary>
        /// Updates the text based on frequency translation.
        /// </summary>
        private void UpdateTextBasedOnFrequencyTranslation()
        {
            var frequencyTranslationEnabled = false;

            foreach (var fi in this.Instruments.ViewFrom(this.CurrentSide))
            {
                // Only enabled presets count. A missing feature, a missing preset entry or a null
                // hearing aid all make this condition false instead of throwing.
                if (PresetUtils.IsPresetEnabled(fi.VirtualHearingAid, fi.CurrentPresetIndex) && fi.VirtualHearingAid?.GetComponent<IFrequencyTranslationFeature>()?.FeaturePresets[fi.CurrentPresetIndex] is { } freqPreset && freqPreset.IsFrequencyTranslationEnabled.Position)
                {
                    frequencyTranslationEnabled = true;
                    break;
                }
            }

            // With frequency translation active in any viewed instrument, entries 0 and 1 are
            // renamed to the pre- and post-target map labels; otherwise the default labels are
            // restored.
            this.DataTypes[0].Name = frequencyTranslationEnabled
                                   ? UITranslator.GetString(ProFitStringKeys.preLabelTargetMap)
                                   : UITranslator.GetString(ProFitStringKeys.DeviceResponse);
            this.DataTypes[1].Name = frequencyTranslationEnabled
                                   ? UITranslator.GetString(ProFitStringKeys.postLabelTargetMap)
                                   : UITranslator.GetString(ProFitStringKeys.prescribedResponse);
        }

        /// <summary>
        /// Called when [display style changed].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DisplayStyle_PropertyChanged(object o, EventArgs e)
        {
            // Both styles are checked again because their checked state also depends on the
            // microphone mute, which changes with side and memory.
            this.BarsStyle.UpdateCheckedState();
            this.LinesStyle.UpdateCheckedState();
        }

        /// <summary>
        /// Called when [data capture mode changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DataCaptureModeChanged(object sender, EventArgs e)
        {
            // Each entry checks itself again against the new capture mode, so exactly one should
            // end up checked.
            if (this.DataTypes != null)
            {
                foreach (var item in this.DataTypes)
                {
                    item.UpdateCheckedState();
                }
            }
        }

        /// <summary>
        /// Gets or sets the real time control view model.
        /// </summary>
        /// <value>
        /// The real time control view model.
        /// </value>
        public RealTimeControlViewModel RealTimeControlVM { get; set; }

        /// <summary>
        /// Gets the close sound view popup.
        /// </summary>
        /// <value>
        /// The close sound view popup.
        /// </value>
        public DelegateCommand CloseViewPopupCommand
        {
            get
            {
                // The command is created on first use and reused afterwards. Running it needs
                // RealTimeControlVM, which is null while the view is inactive.
                return this._closeViewPopup
                       ?? (this._closeViewPopup =
                               new DelegateCommand(param => { this.RealTimeControlVM.ViewsMenuIsOpen = false; }));
            }
        }

        /// <summary>
        /// Raises the <see cref="E:SideChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);
            // Changing side alters which instruments count for the microphone mute test, so the
            // style check marks are refreshed.
            this.DisplayStyle_PropertyChanged(this, e);
        }

        /// <summary>
        /// Handles the CurrentMemoryIndexChanged event of the CurrentMemoryIndexProvider control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            this.DisplayStyle_PropertyChanged(this, e);
        }

        /// <summary>
        /// Gets a value indicating whether the microphone is muted in the selected preset of every viewed instrument.
        /// </summary>
        public bool IsMicrophoneOffForSelectedPreset
        {
            get
            {
                // The result is true only if every viewed instrument's current preset has the
                // microphone muted. An instrument with no tinnitus feature gives false, and an
                // empty view gives true.
                return this.Instruments.ViewFrom(this.CurrentSide).All(fi => fi.VirtualHearingAid.GetComponent<ITinnitusFeature>()?.FeaturePresets[fi.CurrentPresetIndex].IsMicrophoneMuted.Position == true);
            }
        }
    }
}
