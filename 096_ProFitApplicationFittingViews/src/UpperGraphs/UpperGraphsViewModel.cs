/*
 * Backs the upper graphs area. It holds the best-fit, real-time and graph display child view
 * models, the memory button state and a command that navigates to real-ear measurement. While
 * active, it listens to feature support changes, a user preference change and each supported
 * instrument's measured real-ear flag; each of these only asks the command to re-query whether it
 * can run. Memory button enablement is derived by intersecting an explicitly set side with the
 * current side, and property notifications keep that derived value in step. The two audio
 * streaming methods flip acoustic settings availability and streaming target match together.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;
using ProFit.Application.FittingViews.AcousticOptions;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Memories;
using ProFit.Application.FittingViews.RealTime;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// The NonShared policy means a new instance is created for each import.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class UpperGraphsViewModel : AdjustmentBinding.AdjustmentFittingViewModel
    {
        private readonly IFittingFeatureSupportService _fittingFeatureSupportService;
        private RealTimeControlViewModel _realTimeControlViewModel;
        private BestFitControlViewModel _bestFitControlViewModel;
        private GraphDisplayControlViewModel _graphDisplayControlViewModel;
        /// <summary>
        /// These flags for explicitly disabled memory buttons are only stored and announced here.
        /// </summary>
        private bool _isAutoStreamingMemoryButtonExplicitlyDisabled;
        private bool _isCustomMemoryButtonExplicitlyDisabled;
        private bool _areAcousticSettingsAvailable;
        /// <summary>
        /// Created per instance. Its ScanNetworkForVerifitsChanged event is one of the triggers
        /// that make the navigation command re-query.
        /// </summary>
        private readonly AutoRealEarTabUserPreferencesFacade _autoRealEarTabUserPreferencesFacade = new AutoRealEarTabUserPreferencesFacade();
        /// <summary>
        /// Starts at OneAndOut and is intersected with CurrentSide to give
        /// MemoryButtonsEnabledSide.
        /// </summary>
        private ProFit.Framework.Components.FittingSide _memoryButtonsExplicitlyEnabledSide = FittingSide.OneAndOut;

        [ImportingConstructor]
        public UpperGraphsViewModel(
            BestFitControlViewModel bestFitControlViewModel,
            RealTimeControlViewModel realTimeControlViewModel,
            GraphDisplayControlViewModel graphDisplayControlViewModel,
            IFittingFeatureSupportService fittingFeatureSupportService,
            IDisplayServices displayServices,
            ICurrentMemoryIndexProvider currentMemoryIndexProvider,
            IEventTransactionManager eventTransactionManager,
            IFittingViewModelContext context,
            IReceiverChangeCompletedProvider rccProvider)
            :
            base(context)
        {
            _fittingFeatureSupportService = fittingFeatureSupportService;
            this.DisplayServices = displayServices;
            this.CurrentMemoryIndexProvider = currentMemoryIndexProvider;

            this.BestFitControlViewModel = bestFitControlViewModel;
            this.RealTimeControlViewModel = realTimeControlViewModel;
            this.GraphDisplayControlViewModel = graphDisplayControlViewModel;

            // Acoustic settings start available; DeactivateAudioStreamingSettings restores this
            // value.
            this.AreAcousticSettingsAvailable = true;

            // CanExecute is re-evaluated only when one of the events wired in SetActive calls
            // FireCanExecuteChanged.
            NavToRealEarMeasurementCommand = new DelegateCommand(ExecuteNavToRealEarMeasurement, CanExecuteNavToRealEarMeasurement);

        }

        public IDisplayServices DisplayServices { get; set; }

        public FittingGraphViewModel LeftGraphViewModel { get; set; }
        public FittingGraphViewModel RightGraphViewModel { get; set; }

        /// <summary>
        /// The view model for the launch acoustic options section.
        /// </summary>
        [Import]
        public LaunchAcousticOptionsViewModel LaunchAcousticOptionsViewModel { get; set; }

        /// <summary>
        /// The memory bar view model.
        /// </summary>
        [Import]
        public MemoryBarViewModel MemoryBarViewModel { get; set; }
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

        protected override void SetActive()
        {
            // The base activation runs first and the three event sources are wired after it. Every
            // handler only asks the navigation command to re-query CanExecute.
            base.SetActive();

            _fittingFeatureSupportService.SupportedFittingFeaturesChanged +=
                OnSupportedFeaturesChanged;

            _autoRealEarTabUserPreferencesFacade.ScanNetworkForVerifitsChanged +=
                AutoRealEarTabUserPreferencesFacade_ScanNetworkForVerifitsChanged;

            // One subscription is made per supported instrument, so a change in any of their
            // measured real-ear states re-queries the command.
            foreach (var instrument in this.SupportedInstruments)
            {
                instrument.AutoRealEarMeasurementDataManager.IsMeasuredRealEarActiveChanged +=
                    AutoRealEarMeasurementDataManager_IsMeasuredRealEarActiveChanged;
            }
        }

        protected override void SetInactive()
        {
            // Removes the same three kinds of handlers, taking the instruments from
            // SupportedInstruments again at this point.
            base.SetInactive();

            _fittingFeatureSupportService.SupportedFittingFeaturesChanged -=
                OnSupportedFeaturesChanged;

            _autoRealEarTabUserPreferencesFacade.ScanNetworkForVerifitsChanged -=
                AutoRealEarTabUserPreferencesFacade_ScanNetworkForVerifitsChanged;

            foreach (var instrument in this.SupportedInstruments)
            {
                instrument.AutoRealEarMeasurementDataManager.IsMeasuredRealEarActiveChanged -=
                    AutoRealEarMeasurementDataManager_IsMeasuredRealEarActiveChanged;
            }
        }

        private void AutoRealEarTabUserPreferencesFacade_ScanNetworkForVerifitsChanged()
        {
            NavToRealEarMeasurementCommand.FireCanExecuteChanged();
        }

        private void AutoRealEarMeasurementDataManager_IsMeasuredRealEarActiveChanged(
            object sender,
            EventArgs e)
        {
            NavToRealEarMeasurementCommand.FireCanExecuteChanged();
        }

        protected void OnSupportedFeaturesChanged(object sender, EventArgs e)
        {
            NavToRealEarMeasurementCommand.FireCanExecuteChanged();
        }


        /// <summary>
        /// Stores the offset as a bottom margin one less than requested, and the getter adds the
        /// one back. Setting 10 gives Margin.Bottom 9 and reads back 10. Before any set, the zero
        /// default margin makes the getter return 1. Only the Margin change is announced.
        /// </summary>
        public double RequiredMemoryButtonBottomOffset
        {
            set
            {
                double offset = value - 1;
                Margin = new Thickness(0, 0, 0, offset);
                OnPropertyChanged("Margin");
            }
            get 
            {
                return Margin.Bottom + 1d; 
            }
        }

        /// <summary>
        /// MemoryButtonsEnabledSide depends on CurrentSide, so a CurrentSide notification is
        /// followed by one for the derived property. That second call does not recurse further
        /// because its name differs.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "CurrentSide")
            {
                OnPropertyChanged("MemoryButtonsEnabledSide");
            }
        }

        public FittingSide MemoryButtonsExplicitlyEnabledSide
        {
            get { return _memoryButtonsExplicitlyEnabledSide;}
            // The MemoryButtonsEnabledSide notification is raised on every set, even when the
            // value did not change.
            set
            {
                this.SetProperty(ref _memoryButtonsExplicitlyEnabledSide, value, "MemoryButtonsExplicitlyEnabledSide");
                OnPropertyChanged("MemoryButtonsEnabledSide");
            }
        }

        public RealTimeControlViewModel RealTimeControlViewModel
        {
            get { return _realTimeControlViewModel; }
            set { this.SetProperty(ref _realTimeControlViewModel, value, "RealTimeControlViewModel"); }
        }

        public BestFitControlViewModel BestFitControlViewModel
        {
            get { return _bestFitControlViewModel; }
            set { this.SetProperty(ref _bestFitControlViewModel, value, "BestFitControlViewModel"); }
        }

        public GraphDisplayControlViewModel GraphDisplayControlViewModel
        {
            get { return _graphDisplayControlViewModel; }
            set { this.SetProperty(ref _graphDisplayControlViewModel, value, "GraphDisplayControlViewModel"); }
        }

        public FittingSide MemoryButtonsEnabledSide
        {
            get 
            {
                // Computed by SideHelper on each read and has no backing field. It is announced
                // only through the two notifications above.
                return new SideHelper(_memoryButtonsExplicitlyEnabledSide).GetIntersection(this.CurrentSide);
            }
        }
        
        public bool IsAutoStreamingMemoryButtonExplicitlyDisabled
        {
            get { return _isAutoStreamingMemoryButtonExplicitlyDisabled; }
            set { this.SetProperty(ref _isAutoStreamingMemoryButtonExplicitlyDisabled, value, "IsAutoStreamingMemoryButtonExplicitlyDisabled"); }
        }

        public bool IsCustomMemoryButtonExplicitlyDisabled
        {
            get { return _isCustomMemoryButtonExplicitlyDisabled; }
            set { this.SetProperty(ref _isCustomMemoryButtonExplicitlyDisabled, value, "IsCustomMemoryButtonExplicitlyDisabled"); }
        }

        /// <summary>
        /// The margin for the memory buttons.
        /// </summary>
        public Thickness Margin
        {
            // The default Thickness is all zeros; only the offset setter assigns a new one.
            get;
            private set;
        }

        public DelegateCommand NavToRealEarMeasurementCommand { get; }

        /// <summary>
        /// The returned task is not awaited, so the command returns at the first await and the rest
        /// resumes later.
        /// </summary>
        private void ExecuteNavToRealEarMeasurement(object obj)
        {
            NavigateToRealEarMeasurementAsync(obj);
        }

        private async Task NavigateToRealEarMeasurementAsync(object obj)
        {
            // The checker is built from all instruments but is asked about SupportedSide only.
            var affectedFeatureChecker = new AutoRealEarAffectedFeatureChecker(this.Instruments);

            if (!affectedFeatureChecker.CheckFeaturesAndPromptUserIfNecessary(this.SupportedSide, false))
            {
                return;
            }

            // Resume on the captured context so the navigation call below runs on the UI thread.
            await affectedFeatureChecker.ClearFeatureDataIfNecessaryAsync().ConfigureAwait(true);

            // Runs only after any needed feature data has been cleared, and passes the command
            // parameter through unchanged.
            this.ViewModelContext.NavigationServices.NavigateToRealEarMeasurement.Execute(obj);
        }

        private bool CanExecuteNavToRealEarMeasurement(object obj)
        {
            // Depends only on feature support. The preference and measurement events do not enter
            // this test, but they still cause it to be re-read.
            return _fittingFeatureSupportService.IsSupportedByActiveView(FittingFeatures.UpperGraphsTabRealEarMeasurements);
        }

        public bool AreAcousticSettingsAvailable
        {
            get { return _areAcousticSettingsAvailable; }
            set { this.SetProperty(ref _areAcousticSettingsAvailable, value, "AreAcousticSettingsAvailable"); }
        }

        /// <summary>
        /// Streaming turns acoustic settings off and enables target match for streaming;
        /// DeactivateAudioStreamingSettings sets both back. BestFitControlViewModel must be set, as
        /// the constructor does.
        /// </summary>
        public void ActivateAudioStreamingSettings()
        {
            AreAcousticSettingsAvailable = false;
            BestFitControlViewModel.CanPerformTargetMatchForStreaming = true;
        }

        public void DeactivateAudioStreamingSettings()
        {
            AreAcousticSettingsAvailable = true;
            BestFitControlViewModel.CanPerformTargetMatchForStreaming = false;
        }
    }
}
