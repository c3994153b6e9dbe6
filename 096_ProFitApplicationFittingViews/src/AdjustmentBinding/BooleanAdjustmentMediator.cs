/*
 * Mediates a left/right pair of boolean adjustments for one control. A selection is first offered
 * to an optional cancel callback, then wrapped in a binaural or per-side event transaction that
 * carries session-notes context and undo text, and finally written to each enabled side. Preset
 * indexes, undo text, session-notes details and sync id all come from the two AdjustmentInfo
 * objects at construction. Preview state is kept separately in a SideHelper.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using IU = ProFit.Framework.Components.UITranslator;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class BooleanAdjustmentMediator : IAdjustmentMediator<bool>
    {
        protected Func<bool> ApplyChangesBinaurally { get; private set; }
        protected Pair<IAdjustment<bool>> BooleanAdjustments { get; private set; }
        protected Pair<int> AdjustmentPresetIndexes { get; private set; }

        private readonly Guid? _undoSyncIdOverride;
        protected readonly SessionNotesAdjustmentDetails _sessionNotesDetails;
        protected readonly IEventTransactionManager _eventTransactionManager;
        /// <summary>
        /// Optional callback asked before each selection; when it returns true the change is
        /// dropped, and a null callback never cancels.
        /// </summary>
        protected readonly CancelPositionChangeFunc<bool> _cancelPositionChangeFunc;

        private readonly SideHelper _previewedSide = new SideHelper();

        public BooleanAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<bool>> booleanAdjustments, IEventTransactionManager eventTransactionManager, CancelPositionChangeFunc<bool> cancelPositionChangeFunc = null)
        {
            ApplyChangesBinaurally = applyChangesBinaurally;

            // Either side may be missing: a null AdjustmentInfo leaves a null adjustment in that
            // slot, and its preset index falls back to 0.
            BooleanAdjustments = new Pair<IAdjustment<bool>>(booleanAdjustments.Left?.Adjustment,
                booleanAdjustments.Right?.Adjustment);

            AdjustmentPresetIndexes = new Pair<int>(
                booleanAdjustments.Left?.PresetIndex ?? 0, 
                booleanAdjustments.Right?.PresetIndex ?? 0);

            _eventTransactionManager = eventTransactionManager;
            _cancelPositionChangeFunc = cancelPositionChangeFunc;

            // One undo-text func, session-notes details and sync id serve both sides; the right
            // side's value wins, and the left's is used only when the right's is null.
            GetUndoText = booleanAdjustments.Right?.GetUndoText ?? booleanAdjustments.Left?.GetUndoText;
            _sessionNotesDetails = booleanAdjustments.Right?.SessionNotesDetails ?? booleanAdjustments.Left?.SessionNotesDetails;
            _undoSyncIdOverride = booleanAdjustments.Right?.UndoSynchronizationIdOverride ?? booleanAdjustments.Left?.UndoSynchronizationIdOverride;
        }

        protected Func<bool, bool, string> GetUndoText { get; }

        /// <summary>
        /// The context records Binaural whenever binaural application is on. The undo text compares
        /// the requested value with the current position of the side ForceMonaural picks, so the
        /// context must be built before anything is written.
        /// </summary>
        protected virtual IEventTransactionContext CreateEventTransactionContext(FittingSide side, bool isSelected)
        {
            return SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(_sessionNotesDetails, BooleanAdjustments, isSelected,
                ApplyChangesBinaurally() ? FittingSide.Binaural : side, CalculateUndoText(isSelected, BooleanAdjustments[side.ForceMonaural(Side.Left)].Position),
                    undoSynchronizationIdOverride: _undoSyncIdOverride);
        }

        public virtual void SetIsSelected(FittingSide side, bool isSelected)
        {
            // Checked first, so a cancelled change opens no transaction and touches no adjustment.
            if (SelectionCancellationCheck(side, isSelected))
            {
                return;
            }

            var sessionNotesEventTransactionContext = CreateEventTransactionContext(side, isSelected);

            // One binaural transaction wraps the writes to both sides, so they share a single
            // context.
            if (ApplyChangesBinaurally() || side == FittingSide.Binaural)
            {
                using (_eventTransactionManager.CreateBinauralEventTransaction(sessionNotesEventTransactionContext))
                {
                    foreach (var adjustment in BooleanAdjustments)
                    {
                        // A side is skipped if its adjustment is disabled or if its position map
                        // disables the requested value.
                        if (!(adjustment).Enabled || !adjustment.PositionMap[isSelected].Enabled)
                        {
                            continue;
                        }

                        adjustment.TrySetPosition(isSelected);
                    }
                }
            }
            else
            {
                // Each single side gets its own monaural transaction, and all of them share the
                // context built above.
                foreach (var currentSingleSide in side.GetSingleDormerex2SideIterator())
                {
                    var adjustment = BooleanAdjustments.GetValue(currentSingleSide);
                    if (adjustment == null) continue;

                    using (_eventTransactionManager.CreateMonauralEventTransaction(sessionNotesEventTransactionContext, currentSingleSide))
                    {
                        var oppositeAdjustment = BooleanAdjustments[currentSingleSide.OtherSide()];
                        // The opposite position is captured before the write; if it differs
                        // afterwards, the write spread to that ear and the context side is widened
                        // to Binaural. Example: setting left to true while right reads false,
                        // after which right reads true, is recorded as Binaural.
                        var oppositePosition = (bool?)oppositeAdjustment?.Position;

                        if (adjustment.Enabled && adjustment.PositionMap[isSelected].Enabled)
                        {
                            adjustment.TrySetPosition(isSelected);
                        }

                        // If our opposite changed that meant our current adjustment changed the
                        // diff to update to ALL
                        if (oppositeAdjustment != null &&
                            oppositePosition != null &&
                            oppositePosition != oppositeAdjustment.Position &&
                            sessionNotesEventTransactionContext.SessionNotesAdjustmentContext != null)
                        {
                            sessionNotesEventTransactionContext.SessionNotesAdjustmentContext.Side = FittingSide.Binaural;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Binaural counts as selected only when NonDefaultSide is Binaural and both sides are
        /// true; a side that is neither Binaural nor single yields false.
        /// </summary>
        internal bool IsSelected(FittingSide side)
        {
            return side == FittingSide.Binaural
                ? BooleanAdjustments.NonDefaultSide == FittingSide.Binaural &&
                  IsSelected(FittingSide.Left) && IsSelected(FittingSide.Right)
                : side.IsSingleSide() && BooleanAdjustments.GetValue(side).Position;
        }

        public event EventHandler PreviewedSideChanged;
        public void SetIsPreviewed(FittingSide side, bool isPreviewed)
        {
            // Stored as Binaural when binaural application is on, so add and remove must be called
            // under the same setting to cancel each other out.
            var adjustedSide = ApplyChangesBinaurally() ? FittingSide.Binaural : side;
            if (isPreviewed)
            {
                _previewedSide.Add(adjustedSide);
            }
            else
            {
                _previewedSide.Remove(adjustedSide);
            }

            PreviewedSideChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsPreviewed(FittingSide side)
        {
            return _previewedSide.DoesSideIntersect(side);
        }

        /// <summary>
        /// Returns true when the change must be abandoned. Binaural passes the pair's first preset
        /// index and a single side passes its own.
        /// </summary>
        internal bool SelectionCancellationCheck(FittingSide side, bool newPosition)
        {
            var presetIndex = side == FittingSide.Binaural
                ? AdjustmentPresetIndexes.FirstOrDefault()
                : AdjustmentPresetIndexes[side];

            var selectionCancellationByPresetTracking = 
                _cancelPositionChangeFunc?.Invoke(side, newPosition, presetIndex) ?? false;

            return selectionCancellationByPresetTracking;
        }

        protected string CalculateUndoText(bool position, bool oldPosition)
        {
            return GetUndoText != null
                ? GetUndoText(position, oldPosition)
                : "zzz undo text here";

        }
    }
}
