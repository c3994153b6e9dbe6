/*
 * Shows several indicator events as one indicator row and keeps their settings in step. On
 * activation, for each side, it looks up the indicators matching the configured events, stores an
 * enable proxy and a combined stimulus adjustment, and listens for indicator communication tasks;
 * then it runs the base activation. RefreshAdjustmentViewModels pairs the two sides' indicators by
 * index for the stimulus factory. The event handlers copy enable, frequency, pre-cue and level
 * changes of the primary indicator onto every indicator in the group, and deactivation removes the
 * communication listeners.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Indicators
{
    public class MultiIndicatorViewModel : IndividualIndicatorViewModel
    {
        /// <summary>
        /// The order of this list sets the order of GetIndicators results, and therefore the index
        /// each indicator gets in the left/right pair list.
        /// </summary>
        private readonly IList<IndicatorEvent> _indicatorEvents; // Multiple indicators combined to display as one

        /// <summary>
        /// Holds one combined adjustment per side, set in SetActive and read by
        /// GetStimulusAdjustment. A side skipped in SetActive is never set.
        /// </summary>
        private readonly Pair<MultiIndicatorStimulusAdjustment> _multiIndicatorStimulusAdjustments;

        public MultiIndicatorViewModel(IFittingViewModelContext context,
                                       IndicatorAttributes indicatorAttributes,
                                       CompositeIndicatorModel parentModel,
                                       ICommand playCommand,
                                       ICommand demoCommand,
                                       IGenerateToneSequenceProvider generateTones,
                                       IList<IndicatorEvent> indicatorEvents)
            : base(context, indicatorAttributes, parentModel, playCommand, demoCommand, generateTones)
        {
            _indicatorEvents = indicatorEvents;

            _multiIndicatorStimulusAdjustments = new Pair<MultiIndicatorStimulusAdjustment>();
        }

        protected override void SetActive()
        {
            foreach (Side dormerex2Side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                IFittingInstrument fi = GetInstrument(dormerex2Side);

                IList<IIndicator> indicatorsPerSide = GetIndicators(dormerex2Side);

                // Do not populate if no commands are enabled
                if (indicatorsPerSide != null && indicatorsPerSide.Count > 0)
                {
                    // A side without the indicators feature gets null, and a side with no matching
                    // events gets an empty list. Both are left without a proxy, a stimulus
                    // adjustment or a communications subscription.
                    PRINOZO.VirtualFitting.Features.Indicators.IIndicatorsFeature indicatorsFeature = fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Indicators.IIndicatorsFeature>();
                    // If PresetIndex has no value, GetValueOrDefault falls back to index 0.
                    IEnvironmentsFeaturePreset primaryIndicatorPreset = fi.VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Environments.IEnvironmentsFeature>().FeaturePresets[_indicatorAttributes.PresetIndex.GetValueOrDefault()];
                    _enabledAdjustments.SetValue(dormerex2Side, new MultiIndicatorAdjustmentProxy(indicatorsPerSide));
                    // The combined adjustment also receives whether the hearing aid supports cloud
                    // features and whether tinnitus is supported.
                    _multiIndicatorStimulusAdjustments.SetValue(dormerex2Side, new MultiIndicatorStimulusAdjustment(indicatorsPerSide, indicatorsFeature, primaryIndicatorPreset, fi.VirtualHearingAid.SupportsCloudFeatures(), (fi.TinnitusManager.IsTinnitusSupported)));

                    var deviceModel = fi.CommServices.CommunicationsManager.GetDeviceModel(dormerex2Side);
                    deviceModel.IndicatorCommunicationsTaskInProgressChanged += OnIndicatorCommunicationsTaskInProgressChanged; // Used to stop indicator binding updating and throwing an error.
                }
            }

            // The base activation runs last, after the per-side adjustments are stored.
            base.SetActive();
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            // Removes the handler for every supported side, including sides skipped in SetActive.
            // Removing a handler that was never added leaves the event unchanged.
            foreach (Side dormerex2Side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                IFittingInstrument fi = GetInstrument(dormerex2Side);
                var deviceModel = fi.CommServices.CommunicationsManager.GetDeviceModel(dormerex2Side);

                deviceModel.IndicatorCommunicationsTaskInProgressChanged -= OnIndicatorCommunicationsTaskInProgressChanged;
            }
        }
        /// <summary>
        /// Returns null when the instrument has no indicators feature. Otherwise it keeps the order
        /// of _indicatorEvents and skips events the feature lacks: events A, B, C with only A and C
        /// present give [A, C].
        /// </summary>
        private IList<IIndicator> GetIndicators(Side side)
        {
            PRINOZO.VirtualFitting.Features.Indicators.IIndicatorsFeature indicatorsFeature = GetInstrument(side).VirtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.Indicators.IIndicatorsFeature>();

            if (indicatorsFeature == null)
            {
                return null;
            }

            List<IIndicator> indicatorsPerSide = new List<IIndicator>();

            foreach (IndicatorEvent indicatorEvent in _indicatorEvents)
            {
                IIndicator foundIndicator;

                if (indicatorsFeature.Indicators.TryGetValue(indicatorEvent, out foundIndicator))
                {
                    indicatorsPerSide.Add(foundIndicator);
                }
            }

            return indicatorsPerSide;
        }

        //The refactored code for refeshing adjustment view models.
        protected override void RefreshAdjustmentViewModels(bool refreshEnabledAdjustment)
        {
            // The enable view model is rebuilt only on request, while the stimulus view model
            // below is rebuilt on every call.
            if (refreshEnabledAdjustment)
            {
                EnabledAdjustment = RefreshAdjustmentViewModel(EnabledAdjustment,
                                                               new BooleanAdjustmentViewModelFactory { Name = Label, GetToolTip = GetAdjustmentToolTip },
                                                               GetEnabledAdjustment);
            }

            // Indicators are paired by their position in each side's list, not by event. For
            // example, left [A, C] and right [A] give pair 0 = (A, A) and pair 1 = (C, null).
            List<Pair<IIndicator>> indicatorPairList = new List<Pair<IIndicator>>();
            {
                foreach (Side dormerex2Side in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    IList<IIndicator> indicators = GetIndicators(dormerex2Side);

                    // A null list from GetIndicators ends the loop at once, so that side adds
                    // nothing to the pairs.
                    for (int i = 0; indicators != null && i < indicators.Count; i++)
                    {
                        if (i >= indicatorPairList.Count)
                        {
                            // New pairs start empty on both sides, so a side with fewer indicators
                            // leaves null in the later pairs.
                            indicatorPairList.Add(new Pair<IIndicator>(null, null)); // create pair
                        }

                        indicatorPairList[i].SetValue(dormerex2Side, indicators[i]);
                    }
                }

            }

            // A new factory carries the pair list just built; its mediator reads that list to name
            // the stimulus choices.
            StimulusAdjustment = RefreshAdjustmentViewModel(StimulusAdjustment,
                                                                new MultiIndicatorStimulusAdjustmentViewModelFactory(indicatorPairList) { },
                                                                GetStimulusAdjustment);

            // Notifies bindings by property name so views re-read these values after the
            // adjustment view models change.
            OnPropertyChanged("ProgramLabelEnabled");
            OnPropertyChanged("ProgramEnvironmentName");
            OnPropertyChanged("LeftProgramEnvironmentName");
            OnPropertyChanged("RightProgramEnvironmentName");
            OnPropertyChanged("IsLeftEnabled");
            OnPropertyChanged("IsRightEnabled");

            OnPropertyChanged("PreventManualChangesForSide");

            ((DelegateCommand)DemoCommand).FireCanExecuteChanged();
            ((DelegateCommand)PlayCommand).FireCanExecuteChanged();
        }

        protected override AdjustmentInfo<int> GetStimulusAdjustment(IFittingInstrument fi)
        {
            // Returns the adjustment stored for the instrument's side during SetActive.
            MultiIndicatorStimulusAdjustment adjustment = _multiIndicatorStimulusAdjustments.GetValue(fi.Side);

            // The undo text is the memory-change style text only when this row's main event is
            // MemoryChange; otherwise it is the general style text.
            string undoText = _indicatorAttributes.IndicatorEvent == IndicatorEvent.MemoryChange
                                  ? UITranslator.GetString(ProFitStringKeys.IndicatorStyleForMemoryChange)
                                  : UITranslator.GetString(ProFitStringKeys.IndicatorStyleGeneral);

            // The session-notes detail receives the adjustment name twice: once in displayed form
            // and once in normalized form.
            return CreateAdjustmentInfo(adjustment,
                                        new AdjustmentUndoTextInfo(undoText),
                                        SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.IndicatorLevel,
                                                                                                                  (ajs(), ajs(true))));

            // Adjustment Name
            string ajs(bool normalized = false)
            {
                // Builds the label, a space, then the stimulus text. The normalized variant uses
                // the normalized label and the normalized stimulus string.
                StringBuilder sb = new StringBuilder();
                sb.Append(normalized ? _indicatorAttributes.NormalizedLabel : Label);
                sb.Append(' ');
                sb.Append(normalized ? UITranslator.GetNormalizedString(ProFitStringKeys.IndicatorStimulus) : UITranslator.GetString(ProFitStringKeys.IndicatorStimulus));

                return sb.ToString();
            }
        }


        protected override void SubscribeToIndicatorEvents(IIndicator indicator)
        {
            base.SubscribeToIndicatorEvents(indicator);
            indicator.Level.PositionChanged += IndicatorLevel_PositionChanged;
            // PreCueEnabled can be null, so its handler is attached only when the control exists;
            // the unsubscribe method mirrors this check.
            if (indicator.PreCueEnabled != null)
            {
                indicator.PreCueEnabled.PositionChanged += PreCueEnabled_PositionChanged;
            }
        }

        protected override void UnsubscribeFromIndicatorEvents(IIndicator indicator)
        {
            base.UnsubscribeFromIndicatorEvents(indicator);
            indicator.Level.PositionChanged -= IndicatorLevel_PositionChanged;
            if (indicator.PreCueEnabled != null)
            {
                indicator.PreCueEnabled.PositionChanged -= PreCueEnabled_PositionChanged;
            }
        }

        #region Event Handlers
        /// <summary>
        /// GetIndicator supplies the primary indicator, and TrySetPosition copies its enabled
        /// position to each combined indicator on every supported side.
        /// </summary>
        protected override void Enable_PositionChanged(object sender, System.EventArgs e)
        {
            // Force Indicator Command's Enable option to be changed.
            base.Enable_PositionChanged(sender, e);

            foreach (Side dormerex2Side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                bool enabled = GetIndicator(dormerex2Side).Enabled.Position;
                GetIndicators(dormerex2Side).ForEach(indicator => indicator.Enabled.TrySetPosition(enabled));
            }
        }

        protected override void Enable_EnabledChanged(object sender, System.EventArgs e)
        {
            base.Enable_EnabledChanged(sender, e);

            // Force Indicator Command's Enable option to be changed.
            foreach (Side dormerex2Side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                // Copies the primary's availability, not its position, into the combined
                // indicators' enable controls.
                bool enabled = GetIndicator(dormerex2Side).Enabled.Enabled;
                GetIndicators(dormerex2Side).ForEach(indicator => indicator.Enabled.Enabled = enabled);
            }
        }

        protected override void Frequency_PositionMapChanged(object sender, System.EventArgs e)
        {
            base.Frequency_PositionMapChanged(sender, e);

            // Force Indicator Command's Frequency option to be changed.
            foreach (Side dormerex2Side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                // Reads the primary's frequency position after the base handler runs and tries to
                // apply it to each combined indicator.
                int frequencyPosition = GetIndicator(dormerex2Side).Frequency.Position;
                GetIndicators(dormerex2Side).ForEach(indicator => indicator.Frequency.TrySetPosition(frequencyPosition));
            }
        }

        void PreCueEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            foreach (Side dormerex2Side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                // The new position comes from the event itself and is applied to every combined
                // indicator on every supported side, whichever side raised it.
                bool preCueEnabled = e.NewPosition;
                GetIndicators(dormerex2Side).ForEach(indicator =>
                {
                    // Enabled is written first, so when the value is false the control is already
                    // disabled, and only SetPositionEvenIfDisabled can still store the position.
                    indicator.PreCueEnabled.Enabled = preCueEnabled;
                    indicator.PreCueEnabled.SetPositionEvenIfDisabled(preCueEnabled);
                });
            }
        }

        private void IndicatorLevel_PositionChanged(object sender, System.EventArgs e)
        {
            foreach (Side dormerex2Side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                int levelPosition = GetIndicator(dormerex2Side).Level.Position;
                // Example: the primary has style S at level 4. A combined indicator with style S
                // is set to level 4, while one with another style keeps its own level.
                IndicatorStyle style = GetIndicator(dormerex2Side).IndicatorStyle.Position;
                foreach (IIndicator indicator in GetIndicators(dormerex2Side))
                {
                    // Only change levels of indicators that are set to the same style
                    if (indicator.IndicatorStyle.Position == style)
                    {
                        indicator.Level.Position = levelPosition;
                    }
                }
            }
        }
        #endregion

    }
}
