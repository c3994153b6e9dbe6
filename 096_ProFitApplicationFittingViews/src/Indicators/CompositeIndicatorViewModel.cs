/*
 * Runs one fitting screen for a group of hearing-aid indicators. It combines per-indicator child
 * view models into a group enable switch, side summaries, labels and two kinds of demo command.
 * SetActive builds the command dictionaries first and the child view models after them, because
 * the children reuse those commands. It then subscribes to indicator, tone-generator and best-fit
 * events and creates the alert-tone context, and SetInactive undoes this. Indicator changes all
 * lead into RefreshAdjustmentViewModels, which recomputes the side summaries and raises
 * AvailabilityChanged. Push to test sends tone sequences to the instruments, while play through
 * speakers maps each active indicator to media files and plays them locally.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Undo;
using ProFit.RemoteProgramming;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Abstract base for indicator group screens. Subclasses customise it through the virtual
    /// hooks: RefreshPerformanceStringContext, DetermineIndicatorAccessGroupName,
    /// GetIndicatorSummaries, NeedToPlayAlertAfterIndicatorWarning, the subscribe/unsubscribe pair
    /// and both Execute methods.
    /// </summary>
    public abstract class CompositeIndicatorViewModel : AdjustmentFittingViewModel, IDisposable
    {
        /// <summary>
        /// The component model providing indicator core logic
        /// </summary>
        protected readonly CompositeIndicatorModel _model;
        /// <summary>
        /// The media player service used for triggering playback of audio assets
        /// </summary>
        private readonly IMediaPlayerService _mediaPlayerService;
        /// <summary>
        /// The Generators of Tone Sequences
        /// </summary>
        protected readonly IGenerateToneSequenceProvider _generateToneSequences;
        /// <summary>
        /// The list of IndividualIndicatorViewModel[]
        /// </summary>
        protected IEnumerable<IndividualIndicatorViewModel> _individualIndicators;
        /// <summary>
        /// ViewModel for the Composite Indicator enabled adjustment; this allows an indeterminate state for binaural/left/right.
        /// </summary>
        private BinauralNullableBooleanAdjustmentCompositeViewModel _enabledAdjustmentWithIndeterminateState;
        /// <summary>
        /// The indicator group associated with this CompositeIndicatorViewModel
        /// </summary>
        protected readonly IndicatorGroupId _indicatorGroupId;

        /// <summary>
        /// raise this event if the availability has changed
        /// </summary>
        public EventHandler AvailabilityChanged;

        /// <summary>
        /// Holds one push-to-test command per indicator attribute set. RefreshDemoPlayCommands
        /// rebuilds it, and RefreshIndividualIndicators indexes into it by key, so this dictionary
        /// must be filled first or that lookup throws KeyNotFoundException.
        /// </summary>
        protected readonly IDictionary<IndicatorAttributes, CommandWithName> PushToTestCommands = new Dictionary<IndicatorAttributes, CommandWithName>();
        /// <summary>
        /// Holds one local-playback command per indicator attribute set, with the same keys as
        /// PushToTestCommands and the same rebuild order.
        /// </summary>
        protected readonly IDictionary<IndicatorAttributes, CommandWithName> PlayThroughSpeakersCommands = new Dictionary<IndicatorAttributes, CommandWithName>();
        /// <summary>
        /// Set only by RefreshSideInfo. It holds the sides that have at least one indicator which
        /// exists (Enabled.Enabled), whether it is switched on or off.
        /// </summary>
        private FittingSide _availableSide;
        /// <summary>
        /// Set only by RefreshSideInfo. It holds the sides where an existing indicator is also
        /// switched on (Enabled.Position is true).
        /// </summary>
        private FittingSide _selectedSide;
        /// <summary>
        /// Set by RefreshSideInfo to the sides where an existing indicator may be changed by the
        /// user; T2Wake indicators never add a side here.
        /// </summary>
        private FittingSide _enableAdjustmentEnabledSide;
        private bool _isSelected;
        private SpeechAlertToneAdjustmentViewModel _alertAdjustmentContext;
        /// <summary>
        /// Static cache shared by every instance. It is filled on the first read of
        /// MediaFilesFolder and reused after that.
        /// </summary>
        private static string _mediaFilesFolder;
        /// <summary>
        /// Appended by the path builders only when the requested file name has no extension of its
        /// own.
        /// </summary>
        const string WavExt = ".mp3";

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeIndicatorViewModel" /> class.
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="context">Context</param>
        protected CompositeIndicatorViewModel(
            CompositeIndicatorModel model,
            IGenerateToneSequenceProvider generateToneSequenceProvider,
            IMediaPlayerService mediaPlayerService,
            IFittingViewModelContext context)
            : base(context)
        {
            // The model is stored without a null check, so every later _model call assumes a
            // non-null model.
            _model = model;
            _mediaPlayerService = mediaPlayerService;
            // The tone provider is wrapped in ThrowIfNull at construction, whereas the media
            // player service is stored as given.
            _generateToneSequences = generateToneSequenceProvider.ThrowIfNull(nameof(generateToneSequenceProvider));
            // The group id is derived once from the model's indicator event and is not recomputed
            // later.
            _indicatorGroupId = _model.IndicatorEvent.GetGroupId();
        }

        /// <summary>
        /// Activation order matters: commands are built, then the children that use them, then
        /// event subscriptions, then the alert context, and base activation runs last.
        /// </summary>
        protected override void SetActive()
        {
            // Update these commands in the event the number of indicators has changed during hardware integration of unsupported indicators
            RefreshDemoPlayCommands();
            // Must follow RefreshDemoPlayCommands, because each child view model is built from
            // PushToTestCommands[attributes] and PlayThroughSpeakersCommands[attributes].
            RefreshIndividualIndicators();
            // These tone-generator subscriptions let every push-to-test command re-evaluate
            // CanExecute when a sequence starts and when it finishes. SetInactive removes both
            // handlers.
            _generateToneSequences.ToneSequenceGenerator.FeatureCommandInitiated += ToneSequenceGenerator_FeatureCommandInitiated;
            _generateToneSequences.ToneSequenceGenerator.FeatureCommandCompleted += ToneSequenceGenerator_FeatureCommandCompleted;
            // Subscribes to each side yielded by GetSingleDormerex2SideIterator on the supported
            // sides, which can be wider than the currently selected side.
            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                var fittingInstrument = GetInstrument(side);
                var indicators = _model.GetIndicators(fittingInstrument.VirtualHearingAid, false);
                // A side with no indicators gets no indicator subscriptions and no
                // enabled-adjustment registration, but the best-fit handlers below are still
                // attached for that side.
                if (indicators.Count > 0)
                {
                    SubscribeToIndicatorEvents(indicators);
                    _model.AddEnabledAdjustment(fittingInstrument, indicators);
                }
                fittingInstrument.BestFitter.BestFitStarting += BestFitter_BestFitStarting;
                fittingInstrument.BestFitter.BestFitComplete += BestFitter_BestFitComplete;
            }

            // The child view models are switched active only after indicator events are wired, and
            // SetInactive switches them inactive again.
            foreach (var iivm in IndividualIndicators)
            {
                iivm.IsActive = true;
            }

            // Collects, per side, only the indicators that have a PreCueEnabled adjustment. The
            // speech alert tone view model works on this subset.
            var indicatorsWithSpeechAlertTone = new Pair<List<IIndicator>>();
            SupportedInstruments.ForEachSide((instrument, side) =>
            {
                indicatorsWithSpeechAlertTone[side] = _model.GetIndicators(instrument.VirtualHearingAid, false).Where(x => x.PreCueEnabled != null).ToList();
            });
            // A fresh context is created on every activation and disposed and cleared in
            // SetInactive. RefreshAdjustmentViewModels dereferences it, so it is null between
            // deactivation and the next activation.
            AlertAdjustmentContext = new SpeechAlertToneAdjustmentViewModel(ViewModelContext.EventTransactionManager, indicatorsWithSpeechAlertTone, this, _model.GetIsTelephoneRelated());
            base.SetActive();
        }

        protected override void SetInactive()
        {
            // Base deactivation runs first here, the reverse of SetActive, where base activation
            // runs last.
            base.SetInactive();
            foreach (var iivm in IndividualIndicators)
            {
                iivm.IsActive = false;
            }
            _generateToneSequences.ToneSequenceGenerator.FeatureCommandInitiated -= ToneSequenceGenerator_FeatureCommandInitiated;
            _generateToneSequences.ToneSequenceGenerator.FeatureCommandCompleted -= ToneSequenceGenerator_FeatureCommandCompleted;
            // Mirrors the SetActive loop over the same sides, detaching every indicator handler
            // and both best-fit handlers.
            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                var fittingInstrument = GetInstrument(side);
                var indicators = _model.GetIndicators(fittingInstrument.VirtualHearingAid, false);
                foreach (var indicator in indicators)
                {
                    UnsubscribeFromIndicatorEvents(indicator);
                }
                fittingInstrument.BestFitter.BestFitStarting -= BestFitter_BestFitStarting;
                fittingInstrument.BestFitter.BestFitComplete -= BestFitter_BestFitComplete;
            }
            // Disposed before being nulled. After this, a refresh triggered before the next
            // SetActive would dereference null in RefreshAdjustmentViewModels.
            AlertAdjustmentContext.Dispose();
            AlertAdjustmentContext = null;
            // Drops the enabled adjustments that SetActive registered with the model per side, so
            // a later activation starts from an empty set.
            _model.ClearEnabledAdjustments();
        }

        /// <summary>
        /// Wires three handlers per indicator: enable position, enable availability, and indicator
        /// style. All of them run the same light refresh.
        /// </summary>
        protected virtual void SubscribeToIndicatorEvents(IList<IIndicator> indicators)
        {
            indicators.ForEach(indicator => indicator.Enabled.PositionChanged += IndicatorEnable_PositionChanged);
            indicators.ForEach(indicator => indicator.Enabled.EnabledChanged += IndicatorEnable_EnabledChanged);
            indicators.ForEach(indicator => indicator.IndicatorStyle.PositionChanged += IndicatorStyle_PositionChanged);
        }

        /// <summary>
        /// Must remove exactly the handlers that SubscribeToIndicatorEvents adds. Overrides of one
        /// should be kept in step with the other.
        /// </summary>
        protected virtual void UnsubscribeFromIndicatorEvents(IIndicator indicator)
        {
            indicator.Enabled.PositionChanged -= IndicatorEnable_PositionChanged;
            indicator.Enabled.EnabledChanged -= IndicatorEnable_EnabledChanged;
            indicator.IndicatorStyle.PositionChanged -= IndicatorStyle_PositionChanged;
        }

        /// <summary>
        /// Uses the light refresh (false), which keeps the existing group enable view model and
        /// recomputes only side info, labels and command state, then notifies availability
        /// listeners.
        /// </summary>
        private void IndicatorEnable_PositionChanged(object sender, EventArgs e)
        {
            RefreshAdjustmentViewModels(false);
            AvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void IndicatorEnable_EnabledChanged(object sender, EventArgs e)
        {
            RefreshAdjustmentViewModels(false);
            AvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        private void IndicatorStyle_PositionChanged(object sender, EventArgs e)
        {
            RefreshAdjustmentViewModels(false);
            AvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// While a best fit runs, every indicator handler is detached so that the many adjustment
        /// changes do not each trigger a refresh. BestFitComplete reattaches them and runs one full
        /// refresh.
        /// </summary>
        private void BestFitter_BestFitStarting(object sender, EventArgs e)
        {
            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                foreach (IndicatorAttributes attributes in _model.IndicatorAttributes)
                {
                    // GetIndicator returns null when the instrument lacks the indicators feature
                    // or the event is missing, so those attribute sets are skipped.
                    IIndicator indicator = GetIndicator(attributes, side);
                    if (indicator != null)
                    {
                        UnsubscribeFromIndicatorEvents(indicator);
                    }
                }
            }
        }

        private void BestFitter_BestFitComplete(object sender, EventArgs e)
        {
            foreach (var singleSide in SupportedSide.GetSingleDormerex2SideIterator())
            {
                // Rebuilds the indicator list from the attribute sets and drops nulls, matching
                // what BestFitStarting detached.
                var indicators = _model.IndicatorAttributes.Select(x => GetIndicator(x, singleSide)).Where(x => x != null).ToList();
                SubscribeToIndicatorEvents(indicators);

            }
            // Runs the full refresh, including the base one and the group enable view model,
            // because a best fit can change every indicator.
            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// The full refresh: base adjustments first, then this class's refresh with the group
        /// enable view model rebuilt.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();
            RefreshAdjustmentViewModels(true);
        }

        /// <summary>
        /// refreshEnableAdj picks between a full rebuild of the group enable view model (true) and
        /// a lighter pass (false) that only recomputes derived state. The indicator event handlers
        /// use the lighter pass.
        /// </summary>
        protected virtual void RefreshAdjustmentViewModels(bool refreshEnableAdj)
        {
            if (refreshEnableAdj)
            {
                var factory = new NullableBooleanAdjustmentViewModelFactory();
                // The base helper rebuilds the view model from the factory, and per instrument it
                // calls GetEnabledAdjustmentWithIndeterminateState to supply the adjustment, undo
                // text and session-note details.
                EnabledAdjustmentWithIndeterminateState = RefreshAdjustmentViewModel(EnabledAdjustmentWithIndeterminateState, factory, GetEnabledAdjustmentWithIndeterminateState, true);
            }
            // Side info is recomputed before the property notifications, so bindings read the
            // updated sides.
            RefreshSideInfo();
            RefreshPerformanceStringContext();
            OnPropertyChanged(nameof(AnyIndicatorIsSpeech));
            OnPropertyChanged(nameof(AnyIndicatorIsTone));
            OnPropertyChanged(nameof(ToneLabel));
            OnPropertyChanged(nameof(SpeechLabel));
            // Re-evaluating CanExecute makes each command's CanExecute run RefreshSideInfo again
            // and query the tone generator.
            PushToTestCommands.ForEach(kvp => kvp.Value.Command.FireCanExecuteChanged());
            PlayThroughSpeakersCommands.ForEach(kvp => kvp.Value.Command.FireCanExecuteChanged());
            // Requires AlertAdjustmentContext to be non-null, which holds only between SetActive
            // and SetInactive.
            AlertAdjustmentContext.RefreshContext();
        }

        /// <summary>
        /// Empty hook that subclasses override to refresh their own performance text as part of
        /// every adjustment refresh.
        /// </summary>
        protected virtual void RefreshPerformanceStringContext()
        {
        }

        /// <summary>
        /// Derive & set the datainformation needed.
        /// </summary>
        protected void RefreshSideInfo()
        {
            // Three accumulators collect sides independently. For example, if left has an existing
            // indicator that is switched on and right has one that is switched off, availability
            // covers both sides, selection covers left only, and the enable-adjustment side covers
            // both unless the indicators are T2Wake.
            var availableSide = new SideHelper();
            var selectedSide = new SideHelper();
            var enableAdjEnabledSide = new SideHelper();
            // Unlike SetActive, this uses CurrentSide, so the summaries reflect only the side
            // currently shown.
            foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                var instrument = GetInstrument(side);
                // Passing true here includes more indicators than the false call used for
                // subscriptions.
                foreach (var indicator in _model.GetIndicators(instrument.VirtualHearingAid, true))
                {
                    if (indicator.Enabled.Enabled)
                    {
                        if (indicator.Enabled.Enabled)
                        {
                            // CanChangeIndicator is false only for T2Wake, so a T2Wake-only side
                            // never enables the group switch.
                            if (CanChangeIndicator(indicator, side))
                            {
                                enableAdjEnabledSide.Add(side);
                            }

                            if (indicator.Enabled.Position)
                            {
                                selectedSide.Add(side);
                            }
                        }

                        // A side counts as available for any indicator that exists there, whether
                        // it is switched on or off.
                        availableSide.Add(side);
                    }
                }
            }
            // Assigning AvailableSide raises AvailabilityChanged only when the value actually
            // changes.
            AvailableSide = availableSide.Side;
            EnableAdjustmentEnabledSide = enableAdjEnabledSide.Side;
            SelectedSide = selectedSide.Side;
        }

        /// <summary>
        /// Empty extension points for subclasses, paired around a presentation-level context
        /// refresh.
        /// </summary>
        protected virtual void BeforeRefreshPresentationLevelAdjustmentContext() { }
        protected virtual void AfterRefreshPresentationLevelAdjustmentContext() { }

        /// <summary>
        /// Gets a value indicating whether or not to show the individual indicator enabled adjustment
        /// </summary>
        public virtual bool ShowEnabledCheckboxesOnIndividualItems
        {
            // True only for the tinnitus, balance and accessory-stream indicator groups.
            // Subclasses may override.
            get { return IndicatorEvent.IsTinnitusIndicator || IndicatorEvent.IsBalanceIndicator || IndicatorEvent.IsAccessoryStreamIndicator; }
        }

        /// <summary>
        /// Gets the indicator event label for the group type
        /// </summary>
        public string Label => _model.Label;
        /// <summary>
        /// Gets the indicator event label for the group type without the oz, ba, td at the beginning
        /// </summary>
        public string NormalizedLabel => _model.NormalizedLabel;
        /// <summary>
        /// Gets the label for the Tone only _model.Label is expected
        /// </summary>
        public string ToneLabel => BuildLabelForIndicatorStyleCategory(IndicatorStyleCategory.Tone);

        /// <summary>
        /// Gets the label for the Speech only _model.Label is expected
        /// </summary>
        public string SpeechLabel => BuildLabelForIndicatorStyleCategory(IndicatorStyleCategory.Speech);

        /// <summary>
        /// Gets the volume control indicator information and enabled indicators only with a list sperator between the values
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public string BuildLabelForIndicatorStyleCategory(IndicatorStyleCategory category)
        {
            // Uses the current culture's list separator plus a space. With "," this gives "Label:
            // A, B".
            string listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
            var volumeControlIndicatorInformation = new StringBuilder(Label);

            // A suffix is added only when the indicators enabled for the current side are not all
            // of this category. If none are enabled, All returns true and the plain label is
            // returned. For example, with one tone and one speech indicator enabled, ToneLabel
            // becomes "Label: " followed by the tone indicators' short strings.
            if (!IndividualIndicators.Where(x => x.IsIndicatorEnabledForCurrentSide).All(x => x.IndicatorType.Category == category))
            {
                // This filter uses EnabledAdjustment.IsEnabled rather than the per-side flag used
                // above, and it drops blank short strings so the list has no empty entries.
                IEnumerable<IndividualIndicatorViewModel> indicatorList = IndividualIndicators.Where(x => x.IndicatorType.Category == category && x.EnabledAdjustment.IsEnabled);
                volumeControlIndicatorInformation.Append(": ");
                volumeControlIndicatorInformation.Append(string.Join(listSeparator, indicatorList.Select(x => x.ShortDisplayString).Where(x => !string.IsNullOrWhiteSpace(x))));
            }

            return volumeControlIndicatorInformation.ToString();
        }

        /// <summary>
        /// Gets the indicator group id
        /// </summary>
        public IndicatorGroup IndicatorGroup => _model.IndicatorGroup;

        /// <summary>
        /// Gets or sets the IndividualIndicatorViewModel
        /// </summary>
        public IEnumerable<IndividualIndicatorViewModel> IndividualIndicators
        {
            get { return _individualIndicators; }
            private set
            {
                // Raises a change notification only when the reference differs, so a rebuilt list
                // notifies the view.
                SetProperty(ref _individualIndicators, value, nameof(IndividualIndicators));
            }
        }

        /// <summary>
        /// Gets EnabledAdjustment with the indeterminate state using state all, left, right for the TurnOn/TurnOff of the indicators 
        /// </summary>
        public BinauralNullableBooleanAdjustmentCompositeViewModel EnabledAdjustmentWithIndeterminateState
        {
            get { return _enabledAdjustmentWithIndeterminateState; }
            protected set
            {
                SetProperty(ref _enabledAdjustmentWithIndeterminateState, value, nameof(EnabledAdjustmentWithIndeterminateState));
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not any indicator is tone
        /// </summary>
        public bool AnyIndicatorIsTone => IsIndicatorStyleAvailable(IndicatorStyleCategory.Tone);

        /// <summary>
        /// Gets a value indicating whether or not any indicator is speech
        /// </summary>
        public bool AnyIndicatorIsSpeech => IsIndicatorStyleAvailable(IndicatorStyleCategory.Speech);

        /// <summary>
        /// Determines whether or not any indicator of the specified style category is available
        /// </summary>
        /// <param name="styleCategory">Style Category</param>
        /// <returns>true if any indicator of the specified style category is available; otherwise false.</returns>
        protected virtual bool IsIndicatorStyleAvailable(IndicatorStyleCategory styleCategory)
        {
            // An indicator counts only if it has a type of this category, is enabled on at least
            // one ear, has an enabled adjustment, and has its adjustment selected on some current
            // side. The final result also needs the indicator to exist on CurrentSide.
            return IndividualIndicators.Any(indicator =>
            {
                if (indicator.IndicatorType != null
                    && indicator.IndicatorType.Category == styleCategory
                    && (indicator.IsRightEnabled || indicator.IsLeftEnabled)
                    && indicator.EnabledAdjustment.IsEnabled
                    && CurrentSide.GetSingleSideIterator().Any(side => indicator.EnabledAdjustment.GetAdjustment(side)?.IsSelected == true))
                {
                    return indicator.ExistsOnSide(CurrentSide);
                }
                return false;
            });
        }

        /// <summary>
        /// Gets a value indicating whether or not any indicator has a tone style stimulus option
        /// </summary>
        public bool AnyIndicatorHasToneStimulusOption => IndividualIndicators.Any(i => i.IndicatorHasToneStimulusOptions);

        /// <summary>
        /// Gets a value indicating whether or not any indicator has a speech style stimulus option
        /// </summary>
        public bool AnyIndicatorHasSpeechStimulusOption => IndividualIndicators.Any(i => i.IndicatorHasSpeechStimulusOptions);

        /// <summary>
        /// Determines whether or not any indicator of the specified style category actually enabled 
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public bool AreUnderlyingIndicatorsTrulyEnabledForIndicatorStyleCategory(IndicatorStyleCategory category)
        {
            // Unlike IsIndicatorStyleAvailable, this ignores the selected state and uses only the
            // per-side enabled flag. It assumes every child has a non-null IndicatorType.
            return IndividualIndicators.Where(x => x.IndicatorType.Category == category).Any(x => x.IsIndicatorEnabledForCurrentSide);
        }

        #region Method overrides

        /// <summary>
        /// Gets AvailableSide
        /// </summary>
        public FittingSide AvailableSide
        {
            get { return _availableSide; }
            private set
            {
                // Availability listeners are told only when the computed side set changes, not on
                // every RefreshSideInfo call.
                if (SetProperty(ref _availableSide, value, nameof(AvailableSide)))
                {
                    AvailabilityChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets SelectedSide (is the indicator selected for the side)
        /// </summary>
        public FittingSide SelectedSide
        {
            get { return _selectedSide; }
            private set
            {
                SetProperty(ref _selectedSide, value, nameof(SelectedSide));
            }
        }

        /// <summary>
        /// Gets the side the bilateral enable adj should show
        /// </summary>
        public FittingSide EnableAdjustmentEnabledSide
        {
            get { return _enableAdjustmentEnabledSide; }
            protected set
            {
                SetProperty(ref _enableAdjustmentEnabledSide, value, nameof(EnableAdjustmentEnabledSide));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the indicator adjustments are currently selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, nameof(IsSelected)); }
        }

        #endregion

        /// <summary>
        /// Get the underlying model object.
        /// </summary>
        public IndicatorEvent IndicatorEvent
        {
            get { return _model.IndicatorEvent; }
        }

        /// <summary>
        /// Alert Tone Adjustment Context
        /// </summary>
        public SpeechAlertToneAdjustmentViewModel AlertAdjustmentContext
        {
            get { return _alertAdjustmentContext; }
            private set { SetProperty(ref _alertAdjustmentContext, value, nameof(AlertAdjustmentContext)); }
        }

        /// <summary>
        /// Set from outside this class. When false, every play-through-speakers command reports
        /// that it cannot execute.
        /// </summary>
        public bool IsSoundCardAvailable { get; set; }

        #region RefreshMethods

        protected virtual void RefreshDemoPlayCommands()
        {
            // Clearing and rebuilding replaces every command instance, so the children must be
            // rebuilt afterwards to pick up the new commands, as SetActive does.
            PushToTestCommands.Clear();
            foreach (var attributes in _model.IndicatorAttributes)
            {
                // The foreach variable is fresh per iteration, so each command's execute and
                // can-execute delegates keep their own attributes rather than the last one in the
                // loop.
                var command = new DelegateCommand(parameter =>
                {
                    ExecutePushToTest(attributes);
                },
                parameter => CanExecutePushToTest(attributes));

                // The command is named by the attribute label, with the indicator event's string
                // form as the second value.
                var cmd = new CommandWithName(attributes.Label, attributes.IndicatorEvent.ToString(), command);
                PushToTestCommands.Add(attributes, cmd);
            }
            PlayThroughSpeakersCommands.Clear();
            foreach (var attributes in _model.IndicatorAttributes)
            {
                var command = new DelegateCommand(parameter =>
                {
                    ExecutePlayThroughSpeakers(attributes);
                },
                parameter => CanExecutePlayThroughSpeakers(attributes));
                var cmd = new CommandWithName(attributes.Label, attributes.IndicatorEvent.ToString(), command);
                PlayThroughSpeakersCommands.Add(attributes, cmd);
            }
        }

        /// <summary>
        /// Method to refresh the indicators in a release pluggin architecture.
        /// </summary>
        protected virtual void RefreshIndividualIndicators()
        {
            // Detaches from the previous children before replacing them, so the old ones no longer
            // forward property changes. On the first call the list is null and this is skipped.
            IndividualIndicators?.ForEach(indicator => indicator.PropertyChanged -= IndicatorPropertyChanged);
            List<IndividualIndicatorViewModel> newIndicators = new List<IndividualIndicatorViewModel>();
            foreach (IndicatorAttributes indicatorAttributes in _model.IndicatorAttributes)
            {
                // Throws KeyNotFoundException if RefreshDemoPlayCommands has not run for the
                // current attribute set.
                DelegateCommand pushToTestCommand = PushToTestCommands[indicatorAttributes].Command;
                DelegateCommand playThroughSpeakers = PlayThroughSpeakersCommands[indicatorAttributes].Command;
                var indicatorGroupItemViewModel = new IndividualIndicatorViewModel(
                    ViewModelContext, indicatorAttributes, _model,
                    pushToTestCommand, playThroughSpeakers, _generateToneSequences);
                indicatorGroupItemViewModel.PropertyChanged += IndicatorPropertyChanged;
                newIndicators.Add(indicatorGroupItemViewModel);
            }
            // Assigning through the property raises IndividualIndicators change so bindings pick
            // up the new children.
            IndividualIndicators = newIndicators;
        }

        protected void IndicatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a replaced EnabledAdjustment on a child affects the group, because it changes
            // the tone/speech availability flags and overall availability.
            if (e.PropertyName == nameof(IndividualIndicatorViewModel.EnabledAdjustment))
            {
                OnPropertyChanged(nameof(AnyIndicatorIsSpeech));
                OnPropertyChanged(nameof(AnyIndicatorIsTone));
                AvailabilityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region GetIndicator Logic

        /// <summary>
        /// Speech indicators are those whose style position is Speech. Every other style, including
        /// warble and pure tones, goes into GetToneIndicators.
        /// </summary>
        protected IEnumerable<IIndicator> GetSpeechIndicators(Side side)
        {
            var instrument = GetInstrument(side);
            return _model.GetIndicators(instrument.VirtualHearingAid, true).Where(x => x.IndicatorStyle.Position == IndicatorStyle.Speech);
        }

        protected IEnumerable<IIndicator> GetToneIndicators(Side side)
        {
            var instrument = GetInstrument(side);
            return _model.GetIndicators(instrument.VirtualHearingAid, true).Where(x => x.IndicatorStyle.Position != IndicatorStyle.Speech);
        }

        /// <summary>
        /// Lookup order: a preset-specific indicator when the attributes carry a preset index, then
        /// the transmitter indicator for Mute, PowerOff or LowBattery when isTransmitterIndicator
        /// is set, and otherwise the instrument-level indicator. It returns null when nothing is
        /// found.
        /// </summary>
        protected IIndicator GetIndicator(IndicatorAttributes attributes, Side side, bool isTransmitterIndicator = false)
        {
            var fi = GetInstrument(side);

            // A missing virtual hearing aid or a missing indicators feature both give null rather
            // than throwing.
            var featureController = fi.VirtualHearingAid?.GetComponent<IIndicatorsFeature>();
            if (featureController == null)
            {
                return null;
            }

            if (attributes.PresetIndex.HasValue)
            {
                // With a preset index, only that preset's indicators are searched. TryGetValue
                // leaves presetIndicator null when the event is absent, and the instrument-level
                // table is not consulted.
                featureController.FeaturePresets[attributes.PresetIndex.Value].Indicators.TryGetValue(attributes.IndicatorEvent, out var presetIndicator);
                return presetIndicator;
            }

            // Transmitter lookup applies only to these three events. For any other event the flag
            // is ignored and the instrument-level indicator is returned.
            if (attributes.IndicatorEvent.Equals(IndicatorEvent.Mute) & isTransmitterIndicator)
            {
                return featureController.GetTransmitterIndicator(IndicatorEvent.Mute);
            }

            if (attributes.IndicatorEvent.Equals(IndicatorEvent.PowerOff) & isTransmitterIndicator)
            {
                return featureController.GetTransmitterIndicator(IndicatorEvent.PowerOff);
            }

            if (attributes.IndicatorEvent.Equals(IndicatorEvent.LowBattery) & isTransmitterIndicator)
            {
                return featureController.GetTransmitterIndicator(IndicatorEvent.LowBattery);
            }

            featureController.Indicators.TryGetValue(attributes.IndicatorEvent, out var indicator);
            return indicator;
        }

        #endregion

        /// <summary>
        /// Supplies the per-instrument group enable adjustment to the base factory, with undo text
        /// from the translated primary string and session-note details carrying the label and
        /// normalized label.
        /// </summary>
        protected AdjustmentInfo<int> GetEnabledAdjustmentWithIndeterminateState(IFittingInstrument fi)
        {
            return CreateAdjustmentInfo(
                _model.GetEnabledAdjustmentWithIndeterminateState(fi.Side),
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.IsIndicatorOnPrimaryString), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.IndicatorEnabled, (Label, _model.NormalizedLabel)));
        }

        #region ExecutePushToTest

        /// <summary>
        /// Collects every current side whose indicator exists and is switched on. For each such
        /// side it tells the tone provider the access group and whether the indicator is voice,
        /// then starts one sequence for all of those sides together.
        /// </summary>
        protected virtual void ExecutePushToTest(IndicatorAttributes attributes)
        {
            var sides = new SideHelper();
            string indicatorAccessGroupName = string.Empty;

            foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                var indicator = GetIndicator(attributes, side);

                // If any summary for these attributes needs a post alert cue, the indicator is
                // re-resolved as the transmitter indicator for this side. Post cues are produced
                // only for LowBattery on a CROS transmitter side.
                foreach (var indicatorToneSummary in GetIndicatorSummaries(attributes).Distinct())
                {
                    if (indicatorToneSummary.PostAlertCueActive)
                    {
                        indicator = GetIndicator(attributes, side, true);
                    }
                }

                // Sides whose indicator is missing, unavailable or switched off are left out of
                // the sequence entirely.
                if (indicator != null && indicator.Enabled.Enabled && indicator.Enabled.Position)
                {
                    // This keeps the name from the last qualifying side for the tracking call
                    // below. If no side qualifies it stays the empty string.
                    indicatorAccessGroupName = DetermineIndicatorAccessGroupName(side, indicator);

                    _generateToneSequences.SetIndicatorGroupName(side, indicatorAccessGroupName);

                    _generateToneSequences.SetIsVoice(side, indicator.IndicatorStyle.Position == IndicatorStyle.Speech);
                    sides.Add(side);
                }
            }
            // Begin receives the combined set of sides gathered in the loop.
            _generateToneSequences.ToneSequenceGenerator.Begin(sides.Side);
            // Re-evaluates this command at once, so it reports unavailable while the generator is
            // InProgress.
            PushToTestCommands[attributes].Command.FireCanExecuteChanged();
            ProFit.DataTracking.TrackData.TrackIndicatorScreenAction("Indicator Tone Played", indicatorAccessGroupName);
        }

        /// <summary>
        /// Determine IndicatorAccessGroupName based on the names; overwrite to customize, Confirm the indicator not null.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="indicator"></param>
        /// <returns></returns>
        protected virtual string DetermineIndicatorAccessGroupName(Side side, IIndicator indicator)
        {
            // Names are checked in a fixed priority, so an indicator carrying both
            // LowBatteryWarning and IndicatorVcDefault reports LowBatteryWarning. Otherwise the
            // first listed name is returned, or null if there are none.
            if (indicator.IndicatorAccessGroupNames.Contains("LowBatteryWarning"))
            {
                return "LowBatteryWarning";
            }
            else if (indicator.IndicatorAccessGroupNames.Contains("IndicatorDtmfUnlock"))
            {
                return "IndicatorDtmfUnlock";
            }
            else if (indicator.IndicatorAccessGroupNames.Contains("IndicatorVcDefault"))
            {
                return "IndicatorVcDefault";
            }
            else if (indicator.IndicatorAccessGroupNames.Contains("IndicatorBalanceDefault"))
            {
                return "IndicatorBalanceDefault";
            }
            else if (indicator.IndicatorAccessGroupNames.Contains("IndicatorTinnitusVcDefault"))
            {
                return "IndicatorTinnitusVcDefault";
            }

            return indicator.IndicatorAccessGroupNames.FirstOrDefault();
        }

        /// <summary>
        /// True when at least one current side has an existing, switched-on indicator and the
        /// generator accepts a command for that side, and no sequence is InProgress. Each
        /// evaluation also runs RefreshSideInfo, which can raise AvailabilityChanged.
        /// </summary>
        protected bool CanExecutePushToTest(IndicatorAttributes attributes)
        {
            bool canExecute = false;
            RefreshSideInfo();

            foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                var indicator = GetIndicator(attributes, side);
                canExecute |= indicator != null &&
                              indicator.Enabled.Enabled &&
                              indicator.Enabled.Position &&
                              _generateToneSequences.ToneSequenceGenerator.IsCommandAvailable(
                                  side.ToFittingSide());
            }
            return canExecute && !_generateToneSequences.ToneSequenceGenerator.InProgress;
        }

        #endregion

        #region PlayThroughSpeakers

        protected virtual void ExecutePlayThroughSpeakers(IndicatorAttributes attributes)
        {
            // Shows a wait cursor during playback. The finally block restores it even if building
            // paths or playing throws.
            ApplicationCursorManager.SetCursor(CursorType.WaitCursor);
            try
            {
                // Each distinct summary is played as its own sequence: optional pre cue, then the
                // indicator sound, then the optional post cue.
                foreach (var indicatorToneSummary in GetIndicatorSummaries(attributes).Distinct())
                {
                    var mediaFilePaths = new List<string>();

                    if (indicatorToneSummary.PreAlertCueActive)
                    {
                        mediaFilePaths.Add(indicatorToneSummary.PreAlertCueFileKey);
                    }
                    mediaFilePaths.Add(indicatorToneSummary.IndicatorFileKey);
                    if (indicatorToneSummary.PostAlertCueActive)
                    {
                        mediaFilePaths.Add(indicatorToneSummary.PostAlertCueFileKey);
                    }
                    _mediaPlayerService.PlaySoundsSequentially(mediaFilePaths);
                    // Tracking records the main indicator file key for each summary played.
                    ProFit.DataTracking.TrackData.TrackIndicatorScreenAction("Indicator Tone Demo Played", indicatorToneSummary.IndicatorFileKey);
                }
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.WaitCursor);
            }
        }

        protected bool CanExecutePlayThroughSpeakers(IndicatorAttributes attributes)
        {
            // Returns early without a sound card, before running any side refresh.
            if (!IsSoundCardAvailable)
            {
                return false;
            }
            // Refreshes side info, like CanExecutePushToTest, so bindings stay current whenever
            // the command is queried.
            RefreshSideInfo();

            foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                var indicator = GetIndicator(attributes, side);
                // Unlike push to test, this needs no tone generator; one qualifying side is
                // enough.
                if (indicator != null && indicator.Enabled.Enabled && indicator.Enabled.Position)
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual IEnumerable<IndicatorToneSummary>
            GetIndicatorSummaries(IndicatorAttributes attributes)
        {
            // Sorts sides for playback. A non-CROS right side gets 0, a CROS transmitter or a
            // non-CROS left side gets 1, and a CROS receiver gets 2. For example, a left
            // transmitter and a right receiver play left first, then right. OrderBy is stable, so
            // ties keep iterator order.
            var orderedSides = CurrentSide.GetSingleDormerex2SideIterator().OrderBy(side =>
            {
                // A missing instrument gives a null device type and falls to the default branch.
                switch (Instruments[side]?.CrosDeviceType)
                {
                    case CrosDeviceType.Transmitter:
                        return 1;
                    case CrosDeviceType.Receiver:
                        return 2;
                    default:
                        return side == Side.Right ? 0 : 1;
                }
            });

            foreach (var side in orderedSides)
            {
                var indicator = GetIndicator(attributes, side);

                // Only existing, switched-on indicators produce a summary. The enumeration is
                // lazy, so this runs each time the sequence is enumerated.
                if (indicator != null && indicator.Enabled.Enabled && indicator.Enabled.Position)
                {
                    // GetWaveFilePath throws for style and event pairs it does not map, and that
                    // exception surfaces during enumeration in both Execute methods.
                    var waveFilePath = GetWaveFilePath(indicator, attributes, side);

                    if (waveFilePath != null)
                    {
                        // The pre cue is active only when the indicator has PreCueEnabled and its
                        // position is true. The cue and post-cue files are always the fixed
                        // alert-tone warbles.
                        yield return new IndicatorToneSummary(
                            waveFilePath,
                            BuildAlertTonePath("Cue_Warble"),
                            BuildAlertTonePath("PostCue_Warble"),
                            indicator.PreCueEnabled?.Position ?? false,
                            NeedToPlayAlertAfterIndicatorWarning(indicator, side));
                    }
                }
            }
        }

        /// <summary>
        /// True only for a LowBattery indicator whose side's CROS feature reports Transmitter. A
        /// missing hearing aid or CROS feature makes the comparison false.
        /// </summary>
        protected virtual bool NeedToPlayAlertAfterIndicatorWarning(IIndicator indicator,
            Side side)
        {
            var isTransmitter = false;
            if (indicator.IndicatorType ==
                IndicatorEvent.LowBattery)
            {
                var crosFeature = GetInstrument(side).VirtualHearingAid?.GetComponent<ICrosFeature>();
                isTransmitter = (bool)(crosFeature?.CrosDeviceType ==
                                       CrosDeviceType.Transmitter);
            }

            return isTransmitter;
        }
        #endregion

        #region Create Wave File Paths

        /// <summary>
        /// Resolves to AudioPlayerFiles/Indicators beside the executing assembly. It is computed
        /// once per process and cached in the static field.
        /// </summary>
        private static string MediaFilesFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_mediaFilesFolder))
                {
                    var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    _mediaFilesFolder = Path.Combine(folder, "AudioPlayerFiles", "Indicators");
                }
                return _mediaFilesFolder;
            }
        }

        /// <summary>
        /// The language must contain an underscore, otherwise split[1] throws
        /// IndexOutOfRangeException. For example, language "English UK_Female" with file "Battery"
        /// gives Voice/English UK/Female/English UK_Female_Battery plus WavExt under the media
        /// folder.
        /// </summary>
        protected static string BuildVoiceLanguagePath(string language, string fileName)
        {
            var split = language.Split('_');

            // A name that already has an extension is kept unchanged, so callers can pass a full
            // file name.
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                fileName += WavExt;
            }

            return Path.Combine(MediaFilesFolder, "Voice", split[0], split[1], $"{language}_{fileName}");
        }

        /// <summary>
        /// For example, ("WarbleTone", "VcDefault") gives MediaFilesFolder/WarbleTone/VcDefault
        /// plus WavExt.
        /// </summary>
        private static string BuildTonePath(string toneType, string fileName)
        {
            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                fileName += WavExt;
            }
            return Path.Combine(MediaFilesFolder, toneType, fileName);
        }

        protected static string BuildWarbleTonePath(string fileName)
        {
            return BuildTonePath("WarbleTone", fileName);
        }

        protected static string BuildAlertTonePath(string fileName)
        {
            return BuildTonePath("AlertTone", fileName);
        }


        protected static string BuildPureTonePath(string fileName)
        {
            return BuildTonePath("PureTone", fileName);
        }

        /// <summary>
        /// Maps an indicator's event and style to one media file path. Voice files depend on the
        /// side's speech language, and memory-change files depend on the preset and the
        /// environment.
        /// </summary>
        protected string GetWaveFilePath(IIndicator indicator, IndicatorAttributes attributes, Side side)
        {
            var instrument = GetInstrument(side).VirtualHearingAid;
            var featureController = instrument?.GetComponent<IIndicatorsFeature>();
            var environmentFeature = instrument?.GetComponent<IEnvironmentsFeature>();
            var languageIndex = FormatLanguageStringForFileName(featureController?.SpeechLanguageAdjustment.Position);
            // Formatted with the invariant culture and one-based. A null or zero preset index
            // gives "MemoryChangeTo1", and index 2 gives "MemoryChangeTo3".
            var presetString = FormattableString.Invariant($"MemoryChangeTo{((attributes.PresetIndex ?? 0) + 1)}");
            // Reads the environment of the attributes' preset, or preset 0 when there is none. A
            // missing environments feature yields false.
            var isTelephoneEnv = environmentFeature?.FeaturePresets[attributes.PresetIndex ?? 0].Environment.Position.IsTelephoneRelatedEnvironment == true;
            // Cases are tested in order and the first matching guard wins. The type pattern does
            // not match null, so a null IndicatorType goes to the default branch.
            switch ((object)indicator.IndicatorType)
            {
                case IndicatorEvent _ when indicator.IndicatorType == IndicatorEvent.LowBattery &&
                                           indicator.IndicatorStyle.Position == IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "Battery");

                case IndicatorEvent _ when indicator.IndicatorType == IndicatorEvent.LowBattery &&
                                           indicator.IndicatorStyle.Position == IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("LowBatteryWarning_Warble");

                case IndicatorEvent _ when indicator.IndicatorType == IndicatorEvent.PowerOn &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("PowerOn_Warble");

                // The pure-tone file name embeds the indicator's frequency position, as in
                // PowerOn_PureTone_ followed by that value.
                case IndicatorEvent _ when indicator.IndicatorType == IndicatorEvent.PowerOn &&
                                           indicator.IndicatorStyle.Position.IsPureTone:
                    return BuildPureTonePath($"PowerOn_PureTone_{indicator.Frequency.Position}");

                // The PowerOff warble uses the same file as the LowBattery warble.
                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.PowerOff &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("LowBatteryWarning_Warble");

                // A telephone-related environment overrides the preset number, so every telephone
                // memory plays Telephone_Warble. Otherwise preset 2 plays MemoryChangeTo3_Warble.
                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.MemoryChange &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return isTelephoneEnv
                        ? BuildWarbleTonePath("Telephone_Warble")
                        : BuildWarbleTonePath($"{presetString}_Warble");

                // The speech file name is taken from the indicator's phrase position, so each
                // phrase needs a matching voice file.
                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.MemoryChange &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex,
                        $"{indicator.IndicatorPhrase.Position}");

                // Combines the one-based preset and the frequency, as in MemoryChangeTo1_PureTone_
                // followed by the frequency position.
                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.MemoryChange &&
                                           indicator.IndicatorStyle.Position.IsPureTone:
                    return BuildPureTonePath($"{presetString}_PureTone_{indicator.Frequency.Position}");

                // CROS stream start and accessory stream start share the StartXstrm_Warble file.
                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.CrosStreamStart &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("StartXstrm_Warble");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.CrosStreamStop &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("StopXStrm_Warble");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.AccessoryStreamStartStream &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("StartXstrm_Warble");

                // The max, min, default, increase and decrease cases test flags on the event
                // rather than single event values, so several volume-control events can share one
                // file.
                case IndicatorEvent _ when indicator.IndicatorType.IsMaxIndicator &&
                                           indicator.IndicatorStyle.Position == IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "Maximum");

                case IndicatorEvent _ when indicator.IndicatorType.IsMaxIndicator &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("VcMaximum");

                case IndicatorEvent _ when indicator.IndicatorType.IsMinIndicator &&
                                           indicator.IndicatorStyle.Position == IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "Minimum");

                case IndicatorEvent _ when indicator.IndicatorType.IsMinIndicator &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("VcMinimum");

                case IndicatorEvent _ when indicator.IndicatorType.IsDefaultVcIndicator &&
                                           indicator.IndicatorStyle.Position == IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "DefaultVolume");

                case IndicatorEvent _ when indicator.IndicatorType.IsDefaultVcIndicator &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("VcDefault");

                case IndicatorEvent _ when indicator.IndicatorType.IsIncreaseIndicator &&
                                           indicator.IndicatorStyle.Position == IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "Louder");

                case IndicatorEvent _ when indicator.IndicatorType.IsIncreaseIndicator &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("VolumeControl_Up");

                case IndicatorEvent _ when indicator.IndicatorType.IsDecreaseIndicator &&
                                           indicator.IndicatorStyle.Position == IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "Softer");

                case IndicatorEvent _ when indicator.IndicatorType.IsDecreaseIndicator &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("VolumeControl_Down");

                case IndicatorEvent _ when indicator.IndicatorType == IndicatorEvent.Mute &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("Mute_Warble");

                case IndicatorEvent _ when indicator.IndicatorType == IndicatorEvent.T2Wake &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("DtmfUnlock_Warble");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.EmergencyManagementAlertSent &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "AlertSent");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.EmergencyManagementAlertReceived &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "AlertReceived");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.EmergencyManagementAlertCanceled &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "AlertCancelled");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.EmergencyManagementCommunicationFailure &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.Speech:
                    return BuildVoiceLanguagePath(languageIndex, "AlertFailure");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.EmergencyManagementCommunicationFailure &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("FallManagement_CommunicationFailure");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.PersonalAssistantCommunicationFailure &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("PersonalAssistant_CommunicationFailure");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.PersonalAssistantReadyToAssist &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("RemoteControlPair_Warble");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.TuningAssistantActivateODAT &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("TuningAssistant_ReadyToAssist");
                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.OfflineMode &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("OfflineMode");

                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.ComfortBoost &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("EnableNoiseControl_Warble");
                case IndicatorEvent _ when indicator.IndicatorType ==
                                           IndicatorEvent.CellPhone &&
                                           indicator.IndicatorStyle.Position ==
                                           IndicatorStyle.WarbleTone:
                    return BuildWarbleTonePath("PhoneAlert_Warble");

                // Any other pairing, such as a pure-tone LowBattery or a speech Mute, throws
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Converts the listed languages to folder-style strings with spaces and a _Female or _Male
        /// suffix. Any other language goes through its string conversion unchanged and must already
        /// contain an underscore for BuildVoiceLanguagePath.
        /// </summary>
        private string FormatLanguageStringForFileName(IndicatorSpeechLanguage language)
        {
            string languageString = language;
            if (languageString.Equals(IndicatorSpeechLanguage.BahasaMalaysiaFemale))
            {
                return "Bahasa Malaysia_Female";
            }
            else if (languageString.Equals(IndicatorSpeechLanguage.BahasaMalaysiaMale))
            {
                return "Bahasa Malaysia_Male";
            }
            else if (languageString.Equals(IndicatorSpeechLanguage.EnglishUKFemale))
            {
                return "English UK_Female";
            }
            else if (languageString.Equals(IndicatorSpeechLanguage.EnglishUKMale))
            {
                return "English UK_Male";
            }
            else if (languageString.Equals(IndicatorSpeechLanguage.FrenchCanadianFemale))
            {
                return "French - Canadian_Female";
            }
            else if (languageString.Equals(IndicatorSpeechLanguage.FrenchCanadianMale))
            {
                return "French - Canadian_Male";
            }
            else if (languageString.Equals(IndicatorSpeechLanguage.FrenchNeutralFemale))
            {
                return "French - Neutral_Female";
            }
            else if (languageString.Equals(IndicatorSpeechLanguage.FrenchNeutralMale))
            {
                return "French - Neutral_Male";
            }
            else if (languageString.Equals(IndicatorSpeechLanguage.SpanishLatinAmericaFemale))
            {
                return "Spanish (Latin America)_Female";
            }
            else if (languageString.Equals(IndicatorSpeechLanguage.SpanishLatinAmericaMale))
            {
                return "Spanish (Latin America)_Male";
            }

            return language;
        }

        #endregion

        /// <summary>
        /// A side change needs a full refresh, since the side summaries and labels depend on
        /// CurrentSide. Base handling runs last.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            RefreshAdjustmentViewModels();
            OnPropertyChanged(nameof(SpeechLabel));
            OnPropertyChanged(nameof(ToneLabel));
            base.OnSideChanged(e);
        }

        /// <summary>
        /// Completion lets push-to-test commands become available again once InProgress clears.
        /// </summary>
        protected void ToneSequenceGenerator_FeatureCommandCompleted(object sender, FeatureCommandCompletedEventArgs e)
        {
            PushToTestCommands.ForEach(kvp => kvp.Value.Command.FireCanExecuteChanged());
        }

        /// <summary>
        /// Initiation makes the push-to-test commands re-check CanExecute, so they turn unavailable
        /// while a sequence is running.
        /// </summary>
        protected void ToneSequenceGenerator_FeatureCommandInitiated(object sender, SideEventArgs e)
        {
            PushToTestCommands.ForEach(kvp => kvp.Value.Command.FireCanExecuteChanged());
        }

        /// <summary>
        /// Only T2Wake indicators are excluded from the user-changeable set used for
        /// EnableAdjustmentEnabledSide.
        /// </summary>
        private bool CanChangeIndicator(IIndicator indicator, Side side)
        {
            if (indicator.IndicatorType == IndicatorEvent.T2Wake)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Guards Dispose so that repeated calls do nothing after the first.
        /// </summary>
        bool _disposed = false;
        /// <summary>
        /// Dispose of all resources used
        /// </summary>
        public void Dispose()
        {
            // The flag is set before the cleanup runs, so a repeated Dispose call does nothing.
            if (!_disposed)
            {
                _disposed = true;
                Dispose(false);
            }
        }

        /// <summary>
        /// Detaches this view model from every current child's property changes, whatever the
        /// argument. Tone-generator and indicator subscriptions are left to SetInactive.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IndividualIndicators != null)
            {
                IndividualIndicators.ForEach(indicator => indicator.PropertyChanged -= IndicatorPropertyChanged);
            }
        }
    }
}
