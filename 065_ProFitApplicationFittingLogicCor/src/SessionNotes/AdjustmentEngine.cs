/*
 * Records the adjustments made during a fitting session, one side at a time, and publishes the
 * notable ones to a session notes model. Each bound instrument gives a side its virtual hearing
 * aid, preset linking feature and hash-code-to-name map. Incoming adjustment contexts first reset
 * trackers whose categories overlap. They then either move or reset existing trackers, or fold
 * into a matching tracker or a new one. Undo and redo events from the global undo manager move
 * contexts between each tracker's active and inactive stacks, keyed by undo synchronization id.
 * After each change, the notable left and right trackers are merged into binaural models and
 * handed to the session notes on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    public class AdjustmentEngine : IDisposable, ISessionNotesAdjustmentEngine
    {
        #region Fields

        /// <summary>
        /// Per-side instrument, filled by BindToInstrument; later reads for a side that was never
        /// bound get whatever the pair holds for it.
        /// </summary>
        private readonly Pair<IFittingInstrument> _fittingInstruments = new Pair<IFittingInstrument>();
        private readonly Pair<IPresetLinkingFeature> _presetLinkingFeatures = new Pair<IPresetLinkingFeature>();
        /// <summary>
        /// Per-side map from adjustment hash code to adjustment name, filled once at binding and
        /// shared by reference with every tracker created for that side.
        /// </summary>
        private readonly Pair<Dictionary<Int32, String>> _adjustmentMaps = new Pair<Dictionary<Int32, String>>();
        /// <summary>
        /// One list for both sides; each tracker covers a single side, so a binaural adjustment
        /// produces or updates one tracker per side.
        /// </summary>
        private readonly List<AdjustmentTracker> _monauralAdjustmentTrackers = new List<AdjustmentTracker>();

        private readonly Object _sessionAdjustmentBeginEndLock = new Object();
        private readonly Object _lockActivated = new Object();

        /// <summary>
        /// Sync ids last seen on top of the redo and undo stacks; trackers are only asked to move
        /// contexts when a top id differs from these.
        /// </summary>
        private Guid? _previousRedoSynchronizationId;
        private Guid? _previousUndoSynchronizationId;
        /// <summary>
        /// Nesting depth of BeginSessionAdjustment/EndSessionAdjustment; while above zero, undo and
        /// redo stack events are ignored.
        /// </summary>
        private Int32 _adjustmentsInProgress;
        private Boolean _isActivated;

        #endregion

        #region Properties

        /// <summary>
        /// Read from the global singleton on every access, so Initialize and Dispose only pair
        /// their subscriptions if the same manager is in place at both times.
        /// </summary>
        private IUndoManager UndoManager
        {
            get { return GlobalFittingData.Instance.UndoMgr; }
        }

        #endregion

        #region ISessionNotesAdjustmentEngine

        /// <summary>
        /// Raised on the UI dispatcher after SessionNotes has received the new adjustment list.
        /// </summary>
        public event EventHandler UpdatesProcessed;

        /// <summary>
        /// Must be set before any publish runs while activated, because the dispatched update calls
        /// UpdateAdjustments on it.
        /// </summary>
        public SessionNotesModel SessionNotes
        {
            get;
            set;
        }

        public Boolean IsActivated
        {
            get
            {
                // Guarded by the same lock that Activate takes; Monitor locks are reentrant, so
                // the nested lock in Activate does not block.
                lock (_lockActivated)
                {
                    return _isActivated;
                }
            }
            private set
            {
                lock (_lockActivated)
                {
                    if (_isActivated != value)
                        _isActivated = value;
                }
            }
        }

        public void Initialize()
        {
            // The same handler serves both stacks, because it re-reads both stack tops each time.
            UndoManager.UndoStackChanged += UndoMgr_UndoRedoStackChanged;
            UndoManager.RedoStackChanged += UndoMgr_UndoRedoStackChanged;
            UndoManager.RedoStackCleared += UndoMgr_RedoStackCleared;

            // Reads the instruments bound so far, so binding has to come first for them to count.
            // If every bound source is a loaded session, the engine stays inactive, and trackers
            // accumulate without publishing until Activate.
            IsActivated = _fittingInstruments.Any(fi => !fi.Source.IsLoadedSession());
        }

        public void Activate()
        {
            lock (_lockActivated)
            {
                IsActivated = true;
            }

            // Publishes whatever the trackers gathered while the engine was inactive.
            UpdateSessionNotes();
        }

        public void Reset()
        {
            // Drops all tracker history, including undo/redo state, then publishes an empty list
            // if active.
            _monauralAdjustmentTrackers.Clear();
            UpdateSessionNotes();
        }

        public void BindToInstrument(IFittingInstrument fittingInstrument)
        {
            fittingInstrument.ThrowIfNull("fittingInstrument");

            Side side = fittingInstrument.Side;

            // A second bind for the same side replaces the earlier instrument.
            _fittingInstruments[side] = fittingInstrument;

            // Without a virtual hearing aid, the side's linking feature and map keep their
            // previous values, null on a fresh engine, and trackers for that side get that map.
            if (fittingInstrument.VirtualHearingAid != null)
            {
                _presetLinkingFeatures[side] = fittingInstrument.VirtualHearingAid.GetComponent<IPresetLinkingFeature>();

                _adjustmentMaps[side] = new Dictionary<Int32, String>();
                // Walks the hearing aid's features once here; adjustments added later are not in
                // the map, and their names are dropped in GetNormalizedFeatureAdjustmentNames.
                AdjustmentFinder.RecursivelyAddAllFeatureAdjustments(fittingInstrument.VirtualHearingAid, _adjustmentMaps[side]);
            }
        }

        public void BeginSessionAdjustment()
        {
            lock (_sessionAdjustmentBeginEndLock)
            {
                // Each call must be matched by one EndSessionAdjustment, or the counter never
                // returns to zero and undo events stay suppressed.
                _adjustmentsInProgress++;
            }
        }

        public void EndSessionAdjustment(ISessionNotesAdjustmentContext context = null)
        {
            lock (_sessionAdjustmentBeginEndLock)
            {
                // Only the outermost End processes a context, and only its own. For example,
                // Begin, Begin, End(a), End(b) takes the count 2→1 and drops a, then 1→0 and
                // processes b.
                _adjustmentsInProgress--;

                if (_adjustmentsInProgress == 0)
                {
                    if (context?.Details != null)
                    {
                        // Runs while the Begin/End lock is held, so a concurrent Begin waits until
                        // the processing, including the publish, finishes.
                        ProcessSessionAdjustment(context);
                    }
                }
            }
        }

        /// <summary>
        /// Processes a created session notes adjustment for the current fitting instrument.
        /// </summary>
        public void ProcessSessionAdjustment(ISessionNotesAdjustmentContext newAdjustmentContext)
        {
            // A null context or details leaves everything untouched and publishes nothing.
            if (newAdjustmentContext?.Details == null)
                return;

            // Clears trackers whose reset categories overlap the new adjustment first.
            // updateSessionNotes is false so that only the single publish at the end happens.
            ResetSessionAdjustmentsByCategory(
                resetCategory: newAdjustmentContext.Details.Category,
                side: newAdjustmentContext.Side,
                presetIndex: newAdjustmentContext.Details.PresetIndex,
                subType: newAdjustmentContext.Details.SubType,
                undoSyncId: newAdjustmentContext.UndoSynchronizationId,
                updateSessionNotes: false);

            if (newAdjustmentContext is PresetMoveCopySessionNotesAdjustmentContext presetContext)
            {
                // Refresh the notable status of the preset moved to, as comparisons may have 
                // been performed in the context of the previous preset
                if (newAdjustmentContext.Details.Category == SessionAdjustmentCategory.PresetCopy)
                {
                    // A copy overwrites the destination preset, so trackers on that preset are
                    // marked reset under the copy's sync id, which lets undo restore them.
                    foreach (AdjustmentTracker tracker in _monauralAdjustmentTrackers)
                    {
                        Int32? trackerPresetIndex = tracker.PresetIndex;
                        Int32? copyMoveToIndex = presetContext.CopyMoveToIndex;

                        if (trackerPresetIndex == copyMoveToIndex && presetContext.Side.IsSideIncluded(tracker.Side))
                        {
                            tracker.Reset(presetContext.UndoSynchronizationId);
                        }
                    }
                }

                // Update adjustment trackers to use the data of the preset we're moving from / to
                if (newAdjustmentContext.Details.Category == SessionAdjustmentCategory.PresetMove)
                {
                    // A move swaps presets. For example, moving 1 to 3 sends a tracker on 3 to
                    // preset 1 and a tracker on 1 to preset 3. The else-if keeps a tracker from
                    // being shifted twice.
                    foreach (AdjustmentTracker tracker in _monauralAdjustmentTrackers)
                    {
                        if (tracker.PresetIndex == presetContext.CopyMoveToIndex && presetContext.Side.IsSideIncluded(tracker.Side))
                        {
                            // Pushes onto the tracker's preset stack, so PresetIndex reports the
                            // new index and undo can pop it back. Value requires both move indexes
                            // to be set.
                            tracker.UpdatePreset(presetContext.CopyMoveFromIndex.Value, presetContext.UndoSynchronizationId);
                        }
                        else if (tracker.PresetIndex == presetContext.CopyMoveFromIndex && presetContext.Side.IsSideIncluded(tracker.Side))
                        {
                            tracker.UpdatePreset(presetContext.CopyMoveToIndex.Value, presetContext.UndoSynchronizationId);
                        }
                    }
                }
            }
            else if (newAdjustmentContext is FeatureResetSessionNotesAdjustmentContext resetContext)
            {
                // Sometime feature trackers have specific information about the presets 
                // they're dealing with, so look for those too. Only some adjustments that
                // are considered notable will actually be tracked, but we want to ensure we catch them all
                foreach (AdjustmentTracker tracker in _monauralAdjustmentTrackers)
                {
                    // Matches by feature and side only; the category and adjustment name are not
                    // compared here.
                    if (tracker.Details.Feature == resetContext.Details.Feature && resetContext.Side.IsSideIncluded(tracker.Side))
                    {
                        // When the reset names a preset, trackers for other presets are skipped; a
                        // reset without a preset clears that feature on every preset.
                        if (resetContext.Details.PresetIndex != null && tracker.Details.PresetIndex != resetContext.Details.PresetIndex)
                        {
                            continue;
                        }

                        tracker.Reset(resetContext.UndoSynchronizationId);
                    }
                }
            }
            else if (newAdjustmentContext.Details.Feature != SessionNotesFeature.ProgramAssignment)
            {
                // Features need to be compared independently between each fitting side because each side could
                // have had the adjustment applied under different circumstances such as preset or preset linking
                foreach (Side monauralSide in newAdjustmentContext.Side.GetDormerex2SingleSideIterator())
                {
                    // Each single side gets its own clone, so linking and preset checks are
                    // evaluated per side.
                    SessionNotesAdjustmentContext monauralAdjustment = newAdjustmentContext.Clone(monauralSide);

                    // Determine if the adjustment pertains to a linked preset or not
                    Boolean isLinked = false;
                    IPresetLinkingFeature linkingPresetFeature = _presetLinkingFeatures[monauralSide];

                    // Linking only applies when the side has a linking feature and the adjustment
                    // is linkable and names a preset.
                    if (linkingPresetFeature != null && monauralAdjustment.Details.PresetIndex.HasValue && monauralAdjustment.Details.Linkable)
                    {
                        Boolean isNormalPreset = true;

                        // With one-way linking active, only the instrument's normal preset can
                        // count as linked; adjustments on other presets stay unlinked even if
                        // those presets are in the linked set.
                        if (linkingPresetFeature.IsOneWayPresetLinkingActive.Position)
                        {
                            Int32 normalIndex = _fittingInstruments[monauralSide].VirtualHearingAid.GetStarNormalPresetIndex();

                            isNormalPreset = monauralAdjustment.Details.PresetIndex.Value == normalIndex;
                        }

                        isLinked = isNormalPreset && linkingPresetFeature
                            .GetLinkedPresetIndexes()
                            .Contains(monauralAdjustment.Details.PresetIndex.Value);
                    }

                    // If the adjustment is already being tracked, update it; otherwise, create and insert a new adjustment tracker
                    if (_monauralAdjustmentTrackers.FirstOrDefault(x => x.TryCombineAdjustment(monauralAdjustment, isLinked)) == null)
                    {
                        // When the instrument pair does not include this side, the instrument data
                        // is taken from the side given by SupportedSide.ForceMonaural(Side.Right).
                        // The tracker's own Side still comes from the context.
                        Side side = _fittingInstruments.SupportedSide.IsSideIncluded(monauralSide) ? monauralSide : _fittingInstruments.SupportedSide.ForceMonaural(Side.Right);

                        AdjustmentTracker newTracker;
                        // The context's runtime type chooses the tracker subclass; any other
                        // context type gets the base tracker.
                        if (monauralAdjustment is BeforeAfterSessionNotesAdjustmentContext baContext)
                        {
                            newTracker = new BeforeAfterAdjustmentTracker(
                                context: baContext,
                                virtualHearingAid: _fittingInstruments[side].VirtualHearingAid,
                                adjustmentMap: _adjustmentMaps[side],
                                isLinked: isLinked);
                        }
                        else if (monauralAdjustment is UpDownSessionNotesAdjustmentContext udContext)
                        {
                            newTracker = new UpDownAdjustmentTracker(
                                context: udContext,
                                virtualHearingAid: _fittingInstruments[side].VirtualHearingAid,
                                adjustmentMap: _adjustmentMaps[side],
                                isLinked: isLinked);
                        }
                        else
                        {
                            newTracker = new AdjustmentTracker(
                                context: monauralAdjustment,
                                virtualHearingAid: _fittingInstruments[side].VirtualHearingAid,
                                adjustmentMap: _adjustmentMaps[side],
                                isLinked: isLinked);
                        }

                        _monauralAdjustmentTrackers.Add(newTracker);
                    }
                }
            }

            // Always publishes once per processed context, whichever branch ran.
            UpdateSessionNotes();
        }

        public void ResetSessionAdjustmentsByCategory(
            SessionAdjustmentCategory resetCategory,
            FittingSide side,
            Int32? presetIndex = null,
            Int32? subType = null,
            Guid? undoSyncId = null,
            Boolean updateSessionNotes = true)
        {
            // The category None skips every reset but still publishes when requested.
            // ResetByCategory is a flag set; a tracker matches if it shares any flag with
            // resetCategory.
            if (resetCategory != SessionAdjustmentCategory.None)
            {
                // With no preset given, every tracker that matches by category, side and optional
                // subtype is reset, whatever its preset.
                if (presetIndex == null)
                {
                    foreach (AdjustmentTracker tracker in _monauralAdjustmentTrackers)
                    {
                        if ((tracker.Details.ResetByCategory & resetCategory) != 0 && side.IsSideIncluded(tracker.Side))
                        {
                            if (subType != null && tracker.Details.SubType != subType)
                            {
                                continue;
                            }

                            // Without a sync id the marker carries Guid.Empty, so undo or redo
                            // only moves it when a stack top also carries Guid.Empty.
                            tracker.Reset(undoSyncId ?? Guid.Empty);
                        }
                    }
                }
                else // We are resetting by an instrument setting
                {
                    foreach (AdjustmentTracker tracker in _monauralAdjustmentTrackers)
                    {
                        if ((tracker.Details.ResetByCategory & resetCategory) != 0 && side.IsSideIncluded(tracker.Side))
                        {
                            // Check for preset mismatch -- if the tracker cares about presets, make sure they're the same
                            if (tracker.PresetIndex != null && tracker.Details.PresetIndex != presetIndex)
                            {
                                continue;
                            }

                            if (subType != null && tracker.Details.SubType != subType)
                            {
                                continue;
                            }

                            tracker.Reset(undoSyncId ?? Guid.Empty);
                        }
                    }
                }
            }

            if (updateSessionNotes)
            {
                UpdateSessionNotes();
            }
        }

        public void Dispose()
        {
            // Only detaches from the undo manager; trackers and subscribers to UpdatesProcessed
            // are left as they are.
            UndoManager.UndoStackChanged -= UndoMgr_UndoRedoStackChanged;
            UndoManager.RedoStackChanged -= UndoMgr_UndoRedoStackChanged;
            UndoManager.RedoStackCleared -= UndoMgr_RedoStackCleared;
        }

        #endregion

        #region Private Methods
        private void UpdateSessionNotes()
        {
            // While inactive nothing is sent, but trackers keep their state for the publish that
            // Activate makes.
            if (IsActivated == false)
                return;

            Pair<IEnumerable<SessionAdjustmentModel>> sessionAdjustments = new Pair<IEnumerable<SessionAdjustmentModel>>();

            // The query is lazy: Any() below and the later AddRange or foreach each run it again
            // and build fresh models.
            IEnumerable<SessionAdjustmentModel> leftAdjustments = _monauralAdjustmentTrackers.Where(x => x.Side == Side.Left && x.IsNotable).Select(x => x.CreateSessionAdjustmentModel());
            // A side with no notable trackers is stored as null, and SupportedSide on this pair
            // then decides which lists are merged.
            sessionAdjustments[Side.Left] = leftAdjustments.Any() ? leftAdjustments : null;

            IEnumerable<SessionAdjustmentModel> rightAdjustments = _monauralAdjustmentTrackers.Where(x => x.Side == Side.Right && x.IsNotable).Select(x => x.CreateSessionAdjustmentModel());
            sessionAdjustments[Side.Right] = rightAdjustments.Any() ? rightAdjustments : null;

            List<SessionAdjustmentModel> combinedAdjustments = new List<SessionAdjustmentModel>();

            if (sessionAdjustments.SupportedSide != FittingSide.None)
            {
                // Starts from the left list, or the right list when the left one is null.
                combinedAdjustments.AddRange(sessionAdjustments[Side.Left] ?? sessionAdjustments[Side.Right]);

                // In the binaural case the left list is already in place, and each right
                // adjustment either merges into an equivalent left entry or is appended.
                if (sessionAdjustments.SupportedSide == FittingSide.Binaural)
                {
                    foreach (SessionAdjustmentModel adjustment in sessionAdjustments[Side.Right])
                    {
                        // Only the first equivalent entry is merged; later entries, including
                        // earlier merges, can also be matched because merged models replace their
                        // slot.
                        int counterpartIndex = combinedAdjustments.FindIndex(a => a.IsEquivalentTo(adjustment));

                        if (counterpartIndex > -1)
                        {
                            SessionAdjustmentModel counterpart = combinedAdjustments[counterpartIndex];

                            // The right name comes first and Distinct collapses equal names. Right
                            // "Speech" with left "Music" gives "Speech / Music", and two "Music"
                            // names give "Music".
                            List<string> programNames = new List<string>()
                            {
                                adjustment.ProgramName,
                                counterpart.ProgramName
                            };

                            List<string> programNamesNormalized = new List<string>()
                            {
                                adjustment.ProgramNameNormalized,
                                counterpart.ProgramNameNormalized
                            };

                            // Apart from the side, program names and linked flag, every field
                            // comes from the left counterpart; the merged entry is linked if
                            // either side was.
                            SessionAdjustmentModel newOne = new SessionAdjustmentModel(
                                feature: counterpart.Feature,
                                side: FittingSide.Binaural,
                                description: counterpart.Description,
                                descriptionNormalized: counterpart.DescriptionNormalized,
                                dormerex2Names: counterpart.DORMEREX2Names,
                                programIndex: counterpart.ProgramIndex,
                                programName: string.Join(" / ", programNames.Distinct()),
                                programNameNormalized: string.Join(" / ", programNamesNormalized.Distinct()),
                                isLinked: counterpart.IsLinked || adjustment.IsLinked);

                            combinedAdjustments[counterpartIndex] = newOne;
                        }
                        else
                        {
                            // Right-only adjustments stay monaural with their right side.
                            combinedAdjustments.Add(adjustment);
                        }
                    }
                }
            }

            // Runs asynchronously on the UI thread; the captured list is built fresh for each
            // call.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                SessionNotes.UpdateAdjustments(combinedAdjustments);
                UpdatesProcessed?.Invoke(this, EventArgs.Empty);
            }));
        }
        #endregion

        #region Event Handlers

        private void UndoMgr_UndoRedoStackChanged(object sender, EventArgs e)
        {
            // Skipped during Begin/End brackets, and the remembered ids are not refreshed, so the
            // next event compares against the ids seen before the bracket.
            if (_adjustmentsInProgress > 0)
                return;

            Guid? redoSynchronizationId = null;
            Guid? undoSynchronizationId = null;

            if (UndoManager.UndoStack.Count() > 0)
            {
                undoSynchronizationId = UndoManager.UndoStack.Peek().UndoSyncId;
            }

            if (UndoManager.RedoStack.Count() > 0)
            {
                redoSynchronizationId = UndoManager.RedoStack.Peek().UndoSyncId;
            }

            // Acts only when a present top id is new. For example, undoing an adjustment with id A
            // puts A on top of the redo stack, and trackers then move contexts up to A from active
            // to inactive.
            if ((redoSynchronizationId.HasValue && redoSynchronizationId != _previousRedoSynchronizationId) ||
                (undoSynchronizationId.HasValue && undoSynchronizationId != _previousUndoSynchronizationId))
            {
                foreach (AdjustmentTracker tracker in _monauralAdjustmentTrackers)
                {
                    tracker.ProcessUndoRedo(undoSynchronizationId, redoSynchronizationId);
                }
            }

            // Stored even when null, so a stack that empties and later gets the same id on top
            // counts as a change.
            _previousUndoSynchronizationId = undoSynchronizationId;
            _previousRedoSynchronizationId = redoSynchronizationId;

            UpdateSessionNotes();
        }

        private void UndoMgr_RedoStackCleared(object sender, EventArgs e)
        {
            // Undone history can no longer return, so the inactive stacks are emptied.
            foreach (AdjustmentTracker tracker in _monauralAdjustmentTrackers)
            {
                tracker.ProcessRedoCleared();
            }

            // Trackers left with no history are removed. No publish happens here; the next
            // stack-changed event or adjustment publishes.
            _monauralAdjustmentTrackers.RemoveAll(x => x.IsEmpty);
        }
        #endregion
    }

    /// <summary>
    /// Tracks one adjustment of one feature on one side and, where relevant, one preset. The
    /// adjustment-change stack records every combined adjustment. The comparison stack records
    /// where a comparison starts and any reset markers. The preset stack records preset moves. Each
    /// active stack holds applied entries, and its inactive twin holds entries undone and awaiting
    /// redo.
    /// </summary>
    internal class AdjustmentTracker
    {
        protected readonly Boolean _isLinked;

        protected readonly Stack<ISessionNotesAdjustmentContext> _activeComparisonAdjustments = new Stack<ISessionNotesAdjustmentContext>();
        protected readonly Stack<ISessionNotesAdjustmentContext> _inactiveComparisonAdjustments = new Stack<ISessionNotesAdjustmentContext>();
        protected readonly Stack<ISessionNotesAdjustmentContext> _activeAdjustmentChanges = new Stack<ISessionNotesAdjustmentContext>();
        protected readonly Stack<ISessionNotesAdjustmentContext> _inactiveAdjustmentChanges = new Stack<ISessionNotesAdjustmentContext>();
        protected readonly Stack<ISessionNotesAdjustmentContext> _activePresetChanges = new Stack<ISessionNotesAdjustmentContext>();
        protected readonly Stack<ISessionNotesAdjustmentContext> _inactivePresetChanges = new Stack<ISessionNotesAdjustmentContext>();

        private readonly Dictionary<Int32, String> _adjustmentMap;
        private readonly IVirtualHearingAid _virtualHearingAid;

        public AdjustmentTracker(SessionNotesAdjustmentContext context, IVirtualHearingAid virtualHearingAid, Dictionary<Int32, String> adjustmentMap, Boolean isLinked)
        {
            Details = context.Details;
            Side = context.Side.ToPrinozo();

            _virtualHearingAid = virtualHearingAid;
            _adjustmentMap = adjustmentMap;
            _isLinked = isLinked;

            // The first context starts both the change history and a comparison, so a new tracker
            // is notable unless its preset is disabled.
            _activeAdjustmentChanges.Push(context);
            _activeComparisonAdjustments.Push(context);
        }

        #region Properties

        public ISessionNotesAdjustmentDetails Details { get; private set; }

        public Side Side { get; private set; }

        /// <summary>
        /// The newest active preset move wins. If the top of that stack is not a preset update the
        /// result is null; with no moves, the preset from Details is used.
        /// </summary>
        public Int32? PresetIndex
        {
            get
            {
                if (_activePresetChanges.Count > 0)
                {
                    return _activePresetChanges.Peek() is PresetUpdateSessionNotesAdjustmentContext presetContext
                        ? presetContext.PresetIndex
                        : (Int32?)null;
                }

                return Details.PresetIndex;
            }
        }

        public Int32? ProgramIndex
        {
            // One-based: preset 0 is program 1.
            get { return PresetIndex == null ? (Int32?)null : PresetIndex + 1; }
        }

        public String ProgramName
        {
            get { return PresetIndex == null ? null : _virtualHearingAid.GetLocalizedCurrentEnvironmentName(PresetIndex.Value); }
        }

        public String ProgramNameNormalized
        {
            get { return PresetIndex == null ? null : _virtualHearingAid.GetPresetEnvironment(PresetIndex.Value).Name; }
        }

        public virtual String Description
        {
            get { return Details.LocalizedAdjustmentName; }
        }

        public virtual String DescriptionNormalized
        {
            get { return Details.NormalizedAdjustmentName; }
        }

        public virtual Boolean IsNotable
        {
            // Notable when there are applied changes and the latest comparison entry is not a
            // reset marker.
            get
            {
                // If we have a reset context on the top of the stack, it means this value is not notable
                if (_activeAdjustmentChanges.Count > 0 && !(_activeComparisonAdjustments.Peek() is ResetSessionNotesAdjustmentContext))
                {
                    // Environment changes stay notable whatever the preset; otherwise the preset
                    // must be enabled on the hearing aid.
                    if (PresetIndex != null && Details.Category != SessionAdjustmentCategory.EnvironmentChange)
                    {
                        return _virtualHearingAid.IsPresetEnabled(PresetIndex.Value);
                    }
                    else
                    {
                        return true; 
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Determine if this tracker contains no information and can be safely purged -- 
        /// used to clean up trackers that were used to track redoable adjustments but
        /// that ultimately became reset by the clearing of the redo stack.
        /// </summary>
        public Boolean IsEmpty
        {
            get
            {
                return _activeAdjustmentChanges.Count == 0 &&
                    _activeComparisonAdjustments.Count == 0 &&
                    _activePresetChanges.Count == 0 &&
                    _inactiveAdjustmentChanges.Count == 0 &&
                    _inactiveComparisonAdjustments.Count == 0 &&
                    _inactivePresetChanges.Count == 0;
            }
        }

        #endregion

        #region Public Methods

        public SessionAdjustmentModel CreateSessionAdjustmentModel()
        {
            return new SessionAdjustmentModel(
                feature: Details.Feature,
                side: Side.ToFittingSide(),
                description: Description,
                descriptionNormalized: DescriptionNormalized,
                dormerex2Names: GetNormalizedFeatureAdjustmentNames(),
                programIndex: ProgramIndex,
                programName: ProgramName,
                programNameNormalized: ProgramNameNormalized,
                isLinked: _isLinked);
        }

        protected Boolean IsCombinableWith(SessionNotesAdjustmentContext adjustment)
        {
            // Compares against the current PresetIndex, so after a preset move new adjustments on
            // the moved-to preset join this tracker.
            return adjustment != null &&
                adjustment.Details.Feature == Details.Feature &&
                adjustment.Details.LocalizedAdjustmentName == Details.LocalizedAdjustmentName &&
                adjustment.Details.PresetIndex == PresetIndex &&
                adjustment.Side == Side.ToFittingSide();
        }

        public virtual Boolean TryCombineAdjustment(SessionNotesAdjustmentContext adjustment, Boolean isLinked)
        {
            if (_isLinked == isLinked && IsCombinableWith(adjustment))
            {
                // If the current top of the stack is not a comparison adjustment, it means
                // we're starting a new comparison adjustment, so push the new adjustment onto the comparison stack
                if (_activeComparisonAdjustments.Count == 0 || _activeComparisonAdjustments.Peek() is ResetSessionNotesAdjustmentContext)
                {
                    _activeComparisonAdjustments.Push(adjustment);
                }

                _activeAdjustmentChanges.Push(adjustment);

                return true;
            }

            return false;
        }

        public void Reset(Guid undoRedoSynchronizationId)
        {
            // A tracker with no applied changes ignores resets, so no marker is stacked on it.
            if (_activeAdjustmentChanges.Count == 0)
                return;

            // Indicate this adjustment has been reset
            _activeComparisonAdjustments.Push(new ResetSessionNotesAdjustmentContext(undoRedoSynchronizationId));
        }

        public void UpdatePreset(Int32 presetIndex, Guid undoRedoSynchronizationId)
        {
            _activePresetChanges.Push(new PresetUpdateSessionNotesAdjustmentContext(presetIndex, undoRedoSynchronizationId));
        }

        #endregion

        #region internal methods

        /// <summary>
        /// For each stack pair, undo moves entries from inactive to active and redo moves them from
        /// active to inactive, always up to and including the entry with the given sync id.
        /// </summary>
        public void ProcessUndoRedo(Guid? undoSynchronizationId, Guid? redoSynchronizationId)
        {
            void ProcessUndoRedoInternal(Stack<ISessionNotesAdjustmentContext> comparisonStack,  Stack<ISessionNotesAdjustmentContext> destinationStack, Guid? synchronizationGuid)
            {
                // Nothing moves unless some entry carries the id. Popping then moves every entry
                // above it, and the entry itself. For example, the top-to-bottom stack [C(3),
                // B(2), A(1)] with id 2 moves C, then B, leaving B on top of the destination.
                if (comparisonStack.Count > 0 && synchronizationGuid.HasValue && comparisonStack.Any(x => x.UndoSynchronizationId == synchronizationGuid.Value))
                {
                    Boolean continueUnstacking = false;

                    while (!continueUnstacking)
                    {
                        ISessionNotesAdjustmentContext context = comparisonStack.Pop();

                        if (context.UndoSynchronizationId == synchronizationGuid.Value)
                        {
                            continueUnstacking = true;
                        }

                        destinationStack.Push(context);
                    }
                }
            }

            ProcessUndoRedoInternal(_inactiveAdjustmentChanges, _activeAdjustmentChanges, undoSynchronizationId);
            ProcessUndoRedoInternal(_activeAdjustmentChanges, _inactiveAdjustmentChanges, redoSynchronizationId);
            ProcessUndoRedoInternal(_inactiveComparisonAdjustments, _activeComparisonAdjustments, undoSynchronizationId);
            ProcessUndoRedoInternal(_activeComparisonAdjustments, _inactiveComparisonAdjustments, redoSynchronizationId);
            ProcessUndoRedoInternal(_inactivePresetChanges, _activePresetChanges, undoSynchronizationId);
            ProcessUndoRedoInternal(_activePresetChanges, _inactivePresetChanges, redoSynchronizationId);
        }

        public void ProcessRedoCleared()
        {
            // Only undone entries are discarded; applied history is kept.
            _inactiveAdjustmentChanges.Clear();
            _inactiveComparisonAdjustments.Clear();
            _inactivePresetChanges.Clear();
        }
        #endregion

        private List<String> GetNormalizedFeatureAdjustmentNames()
        {
            // Names come from the most recent applied change.
            ISessionNotesAdjustmentContext context = _activeAdjustmentChanges.Peek();
            // Returns null when that context has no hash codes for this side. Hash codes missing
            // from the map, or mapped to empty names, are dropped, not reported.
            if (context.AdjustmentHashCodes != null && context.AdjustmentHashCodes[Side] != null)
            {
                return context.AdjustmentHashCodes[Side].Select(hashCode =>
                {
                    String adjustmentName;
                    return _adjustmentMap.TryGetValue(hashCode, out adjustmentName) ? adjustmentName : String.Empty;
                }).Where(name => !String.IsNullOrEmpty(name)).ToList();
            }

            return null;
        }
    }
}
