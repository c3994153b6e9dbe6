/*
 * Coordinates fitting operations across both ears by passing them to the right and left side
 * contexts held in the shared FittingModel. Preset changes are applied to both sides inside one
 * binaural event transaction, and one preset-changed event is raised afterwards. Best fit first
 * decides which sides take part. It then either hands the work to a single side context, or runs
 * both sides in one transaction that shares a session-adjustment id, optionally followed by a
 * streaming target-match pass. The undo stacks are cleared afterwards when a maximum-gain preset
 * was involved.
 */
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;

namespace ProFit.Application.MVC;

public class BinauralContext : IFittingContext
{
    public FittingModel State { get; private set; }
    public BinauralContext(FittingModel state)
    {
        State = state;
    }

    private FittingDataManager FittingDataManager => State.FittingDataManager;

    /// <summary>
    /// True only when both the right and left contexts report themselves valid.
    /// </summary>
    public bool IsValidContext => State.RightContext.IsValidContext && State.LeftContext.IsValidContext; 

    /// <summary>
    /// Each side uses the variant that suppresses its own preset-changed event, so listeners get a
    /// single event with FittingSide.Binaural instead of two per-side events. That event fires only
    /// after the transaction has been disposed.
    /// </summary>
    public async Task SetCurrentPresetIndexAsync(int presetIndex)
    {
        using (FittingDataManager.CreateBinauralEventTransaction())
        {
            await State.RightContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(presetIndex).ConfigureAwait(true);
            await State.LeftContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(presetIndex).ConfigureAwait(true);
        }

        State.FirePresetChanged(presetIndex, FittingSide.Binaural);
    }

    public bool IsCurrentPresetEnabled => State.RightContext.IsCurrentPresetEnabled && State.LeftContext.IsCurrentPresetEnabled;
    public bool IsPresetAtIndexEnabled( int presetIndex) => State.RightContext.IsPresetAtIndexEnabled(presetIndex) && State.LeftContext.IsPresetAtIndexEnabled(presetIndex);
    /// <summary>
    /// In binaural mode the right side's index is reported. Any side value other than the three
    /// listed throws.
    /// </summary>
    public int CurrentPresetIndex => State.CurrentSide switch
    {
        FittingSide.Binaural => State.RightContext.CurrentPresetIndex,
        FittingSide.Right => State.RightContext.CurrentPresetIndex,
        FittingSide.Left => State.LeftContext.CurrentPresetIndex,
        _ => throw new Exception($"CurrentPresetIndex -- BinauralContext -- Invalid side fed in"),
    };

    public bool TryExecuteBestFit(BestFitMode bestFitMode, BestFitPromptConditions promptConditions =
                                                               BestFitPromptConditions.GainAboveRecommended |
                                                               BestFitPromptConditions.InputOutputAppliedOrUsersGainIsDifferent)
    {
        // Starts with both sides. For program best fit, the right side is checked first: if its
        // current tinnitus preset reports the stimulus as disabled, only Left is fitted; otherwise
        // the same check on the left leaves only Right. If a side has no virtual hearing aid, the
        // null-conditional yields null, which is not equal to false, so that side does not narrow
        // the choice.
        var validSidesForBinauralBestFit = FittingSide.Binaural;
        if (bestFitMode == BestFitMode.Programs)
        {
            if (State.RightContext.VirtualHearingAid?.GetComponent<ITinnitusFeature>().FeaturePresets[State.RightFittingInstrument.CurrentPresetIndex].IsStimulusEnabled() == false)
            {
                validSidesForBinauralBestFit = FittingSide.Left;
            }
            else if (State.LeftContext.VirtualHearingAid?.GetComponent<ITinnitusFeature>().FeaturePresets[State.LeftFittingInstrument.CurrentPresetIndex].IsStimulusEnabled() == false)
            {
                validSidesForBinauralBestFit = FittingSide.Right;
            }
        }

        var singleDevice = bestFitMode.IsSingle();
        var fittingInstrumentForBestFit = State.FittingInstruments.Where(fi => validSidesForBinauralBestFit.IsSideIncluded(fi.Side));
        // Computed before any fitting runs, so it reflects the presets as they were before best
        // fit. It is true if any included instrument's current preset is both enabled and set to
        // maximum omnidirectional gain.
        bool maxGainModeEnabled = fittingInstrumentForBestFit.Any(fi => fi.VirtualHearingAid.GetComponent<IMaximumGainDetectionService>().Presets[fi.CurrentPresetIndex].IsSetToMaximumOmnidirectionalGain &&
                                                             fi.IsPresetEnabled(fi.CurrentPresetIndex));

        // The finally block runs on every exit path, including the early return false after the
        // prompt and any exception.
        try
        {
            switch (validSidesForBinauralBestFit)
            {
                case FittingSide.Left: return State.LeftContext.TryExecuteBestFit(bestFitMode, promptConditions);
                case FittingSide.Right: return State.RightContext.TryExecuteBestFit(bestFitMode, promptConditions);
                case FittingSide.Binaural:
                    // Show the prompt if necessary, and return false if the user wants to stay in the hearing aid setup
                    if (!State.PromptForExperienceLevelModificationIfApplicable(validSidesForBinauralBestFit,
                            bestFitMode, promptConditions))
                    {
                        return false;
                    }

                    var undoText = BestFitter.GetUndoTextForBestFitMode(bestFitMode);
                    
                    bool targetMatchStreamingAdjustmentIfEnabled =
                        State.ShouldTargetMatchAudioStreamingWithUserPrompt(validSidesForBinauralBestFit, bestFitMode);

                    var bestFitSessionAdjustmentCategory = BestFitter.GetSessionAdjustmentCategoryForBestFitMode(bestFitMode);
                    // When streaming target matching will run, the session notes category also
                    // carries AudioStreaming, combined by bitwise OR.
                    if (targetMatchStreamingAdjustmentIfEnabled)
                    {
                        bestFitSessionAdjustmentCategory = bestFitSessionAdjustmentCategory |
                                                         SessionAdjustmentCategory.AudioStreaming;
                    }

                    // Make sure to wrap this in a single binaural transaction so that undo/redo will properly treat it as a single event
                    var eventTransactionContext = new EventTransactionContext(TransactionType.EditEvent)
                    {
                        SessionNotesAdjustmentContext = new SessionNotesAdjustmentContext(new SessionNotesAdjustmentDetails(
                            BestFitter.GetSessionNotesFeatureForBestFitMode(bestFitMode),
                            BestFitter.GetUndoTextStringKeyForBestFitMode(bestFitMode),
                            SessionAdjustmentCategory.BestFit,
                            null,
                            bestFitSessionAdjustmentCategory,
                            singleDevice
                                ? fittingInstrumentForBestFit.First().CurrentPresetIndex
                                : null), FittingSide.Binaural),
                        UndoText = undoText

                    };

                    // Both sides' best fits share one Guid so the session adjustment covers both
                    // ears, while the streaming pass gets a separate Guid. All of these run inside
                    // the single transaction built above, so undo treats them as one event.
                    using (FittingDataManager.CreateBinauralEventTransaction(eventTransactionContext))
                    {
                        Guid sessionAdjustmentId = Guid.NewGuid();
                        State.RightContext.DoBestFit(bestFitMode, true, State.RightFittingInstrument.BestFitter, sessionAdjustmentId);
                        State.LeftContext.DoBestFit(bestFitMode, true, State.LeftFittingInstrument.BestFitter, sessionAdjustmentId);
                        
                        // Targeted match streaming enhancement
                        if (targetMatchStreamingAdjustmentIfEnabled)
                        {
                            Guid sessionAdjustmentIdForTargetMatchingEnhancement = Guid.NewGuid();
                            State.RightContext.DoBestFit(BestFitMode.ProgramWithAudioStreaming, true,
                                State.RightFittingInstrument.BestFitter, sessionAdjustmentIdForTargetMatchingEnhancement);
                            State.LeftContext.DoBestFit(BestFitMode.ProgramWithAudioStreaming, true,
                                State.LeftFittingInstrument.BestFitter, sessionAdjustmentIdForTargetMatchingEnhancement);
                        }
                    }

                    return true;
                default: return false;
            }
        }
        finally
        {
            // Clearing here means the best fit just performed, and anything earlier, can no longer
            // be undone.
            if (maxGainModeEnabled)
            {
                GlobalFittingData.Instance.UndoMgr.ClearStacks();
            }
        }
    }
}
