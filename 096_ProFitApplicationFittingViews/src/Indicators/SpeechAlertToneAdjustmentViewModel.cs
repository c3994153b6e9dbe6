using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Represent a simple on/off category of SpeechAlertTone
    /// </summary>
    public class SpeechAlertToneAdjustmentViewModel : PropertyChangedViewModel, IDisposable
    {
        private readonly Pair<List<IIndicator>> _indicatorsWithSpeechAlertTonePerSide;
        private readonly CompositeIndicatorViewModel _parentVM;
        private readonly IEventTransactionManager _transactionManager;
        /// <summary>
        /// Used to determine if the Speech Alert Tone is related to Telephone.
        /// </summary>
        /// <remarks>
        /// When it is related to Telephone, the value should be set to true. <br/>
        /// When it is not, keep it null to consider all types of Speech Alert Tone.
        /// </remarks>
        private readonly bool? _isTelephoneRelated;

        private readonly object _isSelectedLock = new object();

        /// <summary>
        /// Constructs a new instance of the <see cref="SpeechAlertToneAdjustmentViewModel"/> class
        /// </summary>
        /// <param name="eventTransactionManager">The event transaction manager</param>
        /// <param name="indicatorsWithSpeechAlertTonePerSide">The corresponding indicators per side</param>
        /// <param name="parentVM">The parent view model that contains the SpeechAlertTone setting category</param>
        /// <param name="isTelephoneRelated">Determines if the Speech Alert Tone setting is related to Telephone</param>
        public SpeechAlertToneAdjustmentViewModel(IEventTransactionManager eventTransactionManager, Pair<List<IIndicator>> indicatorsWithSpeechAlertTonePerSide, CompositeIndicatorViewModel parentVM, bool? isTelephoneRelated)
        {
            _transactionManager = eventTransactionManager;
            _indicatorsWithSpeechAlertTonePerSide = indicatorsWithSpeechAlertTonePerSide;
            _parentVM = parentVM;
            _isTelephoneRelated = isTelephoneRelated;
            // Subscriptions here are mirrored one for one in Dispose; any handler added here must
            // also be removed there, or the indicators keep this view-model alive after it is
            // dropped.
            foreach (IIndicator indicator in _indicatorsWithSpeechAlertTonePerSide.SelectMany(x => x))
            {
                // Enabled and PreCueEnabled positions share one handler, since both only trigger a
                // refresh of the three bound properties.
                indicator.Enabled.PositionChanged += Adjustment_PositionChanged;

                // the IndicatorPhrase adjustment in the IIndicator interface can be null
                if (indicator.IndicatorPhrase != null)
                {
                    indicator.IndicatorPhrase.PositionChanged += IndicatorPhrase_PositionChanged;
                }

                // EnabledChanged is watched as well as the position, because IsEnabled reads the
                // pre-cue adjustment's Enabled flag, which can change while its position does not.
                indicator.PreCueEnabled.EnabledChanged += Adjustment_EnabledChanged;
                indicator.PreCueEnabled.PositionChanged += Adjustment_PositionChanged;
            }
        }

        /// <summary>
        /// A phrase change only re-raises notifications; the relevant set of adjustments is rebuilt
        /// on each property read, so nothing is cached here.
        /// </summary>
        private void IndicatorPhrase_PositionChanged(object sender, PositionChangedEventArgs<IndicatorPhrase> e)
        {
            RefreshContext();
        }

        private void Adjustment_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            RefreshContext();
        }
        private void Adjustment_EnabledChanged(object sender, EventArgs e)
        {
            RefreshContext();
        }

        /// <summary>
        /// Informs the view-model to refresh its state
        /// </summary>
        /// <remarks>
        /// IsAvailable relies on overall indicator state, not this VM's 'IsAvailable', thus this VM's state must be manually refreshed.
        /// </remarks>
        public void RefreshContext()
        {
            // All three properties are raised together because each recomputes the relevant
            // adjustments from current indicator state.
            OnPropertyChanged(nameof(IsAvailable));
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged(nameof(IsSelected));
        }

        /// <summary>
        /// Disposes the view-model
        /// </summary>
        public void Dispose()
        {
            foreach (IIndicator indicator in _indicatorsWithSpeechAlertTonePerSide.SelectMany(x => x))
            {
                indicator.Enabled.PositionChanged -= Adjustment_PositionChanged;

                // The same null check as at subscription time, so unsubscription only touches
                // phrases that were subscribed to.
                if (indicator.IndicatorPhrase != null)
                {
                    indicator.IndicatorPhrase.PositionChanged -= IndicatorPhrase_PositionChanged;
                }

                indicator.PreCueEnabled.EnabledChanged -= Adjustment_EnabledChanged;
                indicator.PreCueEnabled.PositionChanged -= Adjustment_PositionChanged;
            }
        }

        /// <summary>
        /// Gets the relevant adjustments for this view-model
        /// </summary>
        /// <returns>The relevant adjustments</returns>
        /// <remarks>
        /// Relevant Adjustments are the pre-cue adjustments of the enabled indicators of their respective side.
        /// </remarks>
        private Pair<List<IAdjustment<bool>>> GetRelevantAdjustmentsPerSide()
        {
            Pair<List<IAdjustment<bool>>> enabledAdjustments = new Pair<List<IAdjustment<bool>>>();
            // Sides not supported by the pair are skipped, so their entry in the result keeps its
            // default value.
            foreach (Side side in _indicatorsWithSpeechAlertTonePerSide.SupportedSide.GetDormerex2SingleSideIterator())
            {
                List<IAdjustment<bool>> sideEnabledAdjustments = new List<IAdjustment<bool>>();
                foreach (IIndicator indicator in _indicatorsWithSpeechAlertTonePerSide[side])
                {
                    if (indicator.Enabled.Position)
                    {
                        // With a null filter every enabled indicator counts; only a true or false
                        // filter drops memory-change indicators of the other kind.
                        if (_isTelephoneRelated != null)
                        {
                            // Only memory-change indicators bound to a preset are filtered; all
                            // other indicator types pass regardless of the telephone filter.
                            bool isMemoryChangeIndicator = indicator.PresetIndex != null && indicator.IndicatorType == IndicatorEvent.MemoryChange;

                            if (isMemoryChangeIndicator && _isTelephoneRelated.Value != IsTelephoneRelated(indicator, side))
                            {
                                continue;
                            }
                        }

                        sideEnabledAdjustments.Add(indicator.PreCueEnabled);
                    }
                }
                enabledAdjustments[side] = sideEnabledAdjustments;
            }
            return enabledAdjustments;
        }

        /// <summary>
        /// PresetIndex is used as an index into FeaturePresets, so it must stay within that list
        /// for the given side.
        /// </summary>
        private bool IsTelephoneRelated(IIndicator indicator, Side side)
        {
            IEnvironmentsFeature envsFeature = _parentVM.Instruments[side].VirtualHearingAid.GetComponent<IEnvironmentsFeature>();
            return (indicator.PresetIndex != null) && envsFeature.FeaturePresets[(int)indicator.PresetIndex].Environment.Position.IsTelephoneRelatedEnvironment;
        }

        /// <summary>
        ///     Gets a value indicating whether this view-model is available
        /// </summary>
        /// <remarks>
        ///     This view-model is available when at least one side has relevant adjustments
        ///     <para></para>
        ///     Being available means that this view-model can be queried at any point for updated availability,
        ///         enabled, and position values during the lifetime of the object since this isn't a one time evaluation
        /// </remarks>
        public bool IsAvailable
        {
            // False when no side has an enabled indicator passing the filter, which is also the
            // case where the IsSelected setter cannot run.
            get { return GetRelevantAdjustmentsPerSide().Any(a => a.Count > 0); }
        }

        /// <summary>
        ///     Gets a value indicating whether this view-model is enabled
        /// </summary>
        /// <remarks>
        ///     This view-model is enabled when the category is selected and at least one of the
        ///     relevant adjustments is enabled
        /// </remarks>
        public bool IsEnabled
        {
            get {
                // A category that is not selected makes this false even if some pre-cue adjustment
                // is enabled.
                return IsCategorySelected && GetRelevantAdjustmentsPerSide().SelectMany(x => x).Any(a => a.Enabled);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this view-model is selected
        /// </summary>
        /// <remarks>
        ///     This view-model is selected when at least one of the underlying adjustmets
        ///     has a value of 'true', but not necessarily enabled
        /// </remarks>
        public bool IsSelected
        {
            get
            {
                // The getter takes the same lock as the setter, so a read cannot see adjustments
                // partly updated by a set.
                lock (_isSelectedLock)
                {
                    return IsCategorySelected && GetRelevantAdjustmentsPerSide().SelectMany(x => x).Any(a => a.Position);
                }
            }
            set
            {
                lock (_isSelectedLock)
                {
                    Pair<ValueTuple<string, string>> oldAdjValue = new Pair<ValueTuple<string, string>>();
                    Pair<ValueTuple<string, string>> oldNormAdjValue = new Pair<ValueTuple<string, string>>();
                    Pair<List<IAdjustment<bool>>> enabledAdjustments = GetRelevantAdjustmentsPerSide();
                    // Throws if no side has a relevant adjustment, so the setter needs at least one
                    // relevant adjustment on some side; labels are taken from the first such
                    // adjustment for both sides.
                    IAdjustment<bool> firstBoolAdjustment = enabledAdjustments.SelectMany(x => x).First();
                    // The current value is the OR over both sides, the same rule the getter uses
                    // without the category check.
                    bool currentpos = enabledAdjustments.SelectMany(x => x).Any(a => a.Position);
                    string currlabel = firstBoolAdjustment.GetCatLabelForPosition(currentpos);
                    string newlabel = firstBoolAdjustment.GetCatLabelForPosition(value);
                    string currnlabel = firstBoolAdjustment.GetNormalizedCatLabelForPosition(currentpos);
                    string newnlabel = firstBoolAdjustment.GetNormalizedCatLabelForPosition(value);

                    // List<int> containing hashcode of all Adjustments per Side
                    // to be used in post processing
                    Pair<List<int>> adjustmentHashCodes = new Pair<List<int>>();
                    // Hash codes are taken before the positions change, so the session note can
                    // refer to the adjustments as they were at change time.
                    enabledAdjustments.ForEachSide((adjustmentList, side) => {
                        adjustmentHashCodes[side] = adjustmentList.Select(a => a.GetHashCode()).ToList();
                    });

                    // Before/after labels are recorded only for sides whose indeterminate-state
                    // adjustment exists; other sides stay at default.
                    if (_parentVM?.EnabledAdjustmentWithIndeterminateState?.LeftAdjustment != null)
                    {
                        oldAdjValue.Left = (currlabel, newlabel);
                        oldNormAdjValue.Left = (currnlabel, newnlabel);
                    }
                    if (_parentVM?.EnabledAdjustmentWithIndeterminateState?.RightAdjustment != null)
                    {
                        oldAdjValue.Right = (currlabel, newlabel);
                        oldNormAdjValue.Right = (currnlabel, newnlabel);
                    }
                                    
                    EventTransactionContext context = new EventTransactionContext(TransactionType.All)
                    {
                        SessionNotesAdjustmentContext = new BeforeAfterSessionNotesAdjustmentContext(
                            SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.SpeechAlertToneAdjustment, ($"{getLabel(false)}", $"{getLabel(true)}")),
                            oldAdjValue.SupportedSide,
                            adjustmentHashCodes,
                            oldAdjValue,
                            oldNormAdjValue),
                        UndoText = UITranslator.GetString(ProFitStringKeys.Indicator_SpeechAlertTone)
                    };
                    // All position writes happen inside one binaural transaction, so undo and
                    // session notes treat them as a single change.
                    using (_transactionManager.CreateBinauralEventTransaction(context))
                    {
                        foreach (IAdjustment<bool> adj in enabledAdjustments.SelectMany(x => x))
                        {
                            adj.Position = value;
                        }
                    }
                }
            }
        }

        private bool IsCategorySelected
        {
            get
            {
                INullableBooleanAdjustmentViewModel leftAdj = _parentVM?.EnabledAdjustmentWithIndeterminateState?.LeftAdjustment;
                INullableBooleanAdjustmentViewModel rightAdj = _parentVM?.EnabledAdjustmentWithIndeterminateState?.RightAdjustment;
                // A null IsSelected (indeterminate state) counts as selected; a missing side
                // adjustment counts as not selected.
                return (leftAdj != null && (leftAdj.IsSelected ?? true)) || (rightAdj != null && (rightAdj.IsSelected ?? true));
            }
        }

        /// <summary>
        /// The parameter picks the normalized or the display label, e.g. false gives the parent
        /// Label, a space, then the translated tone name.
        /// </summary>
        private string getLabel(bool normalized = false)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(normalized ? _parentVM.NormalizedLabel : _parentVM.Label);
            sb.Append(' ');
            sb.Append(normalized ? UITranslator.GetNormalizedString(ProFitStringKeys.Indicator_SpeechAlertTone) : UITranslator.GetString(ProFitStringKeys.Indicator_SpeechAlertTone));
            return sb.ToString();
        }
    }
}
