/*
 * Drives the data-logging screen of a fitting session. It reads per-side usage statistics from
 * each instrument's data log service and turns them into bindable left/right mappings for dates,
 * memory-usage pie charts, input-level buckets, environment features, per-channel gain adaptation,
 * battery life, streaming, edge mode, directionality, volume and stimulus. The constructor builds
 * every mapping once. After that, changes arrive through two paths: RefreshMappingsWithCurrentSide
 * runs when CurrentSide changes, and RefreshMappingsWithCurrentMemory runs when the memory index
 * provider reports a change or a data log reset finishes. Refresh runs both paths and also
 * rebuilds memories and features; it is triggered on activation, on undo stack changes and on data
 * log enable changes, whose handlers live only between SetActive and SetInactive.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Fitting.HearingAid;
    using PRINOZO.Fitting.Services.DataLog;
    using PRINOZO.Fitting.Services.DataLog.GlobalData;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.AEC;
    using PRINOZO.VirtualFitting.Features.DataLog;
    using PRINOZO.VirtualFitting.Features.Directionality;
    using PRINOZO.VirtualFitting.Features.Environments;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Meco;
    using PRINOZO.VirtualFitting.Features.PatientInfo;
    using PRINOZO.VirtualFitting.HearingAid;

    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingLogicCore.SessionNotes;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Application.FittingViews.CommonViewModels;
    using ProFit.Application.FittingViews.Memories;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;
    using PRINOZO.VirtualFitting.Features;
    using ProFitStringEnums;


    /// <summary>
    /// ViewModel that manages the data-logging views.
    /// </summary>
    [Export(typeof(DataLoggingViewModel))]
    public class DataLoggingViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Factory that RefreshMemories calls to build a fresh memory selector list each time; the
        /// list is replaced rather than updated.
        /// </summary>
        private IPresetSelectorViewModelFactory _presetSelectorViewModelFactory;
        /// <summary>
        /// Shows the modal confirmation that ShouldCancelDataLoggingEnabledChange uses before data
        /// logging is switched off.
        /// </summary>
        private readonly IPromptForDataLoggingDisable _promptForDataLoggingDisable;
        private IEnumerable<MemorySelectorViewModel> _memories;
        /// <summary>
        /// Injected flag. When false, GetDataLoggingSideDifferences reports CircuitsDiffer for the
        /// binaural view even if channel counts and per-memory feature support match.
        /// </summary>
        private readonly bool _isBinauralFeatureSupportIdentical = true;
        /// <summary>
        /// Left/right date-range strings. Created once in the constructor and refreshed in place by
        /// RefreshSingleDataLogProperties, so bindings keep the same instance.
        /// </summary>
        private readonly DataLoggingMeasuredObjectMapping<string> _DataLogDates;
        /// <summary>
        /// Combined header date. It is empty when the sides disagree or neither side has a date,
        /// and it never holds null, because RefreshSingleDataLogProperties reads its Length.
        /// </summary>
        private string _dataLogSingleDate = string.Empty;
        private bool _IsSingleDateIncludedInHeader;
        /// <summary>
        /// Backing field for IsContentValid. Only the InvalidContentMessage setter writes it, so it
        /// starts false until a message has been set.
        /// </summary>
        private bool _IsContentValid;
        private string _InvalidContentMessage;
        /// <summary>
        /// Consulted only for a non-binaural side in GetDataLoggingSideDifferences. Changing it
        /// raises no notification and takes effect at the next side refresh.
        /// </summary>
        private bool _isScreenSupported = true;
        /// <summary>
        /// Shared reset command. Its CanExecute is re-queried after each refresh path, and its
        /// CommandFinished event drives a memory-level refresh.
        /// </summary>
        private readonly CommonViewModels.ResetDataLogViewModel _resetDataLogViewModel;
        /// <summary>
        /// Binaural on/off toggle for data logging. RefreshAdjustmentViewModels rebuilds it, and
        /// IsDataLoggingEnabled reads its active adjustment.
        /// </summary>
        private BinauralBooleanAdjustmentCompositeViewModel _dataLoggingEnabledViewModel;
        private bool _canApplyRecommendations;
        /// <summary>
        /// Volume and stimulus mappings are built once in the constructor. RefreshVolumeAndStimulus
        /// later refreshes them with the current memory index instead of recreating them.
        /// </summary>
        private UserVolumeDataMapping _userVolumeData;
        private UserStimulusDataMapping _userStimulusData;
        /// <summary>
        /// Seven display buckets, each grouping one or more firmware input levels. Its length fixes
        /// the number of AverageInputLevels entries and the size of every array returned by
        /// CalculateInputLevelPercentages.
        /// </summary>
        private FirmwareInputLevelMapping[] _FirmwareInputLevelMappings = GetFirmwareInputLevelMappings();
        /// <summary>
        /// Replaced by CreateAndAddDataLoggingFeatures using the instrument on the current side.
        /// CreateEnvironmentPercentages and the binaural comparison both iterate whatever was
        /// stored last. It starts empty, so those loops do nothing before the first build.
        /// </summary>
        private IList<IFeatureEnvironmentMapping> _featureEnvironmentMappings = new List<IFeatureEnvironmentMapping>();

        /// <summary>
        /// Holds data and configuration information for the Gain Adaptation graph for a single channel.
        /// </summary>
        private class GainAdaptation
        {
            /// <summary>
            /// ChannelValues is sized to the count passed in, with every entry null. Minimum and
            /// Maximum start at zero, so a side without data contributes 0 when callers combine
            /// both sides with Math.Min and Math.Max.
            /// </summary>
            public GainAdaptation(int channelCount)
            {
                this.Minimum = 0;
                this.Maximum = 0;
                this.ChannelValues = new int?[channelCount];
            }

            /// <summary>
            /// Lower bound of the chart scale. GetChannelData fills it from the service's maximum
            /// gain adaptation value for the selected environment.
            /// </summary>
            public int Minimum
            {
                get;
                set;
            }

            /// <summary>
            /// GetChannelData always sets this to 0 when data exists, so the scale spans from the
            /// logged floor up to zero.
            /// </summary>
            public int Maximum
            {
                get;
                set;
            }

            /// <summary>
            /// One rounded value per channel slot. An entry is null where the side's device has
            /// fewer channels than the widest supported device.
            /// </summary>
            public int?[] ChannelValues
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Backing field for NoGainAdaptationMessage; set to null whenever the selected feature
        /// supports gain adaptation.
        /// </summary>
        private string _noGainAdaptationMessage;

        /// <summary>
        /// Uses the transmitter-aware "enough data" test and is passed to every input-level bucket
        /// in CreateAverageInputLevelsMapping.
        /// </summary>
        private PercentMeasurementFormatter _transmitterAwarePercentMeasurementFormatter;
        /// <summary>
        /// Uses the plain "enough data" test and is passed to each environment feature's percent
        /// mapping in CreateAndAddDataLoggingFeatures.
        /// </summary>
        private PercentMeasurementFormatter _percentMeasurementFormatter;

        /// <summary>
        /// Source of the current memory index. The constructor subscribes to its change event only
        /// when it is not null.
        /// </summary>
        public ICurrentMemoryIndexProvider CurrentPresetIndexProvider { get; }
        /// <summary>
        /// Used once in the constructor to resolve DirectionalSystemName.
        /// </summary>
        public IWinningTranslatedSynonymProvider WinningTranslatedSynonymProvider { get; }
        //Maximum number of channels a device can have.
        private readonly int _maxChannelCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataLoggingViewModel"/> class.
        /// </summary>
        /// <param name="resetDataLogViewModel">A <see cref="ResetDataLogViewModel"/> instance used for clearing all data log memories.</param>
        /// <param name="context">The <see cref="IFittingViewModelContext"/> instance</param>
        /// <param name="presetSelectorViewModelFactory">the preset memory view model factory</param>
        /// <param name="promptForDataLoggingDisable">The handler for disabling data logging.</param>
        /// <param name="isBinauralFeatureSupportIdentical">Is the <see cref="IBinauralFeatureSupport"/> Identical between both sides</param>
        [ImportingConstructor]
        public DataLoggingViewModel(
            [Import("isBinauralFeatureSupportIdentical")] bool isBinauralFeatureSupportIdentical,
            CommonViewModels.ResetDataLogViewModel resetDataLogViewModel,
            ICurrentMemoryIndexProvider currentMemoryIndexProvider,
            IWinningTranslatedSynonymProvider winningTranslatedSynonymProvider,
            IFittingViewModelContext context,
            IPresetSelectorViewModelFactory presetSelectorViewModelFactory,
            IPromptForDataLoggingDisable promptForDataLoggingDisable)
            : base(context)
        {
            // The order of the constructor steps matters, because each Create/Get call below reads
            // state that earlier steps have set.
            _isBinauralFeatureSupportIdentical = isBinauralFeatureSupportIdentical;

            _resetDataLogViewModel = resetDataLogViewModel;
            WinningTranslatedSynonymProvider = winningTranslatedSynonymProvider;
            // A finished reset re-reads the memory-level values through
            // RefreshMappingsWithCurrentMemory. Side-level values such as AverageDailyUsage are
            // not rebuilt by this path.
            _resetDataLogViewModel.CommandFinished += this.ResetDataLogViewModel_CommandFinished;

            _promptForDataLoggingDisable = promptForDataLoggingDisable;

            this.CurrentPresetIndexProvider = currentMemoryIndexProvider;

            if (this.CurrentPresetIndexProvider != null)
            {
                // Switching memory anywhere that shares this provider refreshes the
                // memory-dependent mappings here.
                this.CurrentPresetIndexProvider.CurrentMemoryIndexChanged += this.FittingWithSideAndMemoryChangingSupport_CurrentMemoryIndexChanged;
            }

            _presetSelectorViewModelFactory = presetSelectorViewModelFactory;

            // Memories must exist before the mappings below. RefreshMemories reads
            // CurrentPresetIndex, so the provider must already be assigned. The binaural
            // comparison and SideSwitchingCollection iterate the list later.
            RefreshMemories();

            // Seeded with both sides' date strings. A side without a data log service contributes
            // null.
            this._DataLogDates = new DataLoggingMeasuredObjectMapping<string>(
                this.GetDataLoggingDateString(Side.Left),
                this.GetDataLoggingDateString(Side.Right),
                null);
            // Derives the header date from the mapping just created.
            RefreshSingleDataLogProperties();

            // Recommendation eligibility and edge-mode support are read from this single
            // instrument, not from each side.
            var instrument = this.GetACurrentFittingInstrument();

            IPatientInformationFeature patientInfoFeature = instrument.VirtualHearingAid.GetComponent<IPatientInformationFeature>();
            // Recommendations are allowed only for an adult patient on a device without two-way
            // communication. This is computed once here, so a side change does not recompute it.
            AreRecommendationsAllowed = patientInfoFeature.PatientAgeGroup == PatientAgeGroup.Adult &&
                                        !instrument.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.TwoWayCommunication);

            // Both formatters must exist before CreateAverageInputLevelsMapping and
            // CreateAndAddDataLoggingFeatures, which pass them into every mapping they build.
            this._transmitterAwarePercentMeasurementFormatter = new PercentMeasurementFormatter(this.GetWasEnoughDataMeasured_TransmitterAware);
            this._percentMeasurementFormatter = new PercentMeasurementFormatter(this.GetWasEnoughDataMeasured);
            this.CreateAverageInputLevelsMapping();

            // The combined level is formatted as a level. Its "enough data" test is the plain
            // rounding rule for the current memory.
            this.CombinedAverageInputLevel = new DataLoggingMeasuredValueMapping(
                this.GetSingleSideAverageInputLevel(Side.Left),
                this.GetSingleSideAverageInputLevel(Side.Right),
                new LevelMeasurementFormatter(this.GetWasEnoughDataMeasured));

            // Battery mappings use all logged batteries and the most recent ones. Both show the
            // unknown text until at least 4 battery changes are logged.
            this.AverageFullBatteryLife = new DataLoggingMeasuredValueMapping(
                this.CreateSingleSideAverageFullBatteryLife(Side.Left),
                this.CreateSingleSideAverageFullBatteryLife(Side.Right));

            this.AverageLast4BatteryLife = new DataLoggingMeasuredValueMapping(
                this.CreateSingleSideAverageLast4BatteryLife(Side.Left),
                this.CreateSingleSideAverageLast4BatteryLife(Side.Right));

            this.AverageDailyStreamingUsage = new DataLoggingMeasuredValueMapping(
                this.CreateSingleSideAverageDailyStreamingUsage(Side.Left),
                this.CreateSingleSideAverageDailyStreamingUsage(Side.Right));

            // Holds the adjustment's current position. The null-conditional chain falls back to
            // false when the device lacks the adaptive tuning feature or its always-on adjustment.
            bool isAlwaysOnEdgeModeSupported = instrument.VirtualHearingAid.GetComponent<IAdaptiveTuningFeature>()?.AlwaysOnAdaptiveTuning?.Position ?? false;
            // Activations and hours are built per side from the raw instruments.
            // RefreshEdgeModeData later updates only IsAlwaysOnAdaptiveTuningEnabled, not these
            // values.
            this.EdgeModeUsage = new DataLoggingEdgeModeViewModel(new DataLoggingMeasuredValueMapping(
                    DataLoggingEdgeModeViewModel.CreateSingleSideEdgeModeActivations(this.Instruments.Left, false),
                    DataLoggingEdgeModeViewModel.CreateSingleSideEdgeModeActivations(this.Instruments.Right, false)),
                new DataLoggingMeasuredValueMapping(
                    DataLoggingEdgeModeViewModel.CreateSingleSideEdgeModeHours(this.Instruments.Left, false),
                    DataLoggingEdgeModeViewModel.CreateSingleSideEdgeModeHours(this.Instruments.Right, false)),
                DataLoggingEdgeModeViewModel.DoesEitherSideHaveAutomaticActivations(this.Instruments),
                isAlwaysOnEdgeModeSupported);

            // Widest channel count across supported instruments. For example, left with 16 and
            // right with 12 channels gives 16, so the gain chart has 16 slots and the right side's
            // last four stay null. This must be set before CreateAndAddGainAdaptationPerChannel.
            _maxChannelCount = 0;
            foreach (IFittingInstrument fi in this.SupportedInstruments)
            {
                _maxChannelCount = Math.Max(_maxChannelCount, fi.VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Count);
            }
            // Features must be built before gain adaptation, because
            // CreateAndAddGainAdaptationPerChannel reads SelectedFeature. While
            // GainAdaptationPerChannel is still null, the feature selection handler's channel
            // refresh returns early.
            CreateAndAddDataLoggingFeatures();
            CreateAndAddGainAdaptationPerChannel();

            // Each side holds null when that side has no directional data log support.
            CurrentDirectionalitySettings = new DataLoggingMeasuredObjectMapping<DirectionalitySettings>(
                this.GetDirectionalitySettings(Side.Left),
                this.GetDirectionalitySettings(Side.Right),
                null);
            this.DirectionalSystemName = this.WinningTranslatedSynonymProvider.GetWinningTranslatedSynonym(Synonyms.DirectionalSystemName);

            this._userVolumeData = new UserVolumeDataMapping(
                this.CreateSingleSideVolumeControlData(Side.Left),
                this.CreateSingleSideVolumeControlData(Side.Right));

            this._userStimulusData = new UserStimulusDataMapping(
                this.CreateSingleSideStimulusData(Side.Left),
                this.CreateSingleSideStimulusData(Side.Right));

            // Pushes the current side into every side-aware object. It also creates
            // AverageDailyUsage and the pie charts, which nothing above builds.
            this.RefreshMappingsWithCurrentSide();
        }

        /// <summary>
        /// Called when a reset data log command is finished.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void ResetDataLogViewModel_CommandFinished(object sender, EventArgs e)
        {
            // Reset is a memory-level event, so only the memory refresh path runs.
            this.RefreshMappingsWithCurrentMemory();
        }

        /// <summary>
        /// Narrows the base rule: an instrument counts only if it also reports data log support.
        /// This shapes SupportedInstruments, and through it _maxChannelCount and
        /// ShowTimeSpentAndGainAdaptation.
        /// </summary>
        protected override bool IsInstrumentSupported(IFittingInstrument fi)
        {
            if (!base.IsInstrumentSupported(fi))
            {
                return false;
            }

            return fi.DataLogSideManager.IsDataLogSupported;
        }

        /// <summary>
        /// Tries to get the data log service for the given fitting instrument
        /// </summary>
        /// <param name="fittingInstrument">The fitting instrument to get the data log service for.</param>
        /// <param name="dataLogService">The data log service, null if fitting instrument is not supported.</param>
        /// <returns>True if fitting instrument is supported.</returns>
        internal bool TryGetDataLogService(IFittingInstrument fittingInstrument, out IBasicDataLogService dataLogService)
        {
            // The out value is cleared first, so every false path leaves it null. A true result
            // also requires the service itself to be non-null.
            dataLogService = null;
            if (fittingInstrument == null || !fittingInstrument.DataLogSideManager.IsDataLogSupported)
            {
                return false;
            }

            dataLogService = fittingInstrument.DataLogSideManager.DataLogService;
            return dataLogService != null;
        }

        //Transmitter environments can be used for only a tiny fraction of the time.
        //If a transmitter environment was used at all but rounds to 0%, it still counts as enough data measured.
        protected bool GetWasEnoughDataMeasured_TransmitterAware(Side side)
        {
            // The dictionary holds fractions keyed by memory index. A missing instrument, manager
            // or service gives null and so false below.
            IDictionary<int, double> presetUsagePercentages = this.GetInstrument(side)?.DataLogSideManager?.DataLogService?.PresetUsagePercentages;
            if (presetUsagePercentages != null && presetUsagePercentages.ContainsKey(this.CurrentPresetIndex))
            {
                int presetIndex = this.CurrentPresetIndex;
                // The environments feature lookup uses ?., so a device without that feature skips
                // this exception and falls through to the plain rounding test.
                if (this.GetInstrument(side).VirtualHearingAid?.GetComponent<IEnvironmentsFeature>()?.FeaturePresets[presetIndex].Environment.Position.IsTransmitterEnvironment == true &&
                    Convert.ToInt32(Math.Round(presetUsagePercentages[presetIndex] * 100)) == 0 &&
                    presetUsagePercentages[presetIndex] > 0)
                {
                    return true;
                }

                // Otherwise the value must round to at least 1%. For example, 0.012 becomes 1.2
                // and rounds to 1. Math.Round without a mode rounds halves to even, so exactly
                // 0.5% rounds to 0 here.
                return Convert.ToInt32(Math.Round(presetUsagePercentages[presetIndex] * 100)) > 0;
            }

            // The current memory is not in the dictionary, or the side has no service.
            return false;
        }

        /// <summary>
        /// Same rounding test without the transmitter exception. The level formatter, the
        /// environment percent formatter and the directionality settings use it.
        /// </summary>
        protected bool GetWasEnoughDataMeasured(Side side)
        {
            IDictionary<int, double> presetUsagePercentages = this.GetInstrument(side)?.DataLogSideManager?.DataLogService?.PresetUsagePercentages;

            return (presetUsagePercentages != null && presetUsagePercentages.ContainsKey(this.CurrentPresetIndex) &&
                Convert.ToInt32(Math.Round(presetUsagePercentages[this.CurrentPresetIndex] * 100)) > 0);
        }

        /// <summary>
        /// Gets the current feature preset index.
        /// </summary>
        public int CurrentPresetIndex
        {
            // Read from the provider on every access, so each refresh sees the latest memory
            // without caching it here.
            get { return this.CurrentPresetIndexProvider.CurrentMemoryIndex; }
        }

        /// <summary>
        /// Called when a memory item property for one of the many memory view models is changed.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private async void MemoryItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores events from anything other than a memory selector item.
            if (!(sender is MemorySelectorViewModel))
            {
                return;
            }

            MemorySelectorViewModel memoryItem = sender as MemorySelectorViewModel;

            if (String.Equals(e.PropertyName, "IsChecked", StringComparison.InvariantCulture))
            {
                // Only a newly checked memory that differs from the current index causes a switch.
                // Unchecking, or checking the memory that is already current, is ignored.
                if (memoryItem.IsChecked && this.CurrentPresetIndexProvider.CurrentMemoryIndex != memoryItem.MemoryIndex)
                {

                    // The provider then raises its change event, which runs
                    // RefreshMappingsWithCurrentMemory through the subscription made in the
                    // constructor.
                    await this.CurrentPresetIndexProvider.SetCurrentMemoryIndexAsync(memoryItem.MemoryIndex).ConfigureAwait(false);

                    // Resets every item so exactly one matches the new index. Each IsChecked
                    // change re-enters this handler, but the index already matches, so no further
                    // switch happens.
                    foreach (MemorySelectorViewModel memoryViewModel in this.Memories)
                    {
                        memoryViewModel.IsChecked = (memoryViewModel.MemoryIndex == this.CurrentPresetIndex);
                    }
                }
            }
        }

        private void FittingWithSideAndMemoryChangingSupport_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // Handler for the provider's change event, subscribed in the constructor.
            RefreshMappingsWithCurrentMemory();
        }

        /// <summary>
        /// Called when the specified property is changed.
        /// </summary>
        /// <param name="propertyName">The changed property name.</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            // Side changes are handled before the notification goes to the base implementation, so
            // the mappings already hold the new side's values at that point.
            if (propertyName == "CurrentSide")
            {
                this.RefreshMappingsWithCurrentSide();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Tries to get the data log feature for the given fitting instrument
        /// </summary>
        /// <param name="fittingInstrument">The fitting instrument to get the data log feature for.</param>
        /// <param name="dataLogFeature">The data log feature, null if fitting instrument is not supported.</param>
        /// <returns>True if fitting instrument is supported.</returns>
        internal bool TryGetDataLogFeature(IFittingInstrument fittingInstrument, out IDataLogFeature dataLogFeature)
        {
            // Same pattern as TryGetDataLogService: the out value is null on every false path, and
            // true needs a non-null feature.
            dataLogFeature = null;
            if (fittingInstrument == null || !fittingInstrument.DataLogSideManager.IsDataLogSupported)
            {
                return false;
            }

            dataLogFeature = fittingInstrument.DataLogSideManager.DataLogFeature;
            return dataLogFeature != null;
        }

        /// <summary>
        /// Returns null when the side has no data log service. The date mapping then receives null
        /// for that side.
        /// </summary>
        private string GetDataLoggingDateString(Side side)
        {
            const string DateRangeFormat = "{0} - {1}";

            IFittingInstrument fi = this.GetInstrument(side);
            IBasicDataLogService dataLogService;
            if (!this.TryGetDataLogService(fi, out dataLogService))
            {
                return null;
            }

            IDataLogFeature dataLogFeature;
            TryGetDataLogFeature(fi, out dataLogFeature);
            // The disabled text takes priority over the cleared text. A missing feature or a null
            // enabled adjustment makes the comparison false and skips this check.
            if (dataLogFeature != null && dataLogFeature.IsDataLoggingEnabled?.Position == false)
            {
                return UITranslator.GetString(ProFitStringKeys.DataLogging_Disabled);
            }

            // A log cleared during this session shows the unavailable text instead of stale dates.
            if (fi.DataLogSideManager.DataLogClearedThisSession)
            {
                return UITranslator.GetString(ProFitStringKeys.DataLogging_Unavailable);
            }

            // Both dates are converted to local time and formatted in the current culture's short
            // date pattern.
            string startDate = dataLogService.StartDate.ToLocalTime().DateTime.ToShortDateString();
            // A default EndDate means no end was recorded, so the range ends with the translated
            // current-date text instead.
            string endDate = dataLogService.EndDate == default(DateTimeOffset) ?
                UITranslator.GetString(ProFitStringKeys.DataLogging_CurrentDate) :
                dataLogService.EndDate.ToLocalTime().DateTime.ToShortDateString();

            // The invariant culture only affects the fixed "{0} - {1}" layout; the two parts were
            // already culture-formatted above.
            return String.Format(CultureInfo.InvariantCulture, DateRangeFormat, startDate, endDate);
        }

        private void RefreshSingleDataLogProperties()
        {
            // Updated in place so the existing mapping object and its bindings are kept.
            this._DataLogDates.RefreshMeasurements(
                this.GetDataLoggingDateString(Side.Left),
                this.GetDataLoggingDateString(Side.Right));

            //Display the side's DataLogSingleDate value, if they're the same.  OTHERWISE, display nothing because the messages will confuse user.
            string dataLogSingleDate = string.Empty;
            // If only one side is available, that side's text is used even when the other side is
            // missing.
            if (DataLogDates.LeftMeasurement.IsAvailable)
            {
                if (DataLogDates.RightMeasurement.IsAvailable)
                {
                    if(DataLogDates.LeftMeasurement.Value == DataLogDates.RightMeasurement.Value)
                    {
                        dataLogSingleDate = DataLogDates.LeftMeasurement.Value;
                    }
                }
                else
                {
                    dataLogSingleDate = DataLogDates.LeftMeasurement.Value;
                }
            }
            else if (DataLogDates.RightMeasurement.IsAvailable)
            {
                dataLogSingleDate = DataLogDates.RightMeasurement.Value;
            }

            // Both setters skip the update when the value is unchanged, so repeated refreshes
            // raise no extra notifications.
            DataLogSingleDate = dataLogSingleDate;
            // The header shows the single date only when a non-empty text was chosen above.
            IsSingleDateIncludedInHeader = dataLogSingleDate.Length > 0;
        }

        /// <summary>
        /// Returns a collection of all of the objects that need side-awareness updates.
        /// </summary>
        private IEnumerable<ISideSwitchingSupport> SideSwitchingCollection
        {
            // Lazily yields, in a fixed order, every object whose CurrentSide must follow this
            // view model. Null-checked items are skipped. AverageInputLevels,
            // CombinedAverageInputLevel, the usage and battery mappings, DataLoggingFeatures and
            // CurrentDirectionalitySettings have no null check here, so they must be built before
            // this is enumerated.
            get
            {
                if (this.Memories != null)
                {
                    foreach (MemorySelectorViewModel memory in this.Memories)
                    {
                        yield return memory;
                    }
                }
                if (this.DataLogDates != null)
                {
                    yield return this.DataLogDates;
                }
                if (MemoryUsagePieChart1 != null)
                {
                    yield return MemoryUsagePieChart1;
                }
                if (MemoryUsagePieChart2 != null)
                {
                    yield return MemoryUsagePieChart2;
                }
                foreach (DataLoggingMeasuredValueMapping averageInputLevel in AverageInputLevels)
                {
                    yield return averageInputLevel;
                }
                yield return CombinedAverageInputLevel;
                yield return AverageDailyUsage;
                yield return AverageDailyStreamingUsage;
                yield return AverageFullBatteryLife;
                yield return AverageLast4BatteryLife;
                if (EdgeModeUsage != null)
                {
                    yield return EdgeModeUsage;
                }
                if (this.UserVolumeData != null)
                {
                    yield return this.UserVolumeData;
                }
                if (this.UserStimulusData != null)
                {
                    yield return this.UserStimulusData;
                }
                foreach (DataLoggingFeature feature in DataLoggingFeatures)
                {
                    yield return feature;
                }
                yield return this.CurrentDirectionalitySettings;
            }
        }

        /// <summary>
        /// Refreshes the data log properties and memory percentages for the new side.
        /// </summary>
        private void RefreshMappingsWithCurrentSide()
        {
            // Header dates are refreshed first, then the validity message for the new side is
            // chosen.
            this.RefreshSingleDataLogProperties();
            DataLoggingSideDifferences differences = this.GetDataLoggingSideDifferences(this.CurrentSide);
            // Each side difference maps to one translated message. Any non-empty message marks the
            // content invalid through the InvalidContentMessage setter.
            switch (differences)
            {
                case DataLoggingSideDifferences.DataSourcesDiffer:
                    InvalidContentMessage = UITranslator.GetString(ProFitStringKeys.DataLogging_AreIncomparableSessionAndTest);
                    break;
                case DataLoggingSideDifferences.CircuitsDiffer:
                    InvalidContentMessage = UITranslator.GetString(ProFitStringKeys.DataLogging_AreIncomparableProgram);
                    break;
                case DataLoggingSideDifferences.ScreenNotSupported:
                    InvalidContentMessage = UITranslator.GetString(ProFitStringKeys.DataLogging_AreNotPresentAndNotSupported);
                    break;
                default:
                    InvalidContentMessage = string.Empty; //this will change IsContentValid
                    break;
            }

            // Lets a button bound to the reset command re-evaluate CanExecute for the new side.
            this._resetDataLogViewModel.Command.FireCanExecuteChanged();

            // Daily usage and streaming usage are replaced with new instances rather than
            // refreshed. Each therefore needs an explicit notification, and
            // ShowAverageStreamingUsage is re-announced with them.
            this.AverageDailyUsage = new DataLoggingMeasuredValueMapping(
                this.CreateSingleSideAverageDailyUsage(Side.Left),
                this.CreateSingleSideAverageDailyUsage(Side.Right));
            OnPropertyChanged(nameof(AverageDailyUsage));

            this.AverageDailyStreamingUsage = new DataLoggingMeasuredValueMapping(
                this.CreateSingleSideAverageDailyStreamingUsage(Side.Left),
                this.CreateSingleSideAverageDailyStreamingUsage(Side.Right));
            OnPropertyChanged(nameof(AverageDailyStreamingUsage));
            OnPropertyChanged(nameof(ShowAverageStreamingUsage));

            // Pie charts are rebuilt from scratch for the sides included in SupportedSide.
            this.UpdateAverageTimeSpentPerMemoryMapping();

            // Refreshes volume and stimulus data for the current memory.
            RefreshVolumeAndStimulus();

            // Gain adaptation entries are not part of SideSwitchingCollection, so they get the
            // side and a binding refresh here.
            foreach (DataLoggingGainAdaptation channel in this.GainAdaptationPerChannel)
            {
                channel.CurrentSide = this.CurrentSide;
                channel.RefreshBindings();
            }

            // Runs after the new usage instances above are created, so they receive the side too.
            foreach (ISideSwitchingSupport view in SideSwitchingCollection)
            {
                view.CurrentSide = this.CurrentSide;
            }

            // Resyncs the check marks with the provider's index. Setting IsChecked re-enters
            // MemoryItem_PropertyChanged but causes no switch.
            if (this.Memories != null)
            {
                foreach (MemorySelectorViewModel memoryViewModel in this.Memories)
                {
                    memoryViewModel.IsChecked = (memoryViewModel.MemoryIndex == this.CurrentPresetIndexProvider.CurrentMemoryIndex);
                }
            }
        }

        /// <summary>
        /// Refreshes the data log properties and memory percentages for the new memory.
        /// </summary>
        private void RefreshMappingsWithCurrentMemory()
        {
            // Header dates and reset command state are refreshed first, then the memory-dependent
            // values.
            this.RefreshSingleDataLogProperties();
            this._resetDataLogViewModel.Command.FireCanExecuteChanged();

            this.CombinedAverageInputLevel.RefreshMeasurements(
                this.GetSingleSideAverageInputLevel(Side.Left),
                this.GetSingleSideAverageInputLevel(Side.Right));

            // Each array is either empty, when the side has no preset, or holds one corrected
            // percentage per bucket.
            int[] leftPercentages = CalculateInputLevelPercentages(Side.Left);
            int[] rightPercentages = CalculateInputLevelPercentages(Side.Right);

            // Relies on AverageInputLevels holding one entry per bucket, in the same order, as
            // created in the constructor.
            for (int i = 0; i < this._FirmwareInputLevelMappings.Length; i++)
            {
                this.AverageInputLevels[i].RefreshMeasurements(DataLogHelper.GetPercentValue(leftPercentages, i), DataLogHelper.GetPercentValue(rightPercentages, i));
            }

            RefreshVolumeAndStimulus();

            // Percentages are pushed into the existing features. The feature list itself, and
            // which features are supported in the new memory, is rebuilt only by Refresh.
            EnvironmentPercentages leftEnvPercentages = this.CreateEnvironmentPercentages(Side.Left);
            EnvironmentPercentages rightEnvPercentages = this.CreateEnvironmentPercentages(Side.Right);
            foreach (DataLoggingFeature feature in this.DataLoggingFeatures)
            {
                feature.Percent.RefreshMeasurements(
                    leftEnvPercentages.GetPercentage(feature.EnvironmentType),
                    rightEnvPercentages.GetPercentage(feature.EnvironmentType));
            }

            // SelectedFeature is dereferenced directly and must be non-null here.
            if (this.SelectedFeature.SupportsGainAdaptation)
            {
                // Channel data is reloaded only when the selected feature supports gain
                // adaptation.
                this.RefreshGainAdaptationPerChannel();
            }

            // Updates the message shown when the selected feature has no gain adaptation data.
            this.RefreshNoGainAdaptationMessage();

            // Directionality is re-read for the current memory on both sides.
            if (this.CurrentDirectionalitySettings != null)
            {
                this.CurrentDirectionalitySettings.RefreshMeasurements(
                    this.GetDirectionalitySettings(Side.Left),
                    this.GetDirectionalitySettings(Side.Right));
            }
        }

        /// <summary>
        /// Gets the average input level of the current memory for the specified side.
        /// </summary>
        /// <param name="side">The desired side.</param>
        /// <returns>The average input level, or null if not available.</returns>
        protected double? GetSingleSideAverageInputLevel(Side side)
        {
            // Null when the side's instrument has no data log support or service, or when the
            // current memory has no logged preset.
            return this.GetDataLogMemory(this.GetInstrument(side))?.AverageInputLevel;
        }

        /// <summary>
        /// Gets the data logging side differences.
        /// </summary>
        /// <param name="side">The specified side.</param>
        /// <returns>The data logging side differences.</returns>
        internal DataLoggingSideDifferences GetDataLoggingSideDifferences(FittingSide side)
        {
            //we can assume app shows data on a single side if it is not binaural.
            if (side == FittingSide.Binaural)
            {
                // Binaural checks run in order and stop at the first mismatch. Data log support
                // and the retrieved and simulated flags give DataSourcesDiffer. Then channel
                // counts, per-memory feature support and the injected flag give CircuitsDiffer.
                // For example, left 16 and right 12 channels give CircuitsDiffer even when both
                // logs were retrieved.
                IFittingInstrument leftFittingInstrument = GetInstrument(Side.Left);
                IFittingInstrument rightFittingInstrument = GetInstrument(Side.Right);

                // With ?. a missing service yields null. Two sides without services compare equal,
                // while one missing service differs from the other side's true or false flag.
                if (leftFittingInstrument.DataLogSideManager.IsDataLogSupported != rightFittingInstrument.DataLogSideManager.IsDataLogSupported
                    || ((IDataLogService)leftFittingInstrument.DataLogSideManager.DataLogService)?.IsDataRetrieved != ((IDataLogService)rightFittingInstrument.DataLogSideManager.DataLogService)?.IsDataRetrieved
                    || ((IDataLogService)leftFittingInstrument.DataLogSideManager.DataLogService)?.IsDataSimulated != ((IDataLogService)rightFittingInstrument.DataLogSideManager.DataLogService)?.IsDataSimulated)
                {
                    return DataLoggingSideDifferences.DataSourcesDiffer;
                }

                int leftMecoProductChannels = leftFittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Count;
                int rightMecoProductChannels = rightFittingInstrument.VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Count;
                if (leftMecoProductChannels != rightMecoProductChannels)
                {
                    return DataLoggingSideDifferences.CircuitsDiffer;
                }

                // Every feature mapping is asked about both instruments for every memory. A
                // feature available in any memory on only one side makes the binaural view
                // incomparable.
                foreach (IFeatureEnvironmentMapping feature in this._featureEnvironmentMappings)
                {
                    foreach(MemorySelectorViewModel memoryViewModel in this.Memories)
                    {
                        if(feature.IsSupported(leftFittingInstrument, memoryViewModel.MemoryIndex)
                            != feature.IsSupported(rightFittingInstrument, memoryViewModel.MemoryIndex))
                        {
                            return DataLoggingSideDifferences.CircuitsDiffer;
                        }
                    }
                }

                // The injected flag is checked last, after all per-instrument comparisons passed.
                if (!_isBinauralFeatureSupportIdentical)
                {
                    return DataLoggingSideDifferences.CircuitsDiffer;
                }
            }
            else
            {
                // A single side is only checked against the screen support flag.
                if (!IsScreenSupported)
                {
                    return DataLoggingSideDifferences.ScreenNotSupported;
                }
            }

            // The side's data can be shown; RefreshMappingsWithCurrentSide then sets the message
            // to an empty string.
            return DataLoggingSideDifferences.None;
        }

        protected override void SetActive()
        {
            base.SetActive();

            // A handler is added only for a side whose hearing aid offers the data log feature.
            // SetInactive removes it under the same test, so the pair stays balanced if that
            // answer does not change in between.
            if (LeftFI.VirtualHearingAid?.IsComponentSupported<IDataLogFeature>() ?? false)
            {
                LeftFI.DataLogSideManager.DataLogEnableChanged += FittingInstrument_DataLogEnableChanged;
            }
            if (RightFI.VirtualHearingAid?.IsComponentSupported<IDataLogFeature>() ?? false)
            {
                RightFI.DataLogSideManager.DataLogEnableChanged += FittingInstrument_DataLogEnableChanged;
            }
            // Subscribes to the global undo manager; SetInactive detaches the handler again.
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged += UndoMgr_UndoStackChanged;

            // A full refresh on activation picks up changes made while the handlers were detached.
            Refresh();
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            // Mirrors the support test in SetActive before removing each handler.
            if (LeftFI.VirtualHearingAid?.IsComponentSupported<IDataLogFeature>() ?? false)
            {
                LeftFI.DataLogSideManager.DataLogEnableChanged -= FittingInstrument_DataLogEnableChanged;
            }
            if (RightFI.VirtualHearingAid?.IsComponentSupported<IDataLogFeature>() ?? false)
            {
                RightFI.DataLogSideManager.DataLogEnableChanged -= FittingInstrument_DataLogEnableChanged;
            }

            GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= UndoMgr_UndoStackChanged;
        }

        private void FittingInstrument_DataLogEnableChanged(object sender, EventArgs e)
        {
            // Rebuilds the toggle first, then dates, command state and a full Refresh. Refresh
            // repeats the command update itself.
            RefreshAdjustmentViewModels();
            RefreshSingleDataLogProperties();
            _resetDataLogViewModel.Command.FireCanExecuteChanged();
            Refresh();
        }

        private void UndoMgr_UndoStackChanged(object sender, EventArgs e)
        {
            // Any undo stack change triggers a full Refresh.
            Refresh();
        }

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // Rebuilds the binaural toggle through the base helper.
            // ShouldCancelDataLoggingEnabledChange acts as a veto callback for every position
            // change.
            DataLoggingEnabledViewModel = RefreshAdjustmentViewModel(DataLoggingEnabledViewModel,
                new BooleanAdjustmentViewModelFactory
                {
                    CancelPositionChangeFunc = ShouldCancelDataLoggingEnabledChange
                },
                GetDataLoggingEnabledAdjustment);

            //Sure a lot of the system is now binding with data log enabled so fire anything that's binding with this
            OnPropertyChanged(nameof(IsDataLoggingEnabled));
        }

        protected override bool ShouldApplyChangesBinaurally()
        {
            // Adjustments are applied to both sides only when the supported side is binaural.
            return SupportedSide == FittingSide.Binaural;
        }

        private bool ShouldCancelDataLoggingEnabledChange(FittingSide side, bool position, int? presetIndex)
        {
            // If turning DL booleans off... Then trigger modal dialog
            if (!position)
            {
                // Modal dialog, return false to prevent adjustment from being applied.
                var shouldChangeBeApplied = _promptForDataLoggingDisable.ShowPromptToDisableDataLogging();

                // If they're not turning off DL... Make sure our wpf controls go back to their state
                if (!shouldChangeBeApplied)
                {
                    this.RefreshAdjustmentViewModels();
                }

                // The callback reports whether to cancel, so the prompt result is inverted: an
                // accepted prompt returns false and the change applies, a declined prompt returns
                // true and the change is cancelled.
                return !shouldChangeBeApplied;
            }

            // Switching data logging on is never vetoed and shows no prompt.
            return false;
        }

        internal void Refresh()
        {
            // Memories come first. Features are rebuilt next, since they depend on
            // CurrentPresetIndex and CurrentSide. The side and memory paths both read the new
            // feature list and SelectedFeature.
            RefreshMemories();
            CreateAndAddDataLoggingFeatures();
            RefreshMappingsWithCurrentSide();
            RefreshMappingsWithCurrentMemory();
            // Gain adaptation is refreshed again after the memory path has pushed new percentages
            // into the features.
            RefreshGainAdaptationPerChannel();
            this.RefreshEdgeModeData();
            _resetDataLogViewModel.Command.FireCanExecuteChanged();
        }

        private void RefreshEdgeModeData()
        {
            // Only the always-on flag is updated. If the feature or adjustment is missing, the
            // previous value stays.
            var currentFittingInstrument = GetACurrentFittingInstrument();
            var adaptiveTuning = currentFittingInstrument.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Meco.IAdaptiveTuningFeature>();
            if (adaptiveTuning?.AlwaysOnAdaptiveTuning is not null)
            {
                EdgeModeUsage.IsAlwaysOnAdaptiveTuningEnabled = adaptiveTuning.AlwaysOnAdaptiveTuning.Position;
            }
        }

        private void RefreshMemories()
        {
            // The list is seeded with the current index and given MemoryItem_PropertyChanged, so
            // check changes on any item reach this view model.
            this.Memories = this._presetSelectorViewModelFactory.CreateMemories(this.CurrentPresetIndex, MemoryItem_PropertyChanged, false);
        }

        private AdjustmentInfo<bool> GetDataLoggingEnabledAdjustment(IFittingInstrument fi)
        {
            // Wraps the device's data-logging-enabled adjustment with non-reversed
            // increase/decrease undo text and a data log session notes entry. GetComponent is
            // dereferenced directly.
            return CreateAdjustmentInfo(fi.VirtualHearingAid.GetComponent<IDataLogFeature>().IsDataLoggingEnabled,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.SP_SS_CV_AMMENUPS_EDITUNDO_DATALOGGING),
                    isReversed: false, undoTextType: UndoTextTypeOption.IncreaseDecrease),
                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.DataLog));
        }

        public bool ShouldShowDataLogDisable
        {
            get
            {
                // Both sides must agree. A side with no hearing aid counts as yes, so a single
                // fitted side decides on its own.
                return ShouldShowDataLogDisablePerSide(RightFI) && ShouldShowDataLogDisablePerSide(LeftFI);
            }
        }

        /// <summary>
        /// Indicates whether or not to show data logging disable adjustment
        /// </summary>
        /// <param name="fi">fi object</param>
        /// <returns>True - Show disable DL option</returns>
        private bool ShouldShowDataLogDisablePerSide(IFittingInstrument fi)
        {
            if (fi.VirtualHearingAid != null)
            {
                // False when the data log feature is missing or has no enabled adjustment to show.
                return fi.VirtualHearingAid.GetComponent<IDataLogFeature>()?.IsDataLoggingEnabled != null;
            }

            return true;
        }

        private void UpdateAverageTimeSpentPerMemoryMapping()
        {
            // Right is visited before Left, so when both produce charts the right side becomes
            // chart 1.
            var charts = new List<PieChartViewModel>();

            foreach (Side side in new[] { Side.Right, Side.Left })
            {
                if (this.SupportedSide.IsSideIncluded(side.ToFittingSide()))
                {
                    var fi = this.GetInstrument(side);
                    var formattedMeasurements = CalculateFormattedMeasurements(fi);
                    var baseMemoryIndices = PresetUtils.GetBaseMemoryIndicesForInstrument(fi.VirtualHearingAid);

                    // A chart is built only when the side has measurements and base memories.
                    if (formattedMeasurements.Any() && baseMemoryIndices.Any())
                    {
                        charts.Add(new PieChartViewModel(side.ToFittingSide(), formattedMeasurements, baseMemoryIndices, GetMemoryNameFromIndex));
                    }
                }
            }

            // With no charts, both slots are cleared.
            if (charts.Count == 0)
            {
                this.MemoryUsagePieChart1 = this.MemoryUsagePieChart2 = null;
            }

            if (charts.Count == 1)
            {
                this.MemoryUsagePieChart1 = charts[0];
                this.MemoryUsagePieChart2 = null;
            }
            else if (charts.Count == 2)
            {
                this.MemoryUsagePieChart1 = charts[0];

                // When Merge returns true, only chart 1 is shown; otherwise the second side keeps
                // its own chart.
                if (this.MemoryUsagePieChart1.Merge(charts[1]))
                {
                    this.MemoryUsagePieChart2 = null;
                }
                else
                {
                    this.MemoryUsagePieChart2 = charts[1];
                }
            }

            // The chart properties have plain auto setters, so the change is announced here.
            OnPropertyChanged(nameof(MemoryUsagePieChart1));
            OnPropertyChanged(nameof(MemoryUsagePieChart2));
        }

        internal string GetMemoryNameFromIndex(int index, Side side)
        {
            // The index is used as a position in Memories through ElementAtOrDefault. An
            // out-of-range position returns null.
            MemorySelectorViewModel memory = this.Memories.ElementAtOrDefault(index);
            if (memory == null)
            {
                return null;
            }

            IVirtualHearingAid hearingAid = this.GetInstrument(side)?.VirtualHearingAid;
            if (hearingAid == null)
            {
                return null;
            }

            // Maps the list entry to its MemoryIndex and asks that side's hearing aid for the
            // localized environment name.
            return hearingAid.GetLocalizedCurrentEnvironmentName(memory.MemoryIndex);
        }

        /// <summary>
        /// Returns the view model to display the current feature preset settings for all memories provided in the <see cref="PieChartViewModel"/>.
        /// </summary>
        /// <param name="fittingInstrument">The <see cref="IFittingInstrument"/> to display memory percentages for.</param>
        /// <returns>The view model to display percentage amounts of time spent in each feature preset.</returns>
        private static IDictionary<int, FormattedMeasurement> CalculateFormattedMeasurements(IFittingInstrument fittingInstrument)
        {
            var formattedMeasurements = new Dictionary<int, FormattedMeasurement>();
            // Returns an empty dictionary when the side lacks data log support or a service, which
            // makes UpdateAverageTimeSpentPerMemoryMapping skip that side's chart.
            if (!fittingInstrument.DataLogSideManager.IsDataLogSupported || fittingInstrument.DataLogSideManager.DataLogService == null)
            {
                return formattedMeasurements;
            }

            int sumOfUnroundedPercentages = 0;
            var autoStreamingPresets = fittingInstrument.VirtualHearingAid.PresetConfiguration.AutoStreamingPresets;
            // Auto-streaming presets are left out of the pie chart. Except also drops duplicate
            // preset indices.
            var fittingPresets = fittingInstrument.VirtualHearingAid.PresetConfiguration.FittingPresets.Except(autoStreamingPresets);

            foreach (var presetIndex in fittingPresets)
            {
                // Each fraction is scaled to percent and rounded half away from zero. A preset
                // missing from the dictionary counts as 0. For example, 0.333, 0.333 and 0.334
                // give 33, 33 and 33, a sum of 99.
                var roundedPercentage = Convert.ToInt32(Math.Round(
                (fittingInstrument.DataLogSideManager.DataLogService.PresetUsagePercentages.ContainsKey(presetIndex) ?
                 fittingInstrument.DataLogSideManager.DataLogService.PresetUsagePercentages[presetIndex] :
                 0) * 100, MidpointRounding.AwayFromZero));
                sumOfUnroundedPercentages += roundedPercentage;
                formattedMeasurements.Add(presetIndex, new FormattedMeasurement(roundedPercentage));
            }

            // A sum of 0 means no usage at all and is left alone; any other sum off 100 is
            // corrected. Continuing the example, the first of the largest values gets the missing
            // 1 and becomes 34.
            if (sumOfUnroundedPercentages != 100 && sumOfUnroundedPercentages != 0)
            {
                CorrectPercentageRounding(formattedMeasurements, sumOfUnroundedPercentages);
            }

            IEnvironmentsFeature envFeature = fittingInstrument.VirtualHearingAid.GetComponent<IEnvironmentsFeature>();
            foreach (int environmentIndex in fittingPresets)
            {
                // With no usage, every preset shows the translated "no data measured" text instead
                // of a percentage.
                if (sumOfUnroundedPercentages == 0)
                {
                    formattedMeasurements[environmentIndex].Formatted = UITranslator.GetString(ProFitStringKeys.DataLogging_NoDataMeasuredInMemory);
                }
                else
                {
                    // A transmitter memory whose value rounds to 0 but was logged above zero shows
                    // the "less than one" text followed by a percent sign.
                    if (envFeature.FeaturePresets[environmentIndex].Environment.Position.IsTransmitterEnvironment)
                    {
                        if (formattedMeasurements[environmentIndex].Measurement == 0 &&
                            fittingInstrument.DataLogSideManager.DataLogService.PresetUsagePercentages.ContainsKey(environmentIndex) &&
                            fittingInstrument.DataLogSideManager.DataLogService.PresetUsagePercentages[environmentIndex] > 0)
                        {
                            formattedMeasurements[environmentIndex].Formatted = String.Format(
                                CultureInfo.CurrentCulture,
                                "{0}%",
                                UITranslator.GetString(ProFitStringKeys.DataLogging_LessThanOnePercent));
                        }
                        else
                        {
                            formattedMeasurements[environmentIndex].Formatted = String.Format(
                                CultureInfo.CurrentCulture,
                                "{0}%",
                               Math.Truncate(formattedMeasurements[environmentIndex].Measurement));
                        }
                    }
                    else
                    {
                        // All non-transmitter memories show the whole-number measurement with a
                        // percent sign.
                        formattedMeasurements[environmentIndex].Formatted = String.Format(
                           CultureInfo.CurrentCulture,
                           "{0}%",
                          Math.Truncate(formattedMeasurements[environmentIndex].Measurement));
                    }
                }
            }

            return formattedMeasurements;
        }
        internal static void CorrectPercentageRounding(IDictionary<int, FormattedMeasurement> formattedMeasurements, int sum)
        {
            // The whole rounding error goes onto the first entry holding the largest value. For
            // example, values 50, 30 and 21 sum to 101, so the 50 becomes 49.
            int differenceFromHundred = 100 - sum;
            // Max throws on an empty collection. CalculateFormattedMeasurements calls this only
            // when the sum is non-zero, so the dictionary is non-empty there.
            var largestMeasurement = formattedMeasurements.Values.Max(f => f.Measurement);
            var firstFormattedMeasurement = formattedMeasurements.Values.FirstOrDefault(fm => fm.Measurement == largestMeasurement);
            if (firstFormattedMeasurement != null)
                firstFormattedMeasurement.Measurement += differenceFromHundred;
        }

        private void RefreshNoGainAdaptationMessage()
        {
            // SelectedFeature is dereferenced directly and must be non-null when this runs.
            if (!this.SelectedFeature.SupportsGainAdaptation)
            {
                string msg;
                // Music uses the "no gain adaptation for" text; every other unsupported feature
                // uses the "was not active" text. Both are formatted with the feature name.
                if (this.SelectedFeature.EnvironmentType == DataLoggingEnvironmentType.Music)
                {
                    msg = String.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.DataLogging_NoGainAdaptationFor), this.SelectedFeature.Name);
                }
                else
                {
                    msg = String.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.DataLogging_WasNotActive), this.SelectedFeature.Name);
                }

                this.NoGainAdaptationMessage = msg;
            }
            else
            {
                // A feature that supports gain adaptation clears the message.
                this.NoGainAdaptationMessage = null;
            }
        }

        private void RefreshVolumeAndStimulus()
        {
            // Both mappings are refreshed in place with the current memory index; the ?. skips a
            // mapping that has not been built yet.
            this._userVolumeData?.Refresh((int?)this.CurrentPresetIndex);
            this._userStimulusData?.Refresh(this.CurrentPresetIndex);
        }
        public bool ShowTimeSpentAndGainAdaptation
        {
            get
            {
                // True when at least one supported instrument reports acoustic percentage support.
                return this.SupportedInstruments.Any(fi => IsAverageTimeInSoundClassSupported(fi));
            }
        }

        #region Bindable Properties

        /// <summary>
        /// The collection of memories.
        /// </summary>
        public IEnumerable<MemorySelectorViewModel> Memories
        {
            get { return this._memories; }

            private set
            {
                // Replaced wholesale by RefreshMemories; it has no public setter.
                this.SetProperty(ref this._memories, value, nameof(Memories));
            }
        }

        public DataLoggingMeasuredObjectMapping<string> DataLogDates
        {
            get { return this._DataLogDates; }
        }

        public bool IsSingleDateIncludedInHeader
        {
            get { return this._IsSingleDateIncludedInHeader; }
            private set
            {
                // Skips SetProperty when the value is unchanged, so repeated refreshes stay quiet.
                if (this._IsSingleDateIncludedInHeader != value)
                {
                    this.SetProperty(ref this._IsSingleDateIncludedInHeader, value, nameof(IsSingleDateIncludedInHeader));
                }
            }
        }

        public string DataLogSingleDate
        {
            get { return this._dataLogSingleDate; }
            private set
            {
                // An ordinal-equal value returns early without calling SetProperty.
                if (String.Equals(this._dataLogSingleDate, value, StringComparison.InvariantCulture))
                {
                    return;
                }

                this.SetProperty(ref this._dataLogSingleDate, value, nameof(DataLogSingleDate));
            }
        }

        /// <summary>
        /// Determines whether the content being displayed is considered valid.
        /// </summary>
        public bool IsContentValid
        {
            get { return this._IsContentValid; }
            private set
            {
                // Only changes of the flag pass on to SetProperty.
                if (this._IsContentValid != value)
                {
                    this.SetProperty(ref this._IsContentValid, value, nameof(IsContentValid));
                }
            }
        }

        /// <summary>
        /// The message indicating what is invalid about the displayed content.
        /// </summary>
        public string InvalidContentMessage
        {
            get { return this._InvalidContentMessage; }

            set
            {
                if (this._InvalidContentMessage != value)
                {
                    this.SetProperty(ref this._InvalidContentMessage, value, nameof(InvalidContentMessage));
                    // This is the only place IsContentValid changes. It is true exactly when the
                    // message is an empty string, so a null message leaves content invalid. For
                    // example, None gives "" and true, while CircuitsDiffer gives the program text
                    // and false.
                    this.IsContentValid = (this._InvalidContentMessage == string.Empty);
                }
            }
        }

        public ICommand ResetDataLogCommand
        {
            // Exposes the shared reset view model's command directly.
            get { return this._resetDataLogViewModel.Command; }
        }

        public BinauralBooleanAdjustmentCompositeViewModel DataLoggingEnabledViewModel
        {
            get { return this._dataLoggingEnabledViewModel; }
            set { this.SetProperty(ref this._dataLoggingEnabledViewModel, value, nameof(DataLoggingEnabledViewModel)); }
        }

        /// <summary>
        /// Set once in the constructor from the patient age group and connectivity.
        /// </summary>
        public bool AreRecommendationsAllowed { get; private set; }

        public bool IsScreenSupported
        {
            get { return this._isScreenSupported; }
            set { this._isScreenSupported = value; }
        }

        /// <summary>
        /// Gets or sets whether the recommendations can be applied.
        /// </summary>
        public bool CanApplyRecommendations
        {
            get { return this._canApplyRecommendations; }
            set
            {
                if (this._canApplyRecommendations != value)
                {
                    this.SetProperty(ref this._canApplyRecommendations, value, nameof(CanApplyRecommendations));
                }
            }
        }

        public bool IsDataLoggingEnabled
        {
            get
            {
                // Defaults to true when the toggle or its active adjustment is missing, so a
                // device without the switch behaves as enabled.
                return (this.DataLoggingEnabledViewModel?.ActiveAdjustment?.IsSelected ?? true);
            }
        }

        public bool IsRetrievedSession
        {
            // True when any instrument's source is a loaded session; a missing manager or
            // instrument list gives false.
            get { return this.FittingDataManager?.Instruments?.Any(i => i.Source.IsLoadedSession()) == true; }
        }

        /// <summary>
        /// Percent memory usage pie chart for the first side.
        /// </summary>
        public PieChartViewModel MemoryUsagePieChart1 { get; private set; }

        /// <summary>
        /// Percent memory usage pie chart for the second side.
        /// </summary>
        public PieChartViewModel MemoryUsagePieChart2 { get; private set; }

        /// <summary>
        /// The average input level for the current selected memory.
        /// </summary>
        public List<DataLoggingMeasuredValueMapping> AverageInputLevels { get; private set; }

        /// <summary>
        /// The combined average input level for the current selected memory.
        /// </summary>
        public DataLoggingMeasuredValueMapping CombinedAverageInputLevel { get; private set; }

        /// <summary>
        /// Average daily usage.
        /// </summary>
        public DataLoggingMeasuredValueMapping AverageDailyUsage { get; private set; }

        /// <summary>
        /// Average Daily Streaming Usage time
        /// </summary>
        public DataLoggingMeasuredValueMapping AverageDailyStreamingUsage { get; private set; }

        /// <summary>
        /// Average time per battery for all batteries loaded
        /// </summary>
        public DataLoggingMeasuredValueMapping AverageFullBatteryLife { get; private set; }

        /// <summary>
        /// Average time per battery for the most recent 4 batteries used
        /// </summary>
        public DataLoggingMeasuredValueMapping AverageLast4BatteryLife { get; private set; }

        /// <summary>
        /// Gets the ViewModel containing the data for the edge mode view
        /// </summary>
        public DataLoggingEdgeModeViewModel EdgeModeUsage { get; private set; }

        /// <summary>
        /// User volume control settings for the current selected memory.
        /// </summary>
        public UserVolumeDataMapping UserVolumeData => this._userVolumeData;

        /// <summary>
        /// User stimulus settings for the current selected memory.
        /// </summary>
        public UserStimulusDataMapping UserStimulusData => this._userStimulusData;

        public bool ShowBatteryLife
        {
            get
            {
                // Runs IsBatteryLifeSupported on each instrument through Instruments.Either. A
                // side without a marketed controller passes null and gives false.
                return this.Instruments.Either((ins, side) =>
                {
                    return IsBatteryLifeSupported(ins.MarketedHearingAidController?.HearingAidController);
                });
            }
        }

        public bool ShowAverageStreamingUsage
        {
            get
            {
                // A missing marketed controller yields a null hearing aid, which
                // IsAverageTimeStreamingSupported maps to false.
                return this.Instruments.Either((ins, side) =>
                {
                    return IsAverageTimeStreamingSupported(ins.MarketedHearingAidController?.HearingAidController.VirtualHearingAid);
                });
            }
        }

        internal static bool IsBatteryLifeSupported(IHearingAidController hearingAidController)
        {
            // Battery life is offered only for non-rechargeable devices without two-way
            // communication; a null controller gives false.
            if (hearingAidController == null)
            {
                return false;
            }
            IHearingAidConfiguration hearingAidConfiguration = hearingAidController.VirtualHearingAid.HearingAidConfiguration;
            if (hearingAidConfiguration.IsRechargeable)
            {
                return false;
            }

            //Wireless devices (TWC) do not have single-pack battery logging
            if (hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.TwoWayCommunication))
            {
                return false;
            }
            return true;
        }
        internal static bool IsAverageTimeStreamingSupported(IVirtualHearingAid virtualHearingAid)
        {
            // Streaming usage is supported when either the one-way or the two-way communication
            // flag is set; a null hearing aid gives false.
            IHearingAidConfiguration hearingAidConfiguration = virtualHearingAid?.HearingAidConfiguration;
            if (hearingAidConfiguration is not null)
            {
                if (hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.TwoWayCommunication) ||
                    hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.OneWayCommunication))
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool IsAverageTimeInSoundClassSupported(IFittingInstrument instrument)
        {
            if (instrument == null)
            {
                return false;
            }
            // A missing data log manager reads as false through GetValueOrDefault.
            return (instrument.DataLogSideManager?.AreAcousticPercentagesSupported).GetValueOrDefault();
        }

        /// <summary>
        /// Built in the constructor and refreshed per memory. Each side is null where directional
        /// data logging is unsupported.
        /// </summary>
        public DataLoggingMeasuredObjectMapping<DirectionalitySettings> CurrentDirectionalitySettings { get; private set; }

        private DirectionalitySettings GetDirectionalitySettings(Side side)
        {
            // A side without directional data log support yields null for its mapping entry.
            if (!this.GetInstrument(side).DataLogSideManager.IsDirectionalDataLogSupported)
            {
                return null;
            }

            int presetIndex = this.CurrentPresetIndexProvider.CurrentMemoryIndex;
            // Passes the plain "enough data" test, which reads the current memory index at
            // evaluation time.
            return GetDirectionalitySettings(this.GetInstrument(side), side, presetIndex, this.GetWasEnoughDataMeasured);
        }

        public static DirectionalitySettings GetDirectionalitySettings(IFittingInstrument instrument, Side side, int presetIndex, Func<Side, bool> getWasEnoughDataMeasuredFunc)
        {
            // Null when the side has no service; BasePresets is indexed by the memory index.
            IDataLogServicePreset preset = instrument.DataLogSideManager.DataLogService?.BasePresets[presetIndex];
            if (preset == null)
            {
                return null;
            }

            IDirectionalityFeature adaptFeature = instrument.VirtualHearingAid.GetComponent<IDirectionalityFeature>();

            // Logged values are fractions, so 0.25 omni becomes 25. Convert.ToInt32 rounds halves
            // to even.
            double omniPercent = preset.OmniDirectionalPercentage;
            double directPercent = preset.DirectionalPercentage;
            int omni = Convert.ToInt32(omniPercent * 100);
            int direct = Convert.ToInt32(directPercent * 100);

            // The logged split is overridden: with no directionality feature the result is 100
            // omni and 0 directional.
            if (adaptFeature == null)
            {
                omni = 100;
                direct = 0;
            }
            else if (adaptFeature.FeaturePresets[presetIndex].DirectionalityMode.Position == DirectionalityMode.Directional)
            {
                // A memory fixed to Directional mode always reports 0 omni and 100 directional,
                // whatever was logged.
                omni = 0;
                direct = 100;
            }

            return new DirectionalitySettings(side, omni, direct, getWasEnoughDataMeasuredFunc);
        }

        /// <summary>
        /// The collection of data logging features.
        /// </summary>
        public List<DataLoggingFeature> DataLoggingFeatures { get; private set; }

        /// <summary>
        /// Wind noise is kept out of the summed feature list and is always marked unsupported in
        /// CreateEnvironmentPercentages; the Wind properties expose it separately.
        /// </summary>
        public static List<DataLoggingEnvironmentType> SummingExcludedEnvironments = new List<DataLoggingEnvironmentType>() { DataLoggingEnvironmentType.WindNoise };

        public IEnumerable<DataLoggingFeature> SummingDataLoggingFeatures
        {
            get
            {
                // Null until CreateAndAddDataLoggingFeatures has built the list, and likewise for
                // the wind properties below.
                return this.DataLoggingFeatures?.Where(f => !SummingExcludedEnvironments.Contains(f.EnvironmentType));
            }
        }

        public IEnumerable<DataLoggingFeature> WindDataLoggingFeatures
        {
            get
            {
                return this.DataLoggingFeatures?.Where(f => f.EnvironmentType == DataLoggingEnvironmentType.WindNoise);
            }
        }

        public DataLoggingFeature WindDataLoggingFeature
        {
            get
            {
                // Only the first wind noise feature is returned if more than one exists.
                return this.DataLoggingFeatures?.FirstOrDefault(f => f.EnvironmentType == DataLoggingEnvironmentType.WindNoise);
            }
        }

        /// <summary>
        /// The name of the currently active Directional system.
        /// </summary>
        public string DirectionalSystemName { get; private set; }

        /// <summary>
        /// The currently selected data logging feature.
        /// </summary>
        public DataLoggingFeature SelectedFeature
        {
            get
            {
                // Feature_PropertyChanged keeps at most one feature selected, so the first
                // selected one is the only one.
                return this.DataLoggingFeatures?.FirstOrDefault(f => f.IsSelected);
            }
        }

        /// <summary>
        /// Message that is shown when a feature doesn't support gain adaptation data.
        /// </summary>
        public string NoGainAdaptationMessage
        {
            get { return this._noGainAdaptationMessage; }
            // Always passed on to SetProperty without an equality check here.
            private set { this.SetProperty(ref this._noGainAdaptationMessage, value, nameof(this.NoGainAdaptationMessage)); }
        }

        /// <summary>
        /// The gain adaptation data per channel for the selected feature.
        /// </summary>
        public List<DataLoggingGainAdaptation> GainAdaptationPerChannel { get; private set; }

        #endregion // Bindable Properties

        /// <summary>
        /// Groups firmware levels that share one display bucket and one translated label.
        /// </summary>
        internal struct FirmwareInputLevelMapping
        {
            public FirmwareInputLevelMapping(FirmwareInputLevel[] combinedLevels, string label)
            {
                this.CombinedLevels = combinedLevels;
                this.Label = label;
            }

            public FirmwareInputLevel[] CombinedLevels;
            public string Label;
        }

        /// <summary>
        /// Entry order is significant: each entry's index is its index in the percentage arrays and
        /// in AverageInputLevels. Labels are translated at call time, in the UI language current
        /// when the view model is created.
        /// </summary>
        internal static FirmwareInputLevelMapping[] GetFirmwareInputLevelMappings()
        {
            return new FirmwareInputLevelMapping[]
            {
                new FirmwareInputLevelMapping(new[] { FirmwareInputLevel.VerySoft },
                    UITranslator.GetString(ProFitStringKeys.DataLogging_InputLevel_VerySoft)),
                new FirmwareInputLevelMapping(new[] { FirmwareInputLevel.Soft, FirmwareInputLevel.ModeratelySoft },
                    UITranslator.GetString(ProFitStringKeys.DataLogging_InputLevel_Soft)),
                new FirmwareInputLevelMapping(new[] { FirmwareInputLevel.ModeratelyLoud, FirmwareInputLevel.Loud },
                    UITranslator.GetString(ProFitStringKeys.DataLogging_InputLevel_Loud)),
                new FirmwareInputLevelMapping(new[] { FirmwareInputLevel.VeryLoud, FirmwareInputLevel.Aversive },
                    UITranslator.GetString(ProFitStringKeys.DataLogging_InputLevel_Aversive)),
                new FirmwareInputLevelMapping(new[] { FirmwareInputLevel.EmergencyLow, FirmwareInputLevel.EmergencyHigh },
                    UITranslator.GetString(ProFitStringKeys.DataLogging_InputLevel_Emergency)),
                new FirmwareInputLevelMapping(new[] { FirmwareInputLevel.DSPQSoft, FirmwareInputLevel.DSPQLast },
                    UITranslator.GetString(ProFitStringKeys.DataLogging_InputLevel_SilentMemory)),
                new FirmwareInputLevelMapping(new[] { FirmwareInputLevel.Noise0 },
                    UITranslator.GetString(ProFitStringKeys.DataLogging_InputLevel_SilentOutputMemory))
            };
        }

        protected IDataLogServicePreset GetDataLogMemory(IFittingInstrument fittingInstrument)
        {
            // Uses the memory index current at the time of the call.
            return GetDataLogMemory(fittingInstrument, this.CurrentPresetIndex);
        }

        protected static IDataLogServicePreset GetDataLogMemory(IFittingInstrument fittingInstrument, int presetIndex)
        {
            // Null when the instrument lacks data log support or a service; otherwise the logged
            // preset for that memory.
            return (fittingInstrument.DataLogSideManager.IsDataLogSupported ? fittingInstrument.DataLogSideManager.DataLogService?.BasePresets[presetIndex] : null);
        }

        private void CreateAverageInputLevelsMapping()
        {
            // One mapping per bucket, in bucket order, each carrying its label and the
            // transmitter-aware formatter.
            AverageInputLevels = new List<DataLoggingMeasuredValueMapping>();

            int[] leftPercentages = CalculateInputLevelPercentages(Side.Left);
            int[] rightPercentages = CalculateInputLevelPercentages(Side.Right);

            for (int i = 0; i < this._FirmwareInputLevelMappings.Length; i++)
            {
                this.AverageInputLevels.Add(
                    new DataLoggingMeasuredValueMapping(this._FirmwareInputLevelMappings[i].Label,
                        (double?)DataLogHelper.GetPercentValue(leftPercentages, i),
                        (double?)DataLogHelper.GetPercentValue(rightPercentages, i),
                        this._transmitterAwarePercentMeasurementFormatter));
            }
        }

        private int[] CalculateInputLevelPercentages(Side side)
        {
            // Combines the firmware levels of each bucket into one whole-number percentage.
            IFittingInstrument fi = this.GetInstrument(side);
            IDataLogServicePreset preset = this.GetDataLogMemory(fi);
            if (preset == null)
            {
                // An empty array marks a side without a logged preset for the current memory.
                return new int[0];
            }

            var percentages = new int[this._FirmwareInputLevelMappings.Length];
            int sumOfUnroundedPercentages = 0;
            for (int i = 0; i < this._FirmwareInputLevelMappings.Length; i++)
            {
                percentages[i] = 0;
                foreach (FirmwareInputLevel il in this._FirmwareInputLevelMappings[i].CombinedLevels)
                {
                    // Each firmware level is rounded separately before summing. For example, two
                    // levels at 0.125 become 12.5 and 12.5, which round away from zero to 13 + 13
                    // = 26, where rounding their sum would give 25.
                    percentages[i] += Convert.ToInt32(Math.Round(preset.UsagePercentagePerFirmwareInputLevel[il] * 100, MidpointRounding.AwayFromZero));
                }
                sumOfUnroundedPercentages += percentages[i];
            }

            // A zero sum means nothing was measured and is left alone. Other sums off 100 are
            // corrected by DataLogHelper's routine, not by this class's CorrectPercentageRounding.
            if (sumOfUnroundedPercentages != 100 && sumOfUnroundedPercentages != 0)
            {
                DataLogHelper.CorrectPercentageRounding(percentages);
            }

            return percentages;
        }

        private FormattedMeasurement CreateSingleSideAverageDailyUsage(Side side)
        {
            IFittingInstrument fi = this.GetInstrument(side);
            IBasicDataLogService dataLogService;
            if (!this.TryGetDataLogService(fi, out dataLogService))
            {
                return null;
            }

            // Uses total hours, so 90 minutes becomes 1.5, formatted by the helper with one
            // decimal.
            double averageDailyUsageHours = dataLogService.AverageDailyUsage.TotalHours;
            string formattedMeasurement = DataLogHelper.GetFormattedDataLogString(dataLogService, averageDailyUsageHours, 1);
            return new FormattedMeasurement(averageDailyUsageHours, formattedMeasurement);
        }

        private FormattedMeasurement CreateSingleSideAverageDailyStreamingUsage(Side side)
        {
            IFittingInstrument fi = this.GetInstrument(side);
            IBasicDataLogService dataLogService;
            if (!this.TryGetDataLogService(fi, out dataLogService))
            {
                return null;
            }

            // Streaming figures need the streaming-capable service interface; any other service
            // gives null.
            if (!(dataLogService is IStreamingDataLogService streamingDataLogService))
            {
                return null;
            }

            // The device must also have one-way or two-way communication; otherwise the side shows
            // nothing.
            if (!IsAverageTimeStreamingSupported(fi.MarketedHearingAidController.HearingAidController.VirtualHearingAid))
            {
                return null;
            }

            return GetFormattedMeasurementForAverageDailyStreamingUsage(dataLogService, streamingDataLogService.AverageDailyStreamingUsage);
        }

        internal static FormattedMeasurement GetFormattedMeasurementForAverageDailyStreamingUsage(IBasicDataLogService basicDataLogService, TimeSpan averageDailyStreamingUsage, bool appendUnitsLabel = false)
        {
            // Hours is the hour component of the TimeSpan, while TotalHours is the full span.
            // Values of one hour or more show whole hours, so 2.4 hours shows 2.
            if (averageDailyStreamingUsage.Hours >= 1)
            {
                //TimeSpan.Hours casts to an int.  This does a floor or truncate, so for 2.4 hours, it will become 2 hours.
                string formattedMeasurement = DataLogHelper.GetFormattedDataLogString(basicDataLogService, averageDailyStreamingUsage.Hours, digitsAfterDecimal: 0, appendUnitsLabel: appendUnitsLabel);
                return new FormattedMeasurement(averageDailyStreamingUsage.Hours, formattedMeasurement);
            }
            else if (averageDailyStreamingUsage.TotalHours >= 0.5)
            {
                return new FormattedMeasurement(averageDailyStreamingUsage.TotalHours, "1");
            }
            else if (averageDailyStreamingUsage.TotalHours >= 0.05)
            {
                return new FormattedMeasurement(averageDailyStreamingUsage.TotalHours, UITranslator.GetString(ProFitStringKeys.DataLogging_LessThanOnePercent));
            }
            else
            {
                // Below 0.05 hours the Hours component is 0, so the helper formats 0.
                string formattedMeasurement = DataLogHelper.GetFormattedDataLogString(basicDataLogService, averageDailyStreamingUsage.Hours, digitsAfterDecimal: 0, appendUnitsLabel: appendUnitsLabel);
                return new FormattedMeasurement(averageDailyStreamingUsage.Hours, formattedMeasurement);
            }
        }

        private static string GetFormattedHours(double hours, int digitsAfterDecimal = 1, bool appendUnitsLabel = false)
        {
            // Math.Round with decimals rounds halves to even. For example, 1.25 with one decimal
            // gives 1.2.
            double roundedHours = Math.Round(hours, digitsAfterDecimal);
            if (appendUnitsLabel)
            {
                // The singular text is chosen when the integer part of the rounded value is 1. For
                // example, 1.4 is singular, while 2.0 and 0.4 are plural.
                if ((int)roundedHours == 1)
                {
                    return string.Format(CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringKeys.DataLogging_AverageDailyHearingAidUsage_Unit_HourSingular),
                        roundedHours.ToString(CultureInfo.CurrentCulture));
                }
                else
                {

                    return string.Format(CultureInfo.CurrentCulture,
                        UITranslator.GetString(ProFitStringKeys.DataLogging_AverageDailyHearingAidUsage_Unit_HourPlural),
                        roundedHours.ToString(CultureInfo.CurrentCulture));
                }
            }
            else
            {
                return roundedHours.ToString(CultureInfo.CurrentCulture);
            }
        }

        private FormattedMeasurement CreateSingleSideAverageFullBatteryLife(Side side)
        {
            var fi = this.GetInstrument(side);
            IBasicDataLogService dataLogService;
            if (!this.TryGetDataLogService(fi, out dataLogService))
            {
                return null;
            }

            // Average over every logged battery.
            return GetFormattedMeasurementForBatteryLife(dataLogService, dataLogService.TimePerBatteryComplete);
        }

        private FormattedMeasurement CreateSingleSideAverageLast4BatteryLife(Side side)
        {
            var fi = this.GetInstrument(side);
            IBasicDataLogService dataLogService;
            if (!this.TryGetDataLogService(fi, out dataLogService))
            {
                return null;
            }

            // Average over the most recently logged batteries.
            return GetFormattedMeasurementForBatteryLife(dataLogService, dataLogService.TimePerBatteryRecent);
        }

        internal static FormattedMeasurement GetFormattedMeasurementForBatteryLife(
            IBasicDataLogService dataLogService,
            TimeSpan batteryLife,
            bool appendUnitsLabel = false,
            ProFitStringKeys unknownStringKey = ProFitStringKeys.DataLogging_BatteryLifeUnknown)
        {
            double unformattedHours = batteryLife.TotalHours;

            // The unknown text is shown when exactly zero hours were logged or fewer than 4
            // battery changes are counted. For example, 3 changes with 120 hours still shows
            // unknown.
            if (unformattedHours.CompareTo(0.0) == 0 || dataLogService.BatteryChangeCount < 4)
            {
                return new FormattedMeasurement(unformattedHours, UITranslator.GetString(unknownStringKey));
            }

            // Otherwise the hours are formatted with one decimal. The raw hours stay as the
            // measurement in both branches.
            string formattedMeasurement = DataLogHelper.GetFormattedDataLogString(dataLogService, unformattedHours, 1, appendUnitsLabel);

            return new FormattedMeasurement(unformattedHours, formattedMeasurement);
        }

        private UserVolumeData CreateSingleSideVolumeControlData(Side side)
        {
            var fi = this.GetInstrument(side);

            // No logged preset for the current memory gives null, and the mapping shows nothing
            // for that side.
            var preset = this.GetDataLogMemory(fi);
            if (preset != null)
            {
                var userVolumeData = new UserVolumeData(fi);
                userVolumeData.Refresh(preset);

                return userVolumeData;
            }

            return null;
        }

        private UserStimulusData CreateSingleSideStimulusData(Side side)
        {
            var fi = this.GetInstrument(side);
            // Stimulus data needs tinnitus support and a logged preset that implements the
            // tinnitus preset interface; otherwise null.
            if (fi.TinnitusManager.IsTinnitusSupported)
            {
                var preset = this.GetDataLogMemory(fi) as ITinnitusDataLogServicePreset;
                if (preset != null)
                {
                    var userStimulusData = new UserStimulusData(fi);
                    userStimulusData.Refresh(preset);

                    return userStimulusData;
                }
            }

            return null;
        }

        internal static IList<IFeatureEnvironmentMapping> CreateFeatureEnvironmentMappings(IFittingInstrument fittingInstrument)
        {
            // Builds seven mappings in display order. Each pairs an environment type and a name
            // key with accessors that return the adjustment backing that feature in a given
            // memory. The list position later becomes the index given to each feature's percent
            // mapping.
            IList<IFeatureEnvironmentMapping> featureEnvironmentMapping = new List<IFeatureEnvironmentMapping>();

            featureEnvironmentMapping.Add(new FeatureEnvironmentMapping<int>(
                    new Func<IVirtualHearingAid, int, IAdjustment<int>>[]
                    {
                        (vha, index) =>
                        {
                            return vha?.GetComponent<IMecoFeature>()?.FeaturePresets[index]?.Expansion;
                        }
                    },
                    DataLoggingEnvironmentType.Quiet, ProFitStringKeys.DataLogging_Feature_Quiet));

            // Miscellaneous has no accessor.
            featureEnvironmentMapping.Add(new FeatureEnvironmentMapping<int>(
                    null,
                    DataLoggingEnvironmentType.Miscellaneous, ProFitStringKeys.DataLogging_Feature_Normal));

            // One accessor shared by the noise-only and speech-in-noise mappings, so both read the
            // same gain reduction adjustment.
            Func<IVirtualHearingAid, int, IAdjustment<int>> speechInNoiseFuncToEvaluate = (vha, index) =>
            {
                return vha?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[index]?.SpeechInNoiseGainReductionLevel;
            };
            featureEnvironmentMapping.Add(new FeatureEnvironmentMapping<int>(
                new Func<IVirtualHearingAid, int, IAdjustment<int>>[]
                {
                    speechInNoiseFuncToEvaluate
                },
                DataLoggingEnvironmentType.NoiseOnly, ProFitStringKeys.DataLogging_Feature_Noise));

            featureEnvironmentMapping.Add(new FeatureEnvironmentMapping<int>(
                    new Func<IVirtualHearingAid, int, IAdjustment<int>>[]
                    {
                        speechInNoiseFuncToEvaluate

                    },
                    DataLoggingEnvironmentType.SpeechInNoise, ProFitStringKeys.DataLogging_Feature_SpeechInNoise));

            featureEnvironmentMapping.Add(new FeatureEnvironmentMapping<int>(
                new Func<IVirtualHearingAid, int, IAdjustment<int>>[]
                {
                    (vha, index) =>
                    {
                        return vha?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[index]?.MachineGainReductionLevel;
                    }
                },
                DataLoggingEnvironmentType.MachineNoise, ProFitStringKeys.DataLogging_Feature_MachineNoise));
            featureEnvironmentMapping.Add(new FeatureEnvironmentMapping<int>(
                new Func<IVirtualHearingAid, int, IAdjustment<int>>[]
                {
                    (vha, index) =>
                    {
                        return vha?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[index]?.MusicGainAdaptationStrength;
                    }
                },
                DataLoggingEnvironmentType.Music, ProFitStringKeys.DataLogging_Feature_Music));
            featureEnvironmentMapping.Add(new FeatureEnvironmentMapping<int>(
                new Func<IVirtualHearingAid, int, IAdjustment<int>>[]
                {
                    (vha, index) =>
                    {
                        return vha?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[index]?.WindGainReductionLevel;
                    }
                },
                DataLoggingEnvironmentType.WindNoise, ProFitStringKeys.DataLogging_Feature_WindNoise));

            return featureEnvironmentMapping;
        }

        private void CreateAndAddDataLoggingFeatures()
        {
            // First, cleanup handlers
            if (this.DataLoggingFeatures != null)
            {
                // Old features are unhooked first so they no longer change selection or trigger
                // gain refreshes.
                foreach (DataLoggingFeature oldFeature in this.DataLoggingFeatures)
                {
                    oldFeature.PropertyChanged -= this.Feature_PropertyChanged;
                }
            }

            // Captured before the list is replaced, because SelectedFeature reads the list.
            DataLoggingFeature previouslySelectedFeature = this.SelectedFeature;

            //Next, creation of the new list
            this.DataLoggingFeatures = new List<DataLoggingFeature>();

            SideHelper sideHelper = new SideHelper(this.CurrentSide);
            // Binaural or right-only uses the right instrument; a left-only view uses the left
            // one.
            IFittingInstrument fittingInstrument = sideHelper.IsSideIncluded(FittingSide.Right) ? this.GetInstrument(Side.Right) : this.GetInstrument(Side.Left);
            this._featureEnvironmentMappings = DataLoggingViewModel.CreateFeatureEnvironmentMappings(fittingInstrument);
            // Must follow the mapping rebuild above, because CreateEnvironmentPercentages iterates
            // _featureEnvironmentMappings.
            EnvironmentPercentages leftEnvPercentages = this.CreateEnvironmentPercentages(Side.Left);
            EnvironmentPercentages rightEnvPercentages = this.CreateEnvironmentPercentages(Side.Right);

            for (int j = 0; j < this._featureEnvironmentMappings.Count(); j++)
            {
                IFeatureEnvironmentMapping featureEnvironmentMap = this._featureEnvironmentMappings[j];
                DataLoggingEnvironmentType environmentType = featureEnvironmentMap.GetEnvironmentTypeToUse(fittingInstrument);
                // Only features supported in the current memory are added. The index j is the
                // mapping's position, so the indices of added features can have gaps.
                if(featureEnvironmentMap.IsSupported(fittingInstrument, CurrentPresetIndex))
                {
                    DataLoggingFeature feature = new DataLoggingFeature(environmentType,
                        featureEnvironmentMap.GetName(fittingInstrument),
                         new IndexedDataLoggingMeasuredValueMapping(
                            featureEnvironmentMap.GetName(fittingInstrument), j, j,
                            leftEnvPercentages.GetPercentage(environmentType),
                            rightEnvPercentages.GetPercentage(environmentType),
                            this._percentMeasurementFormatter));

                    this.DataLoggingFeatures.Add(feature);
                }
            }

            //Now attach new handlers
            foreach (DataLoggingFeature feature in this.DataLoggingFeatures)
            {
                // Handlers are attached before selection, so setting IsSelected below runs
                // Feature_PropertyChanged and its gain and message refreshes.
                feature.PropertyChanged += this.Feature_PropertyChanged;
            }

            //Now pick a new Selected Feature
            if (previouslySelectedFeature != null)
            {
                // The previous selection is restored by environment type, since the feature
                // objects are new.
                DataLoggingFeature toSelect = this.DataLoggingFeatures.FirstOrDefault(f => f.EnvironmentType == previouslySelectedFeature.EnvironmentType);
                if (toSelect != null)
                {
                    toSelect.IsSelected = true;
                }
            }

            if (this.SelectedFeature == null)
            {
                // Falls back to the first feature in mapping order; First throws if no feature was
                // added.
                this.DataLoggingFeatures.First().IsSelected = true;
            }

            // The list and every property derived from it are re-announced because the list
            // instance changed.
            OnPropertyChanged(nameof(DataLoggingFeatures));
            OnPropertyChanged(nameof(SummingDataLoggingFeatures));
            OnPropertyChanged(nameof(WindDataLoggingFeatures));
            OnPropertyChanged(nameof(WindDataLoggingFeature));
            OnPropertyChanged(nameof(SelectedFeature));
        }

        private EnvironmentPercentages CreateEnvironmentPercentages(Side side)
        {
            IFittingInstrument fi = this.GetInstrument(side);
            return CreateEnvironmentPercentages(fi);
        }

        private EnvironmentPercentages CreateEnvironmentPercentages(IFittingInstrument fittingInstrument)
        {
            // Built for the current memory. Wind noise and unsupported features are false, and a
            // missing hearing aid leaves the map empty. Add throws if two mappings resolve to the
            // same type.
            IDictionary<DataLoggingEnvironmentType, bool> supportedFeatures = new Dictionary<DataLoggingEnvironmentType, bool>();

            if (fittingInstrument.VirtualHearingAid != null)
            {
                foreach (IFeatureEnvironmentMapping feature in this._featureEnvironmentMappings)
                {
                    DataLoggingEnvironmentType type = feature.GetEnvironmentTypeToUse(fittingInstrument);
                    bool isSupported = !SummingExcludedEnvironments.Contains(type) && feature.IsSupported(fittingInstrument, CurrentPresetIndex);
                    supportedFeatures.Add(type, isSupported);
                }
            }

            // The preset may be null when the side has no logged data for the current memory.
            return new EnvironmentPercentages(this.GetDataLogMemory(fittingInstrument), supportedFeatures);
        }

        /// <summary>
        /// Called when a feature in the left navigation panel is selected.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void Feature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var feature = sender as DataLoggingFeature;
            // Acts like a radio group: selecting one feature clears the others. Those clears
            // re-enter this handler with IsSelected false and do nothing.
            if (e.PropertyName == "IsSelected" && feature.IsSelected)
            {
                foreach (DataLoggingFeature f in this.DataLoggingFeatures)
                {
                    if (f != feature)
                    {
                        f.IsSelected = false;
                    }
                }

                OnPropertyChanged(nameof(SelectedFeature));

                // Channel data is reloaded only for a feature with gain adaptation; the message
                // below is updated in every case.
                if (feature.SupportsGainAdaptation)
                {
                    RefreshGainAdaptationPerChannel();
                }

                RefreshNoGainAdaptationMessage();
            }
        }

        private IReadOnlyList<IProductChannel> GetUsableChannels()
        {
            //Use the channel list of the included side with the most channels
            IReadOnlyList<IProductChannel> channels = null;
            // Picks the included side with more channels. For example, left 12 and right 16 gives
            // the right side's list, and a tie keeps the first side visited.
            foreach (Side side in new SideHelper(this.CurrentSide).SingleDormerex2SideIterator)
            {
                IVirtualHearingAid vha = this.GetInstrument(side).VirtualHearingAid;
                if (channels == null || channels.Count < vha.ChannelConfiguration.MecoProductChannels.Count)
                {
                    channels = vha.ChannelConfiguration.MecoProductChannels;
                }
            }

            return channels;
        }

        private void CreateAndAddGainAdaptationPerChannel()
        {
            //To prevent chart from rescaling, create space for all channels supported
            this.GainAdaptationPerChannel = new List<DataLoggingGainAdaptation>(_maxChannelCount);

            // Without a selected feature the list stays empty.
            if (this.SelectedFeature == null)
            {
                return;
            }

            GainAdaptation leftGainData = this.GetChannelData(Side.Left, this.SelectedFeature);
            GainAdaptation rightGainData = this.GetChannelData(Side.Right, this.SelectedFeature);

            IReadOnlyList<IProductChannel> channels = this.GetUsableChannels();

            // One entry per slot up to the widest device, labelled from "1". Slots past the chosen
            // device's channels get frequency 0.
            for (int i = 0; i < _maxChannelCount; i++)
            {
                this.GainAdaptationPerChannel.Add(new DataLoggingGainAdaptation((i + 1).ToString(CultureInfo.InvariantCulture),
                    i < channels.Count ? channels[i].ModelCenterFrequency : 0,
                    (double?)leftGainData.ChannelValues[i],
                    (double?)rightGainData.ChannelValues[i],
                    Math.Min(leftGainData.Minimum, rightGainData.Minimum),
                    Math.Max(leftGainData.Maximum, rightGainData.Maximum)));
            }
        }

        private void RefreshGainAdaptationPerChannel()
        {
            // Does nothing until the constructor has created the list, which guards the feature
            // selection made during construction.
            if (this.GainAdaptationPerChannel == null)
            {
                return;
            }

            GainAdaptation leftGainData = this.GetChannelData(Side.Left, this.SelectedFeature);
            GainAdaptation rightGainData = this.GetChannelData(Side.Right, this.SelectedFeature);

            IReadOnlyList<IProductChannel> channels = this.GetUsableChannels();

            for (int i = 0; i < _maxChannelCount; i++)
            {
                // Existing entries are updated in place so the chart keeps its objects; the
                // frequency is updated only for slots within the chosen channel list.
                DataLoggingGainAdaptation gainUIData = this.GainAdaptationPerChannel[i];
                gainUIData.RefreshMeasurements((double?)leftGainData.ChannelValues[i], (double?)rightGainData.ChannelValues[i]);
                if (i < channels.Count)
                {
                    gainUIData.Frequency = channels[i].ModelCenterFrequency;
                }

                gainUIData.Minimum = Math.Min(leftGainData.Minimum, rightGainData.Minimum);
                gainUIData.Maximum = Math.Min(leftGainData.Maximum, rightGainData.Maximum);
                gainUIData.RefreshBindings();
            }
        }

        private GainAdaptation GetChannelData(Side side, DataLoggingFeature feature)
        {
            var retVal = new GainAdaptation(_maxChannelCount);

            // An unsupported feature or a missing preset returns the default: bounds of 0 and
            // every slot null.
            if (!feature.SupportsGainAdaptation)
            {
                return retVal;
            }

            var instrument = this.GetInstrument(side);
            var preset = this.GetDataLogMemory(instrument);
            if (preset == null)
            {
                return retVal;
            }

            var service = instrument.DataLogSideManager.DataLogService;
            IReadOnlyList<double> data;
            // Each supported environment picks its scale floor and its per-channel data. Any other
            // type throws, so only these five may report gain adaptation support.
            switch (feature.EnvironmentType)
            {
                case DataLoggingEnvironmentType.MachineNoise:
                    {
                        retVal.Minimum = service.MaxEnvironmentGainAdaptationData.MachineNoise;
                        data = preset.MachineNoiseGainReductionPerChannel;
                        break;
                    }
                case DataLoggingEnvironmentType.WindNoise:
                    {
                        // The wind floor depends on whether the device supports the directionality
                        // feature.
                        retVal.Minimum = instrument.VirtualHearingAid.IsComponentSupported<IDirectionalityFeature>(false) ?
                            service.MaxEnvironmentGainAdaptationData.WindNoisePdiSupported : service.MaxEnvironmentGainAdaptationData.WindNoise;
                        data = preset.WindNoiseGainReductionPerChannel;
                        break;
                    }
                case DataLoggingEnvironmentType.SpeechInNoise:
                    {
                        retVal.Minimum = service.MaxEnvironmentGainAdaptationData.NoiseManagement;
                        data = preset.NoiseManagementGainReductionPerChannel;
                        break;
                    }
                case DataLoggingEnvironmentType.NoiseOnly:
                    {
                        retVal.Minimum = service.MaxEnvironmentGainAdaptationData.NoiseOnly;
                        data = preset.NoiseOnlyGainReductionPerChannel;
                        break;
                    }
                case DataLoggingEnvironmentType.Quiet:
                    {
                        retVal.Minimum = service.MaxEnvironmentGainAdaptationData.Quiet;
                        data = preset.QuietGainReductionPerChannel;
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Unsupported Environment Type: " + feature.EnvironmentType.ToString());
                    }
            }
            retVal.Maximum = 0;

            // When the feature shows zero percent on this side, every existing channel displays 0
            // instead of the logged data.
            int? minimumAdjustment = (feature.IsZeroPercent(side.ToFittingSide()) ? retVal.Maximum : (int?)null);
            for (int channel = 0; channel < _maxChannelCount; channel++)
            {
                // Slots beyond this device's channel data stay null.
                if (channel >= data.Count)
                {
                    retVal.ChannelValues[channel] = null;
                }
                else if (minimumAdjustment.HasValue)
                {
                    retVal.ChannelValues[channel] = minimumAdjustment.Value;
                }
                else
                {
                    //Reports log hearing aid adjustment for AutoAdjustment per channel with awayzero round, so mirror to make bubble consistent
                    retVal.ChannelValues[channel] = Convert.ToInt32(Math.Round(data[channel], MidpointRounding.AwayFromZero));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returned by GetDataLoggingSideDifferences and mapped to the message shown when content
        /// cannot be displayed.
        /// </summary>
        internal enum DataLoggingSideDifferences
        {
            None,
            DataSourcesDiffer,
            CircuitsDiffer,
            ScreenNotSupported
        }
    }
}
