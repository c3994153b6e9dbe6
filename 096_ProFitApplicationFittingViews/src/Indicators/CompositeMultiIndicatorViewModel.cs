/*
 * Adds separate tone-level and speech-level controls to the composite indicator view model.
 * Up/down commands forward to the active adjustment of two binaural up/down adjustment view
 * models. Reset commands put every enabled indicator of one style category back to its default
 * level inside one binaural event transaction. When adjustment view models are refreshed, both
 * presentation contexts are rebuilt from per-preset proxies that wrap the matching indicators'
 * level adjustments, and the command states are re-raised. SetActive must run before
 * RefreshPerformanceStringContext, because it creates the performance-string contexts that method
 * fills, and SetInactive disposes the proxies and detaches the relay handlers.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.Indicators
{
    public class CompositeMultiIndicatorViewModel : CompositeIndicatorViewModel
    {
        #region Fields

        /// <summary>
        /// Created in the constructor with the reset handlers. RefreshAdjustmentViewModels and
        /// every subscribed indicator level change raise their CanExecuteChanged.
        /// </summary>
        protected DelegateCommand _ResetToneCommand;
        protected DelegateCommand _ResetSpeechCommand;
        /// <summary>
        /// Each wraps a DelegateCommand in BasicCommand. Several methods cast BasicCommand back to
        /// DelegateCommand to fire CanExecuteChanged, so a value set through these setters must
        /// keep a DelegateCommand there or those casts fail.
        /// </summary>
        private PreviewableCommand _IncrementToneCommand;
        private PreviewableCommand _DecrementToneCommand;
        private PreviewableCommand _IncrementSpeechCommand;
        private PreviewableCommand _DecrementSpeechCommand;
        /// <summary>
        /// Created in SetActive, tone with true and speech with false, so both stay null until the
        /// first activation.
        /// </summary>
        private NGIndividualIndicatorPerformanceStringContext _TonePerformanceStringContext;
        private NGIndividualIndicatorPerformanceStringContext _SpeechPerformanceStringContext;

        /// <summary>
        /// Keyed by the instrument's CurrentPresetIndex. Each GetLevelAdjustment call removes any
        /// entry for that index and stores the new proxy, and SetInactive disposes and clears all
        /// entries.
        /// </summary>
        private readonly Dictionary<int, MultiToneLevelAdjustmentProxy> _multiToneLevelAdjustmentProxies = new Dictionary<int, MultiToneLevelAdjustmentProxy>();
        /// <summary>
        /// Guards the lookup, remove, filter and add sequence in GetLevelAdjustment as one step.
        /// </summary>
        private object _multiToneLevelAdjustmentProxiesLock = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// Only the commands are built here. PresentationToneLevelAdjustmentContext and
        /// PresentationSpeechLevelAdjustmentContext stay null until RefreshAdjustmentViewModels
        /// runs, and until then every increment and decrement CanExecute returns false.
        /// </summary>
        public CompositeMultiIndicatorViewModel(CompositeIndicatorModel model, IGenerateToneSequenceProvider generateToneSequenceProvider, IMediaPlayerService mediaPlayerService, IFittingViewModelContext context)
            : base(model, generateToneSequenceProvider, mediaPlayerService, context)
        {
            _ResetSpeechCommand = new DelegateCommand(ExecuteResetSpeech, CanExecuteResetSpeech);
            _ResetToneCommand = new DelegateCommand(ExecuteResetTone, CanExecuteResetTone);
            DelegateCommand incrementToneCommand = new DelegateCommand(ExecuteIncrementToneCommand, CanExecuteIncrementToneCommand);
            DelegateCommand decrementToneCommand = new DelegateCommand(ExecuteDecrementToneCommand, CanExecuteDecrementToneCommand);
            DelegateCommand incrementSpeechCommand = new DelegateCommand(ExecuteIncrementSpeechCommand, CanExecuteIncrementSpeechCommand);
            DelegateCommand decrementSpeechCommand = new DelegateCommand(ExecuteDecrementSpeechCommand, CanExecuteDecrementSpeechCommand);

            // Assigning through the properties goes through SetProperty, so bindings are notified
            // of the new wrappers.
            IncrementToneCommand = new PreviewableCommand() { BasicCommand = incrementToneCommand };
            DecrementToneCommand = new PreviewableCommand() { BasicCommand = decrementToneCommand };
            IncrementSpeechCommand = new PreviewableCommand() { BasicCommand = incrementSpeechCommand };
            DecrementSpeechCommand = new PreviewableCommand() { BasicCommand = decrementSpeechCommand };
        }
        #endregion

        #region Properties
        /// <summary>
        /// Exposes the reset command only as ICommand, so bindings cannot replace it.
        /// </summary>
        public ICommand ResetToneCommand
        {
            get { return _ResetToneCommand; }
        }
        
        public ICommand ResetSpeechCommand
        {
            get { return _ResetSpeechCommand; }
        }

        public PreviewableCommand IncrementToneCommand
        {
            get { return _IncrementToneCommand; }
            set { SetProperty(ref _IncrementToneCommand, value); }
        }

        public PreviewableCommand DecrementToneCommand
        {
            get { return _DecrementToneCommand; }
            set { SetProperty(ref _DecrementToneCommand, value); }
        }

        public PreviewableCommand IncrementSpeechCommand
        {
            get { return _IncrementSpeechCommand; }
            set { SetProperty(ref _IncrementSpeechCommand, value); }
        }

        public PreviewableCommand DecrementSpeechCommand
        {
            get { return _DecrementSpeechCommand; }
            set { SetProperty(ref _DecrementSpeechCommand, value); }
        }
        #endregion Properties

        #region Methods

        #region Commands

        /// <summary>
        /// Relay attached in RefreshPresentationLevelAdjustmentContext to the inner increment and
        /// decrement commands of both active adjustments. Each wrapper's CanExecute asks an inner
        /// command, so any inner change re-queries all four wrappers.
        /// </summary>
        private void BasicCommand_CanExecuteChanged(object sender, EventArgs e)
        {
            ((DelegateCommand)IncrementToneCommand.BasicCommand).FireCanExecuteChanged();
            ((DelegateCommand)DecrementToneCommand.BasicCommand).FireCanExecuteChanged();
            ((DelegateCommand)IncrementSpeechCommand.BasicCommand).FireCanExecuteChanged();
            ((DelegateCommand)DecrementSpeechCommand.BasicCommand).FireCanExecuteChanged();
        }

        /// <summary>
        /// Assumes the tone context and its ActiveAdjustment are non-null;
        /// CanExecuteIncrementToneCommand returns false otherwise. After the step it re-raises
        /// CanExecuteChanged, because the inner command's answer may differ after the level moved.
        /// </summary>
        private void ExecuteIncrementToneCommand(object parameter)
        {
            PresentationToneLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.Execute(parameter);
            // Tone and speech steps use the same tracking action text and differ only in the
            // control that raised them.
            TrackData.TrackIndicatorScreenAction("Indicator Level Increased", IndicatorEvent.Name);
            ((DelegateCommand)IncrementToneCommand.BasicCommand).FireCanExecuteChanged();
        }

        /// <summary>
        /// When EnableAdjustmentEnabledSide is not Binaural, the answer is the inner command's.
        /// When it is Binaural, the inner command is asked only if SelectedSide is a single side
        /// and the event is T2Wake or TruLink. For example, Binaural enable side, Left selected and
        /// T2Wake asks the inner command, while any other event or a Binaural selection gives
        /// false.
        /// </summary>
        private bool CanExecuteIncrementToneCommand(object parameter)
        {
            if (EnableAdjustmentEnabledSide != FittingSide.Binaural)
            {
                // A null context or active adjustment makes the chain null, which ?? turns into
                // false.
                return PresentationToneLevelAdjustmentContext?.ActiveAdjustment?.IncrementCommand.BasicCommand.CanExecute(parameter) ?? false;
            }
            else if (SelectedSide != FittingSide.Binaural)
            {
                if (IndicatorEvent == IndicatorEvent.T2Wake ||
                    IndicatorEvent == IndicatorEvent.TruLink)
                {
                    return PresentationToneLevelAdjustmentContext?.ActiveAdjustment?.IncrementCommand.BasicCommand.CanExecute(parameter) ?? false;
                }
            }
            return false;
        }

        private void ExecuteDecrementToneCommand(object parameter)
        {
            PresentationToneLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.Execute(parameter);
            TrackData.TrackIndicatorScreenAction("Indicator Level Decreased", IndicatorEvent.Name);
            ((DelegateCommand)DecrementToneCommand.BasicCommand).FireCanExecuteChanged();
        }

        /// <summary>
        /// Same decision table as increment tone, applied to the inner decrement command.
        /// </summary>
        private bool CanExecuteDecrementToneCommand(object parameter)
        {
            if (EnableAdjustmentEnabledSide != FittingSide.Binaural)
            {
                return PresentationToneLevelAdjustmentContext?.ActiveAdjustment?.DecrementCommand.BasicCommand.CanExecute(parameter) ?? false;
            }
            else if (SelectedSide != FittingSide.Binaural)
            {
                if (IndicatorEvent == IndicatorEvent.T2Wake ||
                    IndicatorEvent == IndicatorEvent.TruLink)
                {
                    return PresentationToneLevelAdjustmentContext?.ActiveAdjustment?.DecrementCommand.BasicCommand.CanExecute(parameter) ?? false;
                }
            }
            return false;
        }

        private void ExecuteIncrementSpeechCommand(object parameter)
        {
            PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.Execute(parameter);
            TrackData.TrackIndicatorScreenAction("Indicator Level Increased", IndicatorEvent.Name);
            ((DelegateCommand)IncrementSpeechCommand.BasicCommand).FireCanExecuteChanged();
        }

        /// <summary>
        /// Speech has no T2Wake/TruLink exception, so a Binaural EnableAdjustmentEnabledSide always
        /// disables it. The == true comparison turns a null chain into false.
        /// </summary>
        private bool CanExecuteIncrementSpeechCommand(object parameter)
        {
            return EnableAdjustmentEnabledSide != FittingSide.Binaural && PresentationSpeechLevelAdjustmentContext?.ActiveAdjustment?.IncrementCommand.BasicCommand.CanExecute(parameter) == true;
        }

        private void ExecuteDecrementSpeechCommand(object parameter)
        {
            PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.Execute(parameter);
            TrackData.TrackIndicatorScreenAction("Indicator Level Decreased", IndicatorEvent.Name);
            ((DelegateCommand)DecrementSpeechCommand.BasicCommand).FireCanExecuteChanged();
        }

        private bool CanExecuteDecrementSpeechCommand(object parameter)
        {
            return EnableAdjustmentEnabledSide != FittingSide.Binaural && PresentationSpeechLevelAdjustmentContext?.ActiveAdjustment?.DecrementCommand.BasicCommand.CanExecute(parameter) == true;
        }
        /// <summary>
        /// Returns true at the first enabled tone indicator, on a side that has a hearing aid and
        /// is included in AvailableSide, whose relative level is not zero. For example, a left tone
        /// indicator with relative level 2 enables reset. If every match is at 0, or nothing
        /// matches, reset is disabled.
        /// </summary>
        private bool CanExecuteResetTone(object parameter)
        {
            foreach (Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
            {
                // Sides without a virtual hearing aid, or outside AvailableSide, are skipped
                // before any indicator is read.
                if (Instruments[currentSide].VirtualHearingAid != null && AvailableSide.IsSideIncluded(currentSide))
                {
                    foreach (IndicatorAttributes indicatorAttribute in _model.IndicatorAttributes)
                    {
                        IIndicator indicator = GetIndicator(indicatorAttribute, currentSide);
                        // Both Enabled.Enabled and Enabled.Position must hold, the same filter
                        // used by the reset and GetLevelAdjustment.
                        if ((indicator != null) &&
                            indicator.Enabled.Enabled && indicator.Enabled.Position &&
                            (indicator.IndicatorStyle.Position.Category == IndicatorStyleCategory.Tone)
                            && (indicator.GetRelativeLevel() != 0)
                            )
                        {
                            return true;

                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every level write happens inside one binaural event transaction carrying the reset undo
        /// text, so the whole reset is grouped under that one transaction.
        /// </summary>
        private void ExecuteResetTone(object parameter)
        {
            // Only the last indicator reset is remembered, so one click gives at most one tracking
            // call, named by that indicator's type.
            IIndicator lastResetIndicator = null;
            EventTransactionContext context = new EventTransactionContext(TransactionType.All)
                {
                    UndoText = UITranslator.GetString(ProFitStringKeys.STRINGID_UNDORESETINDICATORS)
                };

            using (FittingDataManager.CreateBinauralEventTransaction(context))
            {
                foreach (Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    if (GetInstrument(currentSide).VirtualHearingAid != null)
                    {
                        foreach (IndicatorAttributes indicatorAttribute in _model.IndicatorAttributes)
                        {
                            IIndicator indicator = GetIndicator(indicatorAttribute, currentSide);
                            // Defaults come from the side's hearing aid indicators feature. An
                            // indicator is skipped when it is null, or when its defaults are null.
                            IndicatorDefaultLevels defaultLevels = GetInstrument(currentSide).VirtualHearingAid?.GetComponent<IIndicatorsFeature>().GetDefaultLevels(indicator);
                            if ((defaultLevels != null) && (indicator != null) &&
                                indicator.Enabled.Enabled && indicator.Enabled.Position &&
                                (indicator.IndicatorStyle.Position.Category == IndicatorStyleCategory.Tone))
                            {
                                // Sets the absolute default tone level, not a relative offset. If
                                // this raises Level.PositionChanged on a subscribed indicator,
                                // IndicatorLevel_PositionChanged re-evaluates both reset commands.
                                indicator.Level.Position = defaultLevels.ToneLevel;
                                lastResetIndicator = indicator;
                            }
                        }
                    }
                }
            }

            // Tracking runs after the transaction is disposed, and nothing is logged when no
            // indicator qualified.
            if (lastResetIndicator != null)
            {
                TrackData.TrackIndicatorScreenAction("Indicator Reset Clicked", lastResetIndicator.IndicatorType.Name);
            }
            ((IncrementToneCommand.BasicCommand as DelegateCommand)).FireCanExecuteChanged();
            ((DecrementToneCommand.BasicCommand as DelegateCommand)).FireCanExecuteChanged();
        }

        /// <summary>
        /// Mirror of CanExecuteResetTone for the Speech category: true at the first enabled speech
        /// indicator with a non-zero relative level.
        /// </summary>
        private bool CanExecuteResetSpeech(object parameter)
        {
            foreach (Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
            {
                if (Instruments[currentSide].VirtualHearingAid != null && AvailableSide.IsSideIncluded(currentSide))  
                {
                    foreach (IndicatorAttributes indicatorAttribute in _model.IndicatorAttributes)
                    {
                        IIndicator indicator = GetIndicator(indicatorAttribute, currentSide);
                        if ((indicator != null) &&
                            indicator.Enabled.Enabled && indicator.Enabled.Position &&
                            (indicator.IndicatorStyle.Position.Category == IndicatorStyleCategory.Speech)
                            && (indicator.GetRelativeLevel() != 0)
                            )
                        {
                            return true;

                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Virtual, so a subclass can replace the speech reset while keeping the command built in
        /// the constructor. The body matches ExecuteResetTone but uses the Speech category,
        /// SpeechLevel defaults and its own undo text.
        /// </summary>
        protected virtual void ExecuteResetSpeech(object parameter)
        {
            IIndicator lastResetIndicator = null;
            EventTransactionContext context = new EventTransactionContext(TransactionType.All)
            {
                UndoText = UITranslator.GetString(ProFitStringKeys.STRINGID_UNDORESETSPEECHINDICATORS)
            };

            using (FittingDataManager.CreateBinauralEventTransaction(context))
            {
                foreach (Side currentSide in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    if (GetInstrument(currentSide).VirtualHearingAid != null) 
                    {
                        foreach (IndicatorAttributes indicatorAttribute in _model.IndicatorAttributes)
                        {
                            IIndicator indicator = GetIndicator(indicatorAttribute, currentSide);
                            IndicatorDefaultLevels defaultLevels = GetInstrument(currentSide).VirtualHearingAid?.GetComponent<IIndicatorsFeature>().GetDefaultLevels(indicator);
                            if ((defaultLevels != null) && (indicator != null) &&
                                indicator.Enabled.Enabled && indicator.Enabled.Position &&
                                (indicator.IndicatorStyle.Position.Category == IndicatorStyleCategory.Speech))
                            {
                                indicator.Level.Position = defaultLevels.SpeechLevel;
                                lastResetIndicator = indicator;
                            }
                        }
                    }
                }
            }

            if (lastResetIndicator != null)
            {
                TrackData.TrackIndicatorScreenAction("Indicator Reset Clicked", lastResetIndicator.IndicatorType.Name);
            }
            ((IncrementSpeechCommand.BasicCommand as DelegateCommand)).FireCanExecuteChanged();
            ((DecrementSpeechCommand.BasicCommand as DelegateCommand)).FireCanExecuteChanged();
        }
        #endregion Commands

        /// <summary>
        /// Creating the contexts before base.SetActive means RefreshPerformanceStringContext finds
        /// them if it runs during activation.
        /// </summary>
        protected override void SetActive()
        {
            _SpeechPerformanceStringContext = new NGIndividualIndicatorPerformanceStringContext(ViewModelContext, false);
            _TonePerformanceStringContext = new NGIndividualIndicatorPerformanceStringContext(ViewModelContext, true);
            base.SetActive();
        }

        /// <summary>
        /// Proxies are disposed first. The relay handler is then removed from the current active
        /// adjustments, so they no longer call BasicCommand_CanExecuteChanged; the contexts
        /// themselves are kept until Dispose.
        /// </summary>
        protected override void SetInactive()
        {
            DisposeAndClearAdjustmentProxies();
            base.SetInactive();

            if (PresentationToneLevelAdjustmentContext != null && PresentationToneLevelAdjustmentContext.ActiveAdjustment != null)
            {
                PresentationToneLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
                PresentationToneLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
            }

            if (PresentationSpeechLevelAdjustmentContext != null && PresentationSpeechLevelAdjustmentContext.ActiveAdjustment != null)
            {
                PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
                PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
            }
        }

        /// <summary>
        /// Presentation contexts are disposed after the base class, through AttemptDispose, for
        /// both tone and speech.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            AdjustmentBindingUtilities.AttemptDispose(PresentationToneLevelAdjustmentContext);
            AdjustmentBindingUtilities.AttemptDispose(PresentationSpeechLevelAdjustmentContext);
        }

        /// <summary>
        /// Each stored proxy is disposed before the dictionary is emptied, so the next
        /// GetLevelAdjustment for a preset starts without an entry.
        /// </summary>
        private void DisposeAndClearAdjustmentProxies()
        {
            foreach (var adjustmentProxy in _multiToneLevelAdjustmentProxies.Values)
            {
                adjustmentProxy.Dispose();
            }

            _multiToneLevelAdjustmentProxies.Clear();
        }

        /// <summary>
        /// For each single side, the indicator lists are passed only while active and when
        /// CurrentSide includes that side; otherwise null is passed. For example, with only Left
        /// current, the Right side of both contexts receives null.
        /// </summary>
        protected override void RefreshPerformanceStringContext()
        {
            foreach (Side tempSide in SideHelper.BinauralSingleSideIterator)
            {
                _SpeechPerformanceStringContext.SetAdjustment(tempSide, IsActive && CurrentSide.IsSideIncluded(tempSide) ? GetSpeechIndicators(tempSide) : null);
                _TonePerformanceStringContext.SetAdjustment(tempSide, IsActive && CurrentSide.IsSideIncluded(tempSide) ? GetToneIndicators(tempSide) : null);
            }
        }

        #endregion Methods


        /// <summary>
        /// Replaced by RefreshPresentationLevelAdjustmentContext and null before the first refresh.
        /// Code reading ActiveAdjustment must check both for null.
        /// </summary>
        public UpDownBinauralAdjustmentViewModel PresentationToneLevelAdjustmentContext { get; internal set; }
        public UpDownBinauralAdjustmentViewModel PresentationSpeechLevelAdjustmentContext { get; internal set; }

        public PerformanceStringContext TonePerformanceStringContext { get { return _TonePerformanceStringContext; } }
        public PerformanceStringContext SpeechPerformanceStringContext { get { return _SpeechPerformanceStringContext; } }

        /// <summary>
        /// Filters the model's indicators for the instrument's hearing aid to enabled,
        /// position-enabled ones of the requested category, and drops
        /// PersonalAssistantCommunicationFailure. It returns null when none match; otherwise all
        /// their Level adjustments go into one MultiToneLevelAdjustmentProxy stored under the
        /// preset index. The session-notes labels join the model label and the category text with a
        /// space, for example Label followed by the translated speech text.
        /// </summary>
        private AdjustmentInfo<int> GetLevelAdjustment(IFittingInstrument fi, IndicatorStyleCategory styleCategory)
        {
            // The preset index is read once before locking and used as the dictionary key for both
            // removal and insertion.
            int presetIndex = fi.CurrentPresetIndex;
            MultiToneLevelAdjustmentProxy multiToneLevelAdjustmentProxy;

            lock (_multiToneLevelAdjustmentProxiesLock)
            {
                if (_multiToneLevelAdjustmentProxies.TryGetValue(presetIndex, out multiToneLevelAdjustmentProxy))
                {
                    _multiToneLevelAdjustmentProxies.Remove(presetIndex);
                }

                var indicators = _model.GetIndicators(fi.VirtualHearingAid, true)
                    .Where(x => x.Enabled.Enabled && x.Enabled.Position && x.IndicatorStyle.Position.Category == styleCategory && !x.IndicatorType.Equals(IndicatorEvent.PersonalAssistantCommunicationFailure))
                    .ToList();

                // Returning inside the lock leaves the entry for this preset removed, with no
                // proxy stored.
                if (!indicators.Any())
                {
                    return null;
                }

                multiToneLevelAdjustmentProxy = new MultiToneLevelAdjustmentProxy(indicators.Select(i => i.Level), true);

                _multiToneLevelAdjustmentProxies.Add(presetIndex, multiToneLevelAdjustmentProxy);
            }

            // The adjustment info is built outside the lock from the proxy, an empty second
            // argument and indicator-level session-notes details.
            return AdjustmentFittingViewModel.CreateAdjustmentInfo(multiToneLevelAdjustmentProxy, string.Empty, SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.IndicatorLevel, new ValueTuple<string, string>($"{_model.Label} {GetStyleCategoryText(styleCategory)}", $"{_model.NormalizedLabel} {GetStyleCategoryText(styleCategory, true)}")));
        }

        /// <summary>
        /// Adds a Level.PositionChanged subscription on top of the base subscriptions, so level
        /// changes reach the reset commands; UnsubscribeFromIndicatorEvents removes it per
        /// indicator.
        /// </summary>
        protected override void SubscribeToIndicatorEvents(IList<IIndicator> indicators)
        {
            base.SubscribeToIndicatorEvents(indicators);

            indicators.ForEach(indicator =>
            {
                indicator.Level.PositionChanged += IndicatorLevel_PositionChanged;
            });
        }

        protected override void UnsubscribeFromIndicatorEvents(IIndicator indicator)
        {
            base.UnsubscribeFromIndicatorEvents(indicator);
            indicator.Level.PositionChanged -= IndicatorLevel_PositionChanged;
        }

        /// <summary>
        /// Runs the base refresh first, then rebuilds both presentation contexts. It then notifies
        /// bindings for the four context properties and re-raises CanExecuteChanged on all six
        /// commands.
        /// </summary>
        protected override void RefreshAdjustmentViewModels(bool refreshEnableAdj)
        {
            base.RefreshAdjustmentViewModels(refreshEnableAdj);

            RefreshPresentationLevelAdjustmentContext();
            OnPropertyChanged(nameof(PresentationToneLevelAdjustmentContext));
            OnPropertyChanged(nameof(PresentationSpeechLevelAdjustmentContext));
            OnPropertyChanged(nameof(SpeechPerformanceStringContext));
            OnPropertyChanged(nameof(TonePerformanceStringContext));
            _ResetToneCommand.FireCanExecuteChanged();
            _ResetSpeechCommand.FireCanExecuteChanged();
            ((DelegateCommand)IncrementToneCommand.BasicCommand).FireCanExecuteChanged();
            ((DelegateCommand)DecrementToneCommand.BasicCommand).FireCanExecuteChanged();
            ((DelegateCommand)IncrementSpeechCommand.BasicCommand).FireCanExecuteChanged();
            ((DelegateCommand)DecrementSpeechCommand.BasicCommand).FireCanExecuteChanged();
        }


        /// <summary>
        /// For each context, the relay is detached from the old active adjustment, the context is
        /// rebuilt and the relay is attached to the new one. Detaching first stops a replaced
        /// adjustment from calling this view model. It also prevents a second handler when the same
        /// adjustment comes back.
        /// </summary>
        private void RefreshPresentationLevelAdjustmentContext()
        {
            if (PresentationToneLevelAdjustmentContext != null && PresentationToneLevelAdjustmentContext.ActiveAdjustment != null)
            {
                PresentationToneLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
                PresentationToneLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
            }

            // The factory GetToneLevelUpDownAdjustment is passed with the current context and the
            // translated tone-level title.
            PresentationToneLevelAdjustmentContext = RefreshAdjustmentViewModel(PresentationToneLevelAdjustmentContext, GetToneLevelUpDownAdjustment, UITranslator.GetString(ProFitStringKeys.STRINGID_TONELEVELADJUSTMENT));

            if (PresentationToneLevelAdjustmentContext != null && PresentationToneLevelAdjustmentContext.ActiveAdjustment != null)
            {
                PresentationToneLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged += BasicCommand_CanExecuteChanged;
                PresentationToneLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged += BasicCommand_CanExecuteChanged;

                // The constructor always sets these wrappers, but the public setters can put null,
                // so the tooltip copy is guarded.
                if (IncrementToneCommand != null)
                {
                    IncrementToneCommand.ToolTip = PresentationToneLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.ToolTip;
                }

                if (DecrementToneCommand != null)
                {
                    DecrementToneCommand.ToolTip = PresentationToneLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.ToolTip;
                }
            }

            if (PresentationSpeechLevelAdjustmentContext != null && PresentationSpeechLevelAdjustmentContext.ActiveAdjustment != null)
            {
                PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
                PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
            }

            // Same rebuild for speech, using GetSpeechLevelUpDownAdjustment and the speech-level
            // title.
            PresentationSpeechLevelAdjustmentContext = RefreshAdjustmentViewModel(PresentationSpeechLevelAdjustmentContext, GetSpeechLevelUpDownAdjustment, UITranslator.GetString(ProFitStringKeys.STRINGID_SPEECHLEVELADJUSMENT));

            if (PresentationSpeechLevelAdjustmentContext != null && PresentationSpeechLevelAdjustmentContext.ActiveAdjustment != null)
            {
                PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged += BasicCommand_CanExecuteChanged;
                PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged += BasicCommand_CanExecuteChanged;

                if (IncrementSpeechCommand != null)
                {
                    IncrementSpeechCommand.ToolTip = PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.ToolTip;
                }

                if (DecrementSpeechCommand != null)
                {
                    DecrementSpeechCommand.ToolTip = PresentationSpeechLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.ToolTip;
                }
            }
        }

        /// <summary>
        /// A level change can move an indicator's relative level to or from zero, so both reset
        /// commands are re-queried whichever category changed.
        /// </summary>
        private void IndicatorLevel_PositionChanged(object sender, PositionChangedEventArgs<int> positionChangedEventArgs)
        {
            _ResetSpeechCommand.FireCanExecuteChanged();
            _ResetToneCommand.FireCanExecuteChanged();
        }

        private AdjustmentInfo<int> GetToneLevelUpDownAdjustment(IFittingInstrument fi)
        {
            return GetLevelAdjustment(fi, IndicatorStyleCategory.Tone);
        }

        private AdjustmentInfo<int> GetSpeechLevelUpDownAdjustment(IFittingInstrument fi)
        {
            return GetLevelAdjustment(fi, IndicatorStyleCategory.Speech);
        }

        /// <summary>
        /// Speech gives the speech text and every other category the tone text. With normalized
        /// true, GetNormalizedString is used, which GetLevelAdjustment uses for the normalized
        /// session-notes label.
        /// </summary>
        internal static string GetStyleCategoryText(IndicatorStyleCategory styleCategory, bool normalized = false)
        {
            if (styleCategory == IndicatorStyleCategory.Speech)
            {
                if (!normalized)
                    return UITranslator.GetString(ProFitStringKeys.STRINGID_SPEECH);
                return UITranslator.GetNormalizedString(ProFitStringKeys.STRINGID_SPEECH);
            }
            if (!normalized)
                return UITranslator.GetString(ProFitStringKeys.STRINGID_TONE);
            return UITranslator.GetNormalizedString(ProFitStringKeys.STRINGID_TONE);
        }
    }
}
