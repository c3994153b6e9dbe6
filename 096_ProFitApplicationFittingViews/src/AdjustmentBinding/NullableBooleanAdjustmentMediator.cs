/*
 * Mediates a left/right pair of int adjustments behind a three-state control, encoding false, true
 * and null as positions 0, 1 and 2. A selection builds one session-notes context with undo text,
 * then writes the encoded value inside either one binaural transaction or one monaural transaction
 * per side. Reading decodes the positions back into bool?. Undo text and session-notes details
 * come from the right AdjustmentInfo when present, otherwise from the left, and preview state is
 * tracked separately in a SideHelper.
 */
using System;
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
    public class NullableBooleanAdjustmentMediator : IAdjustmentMediator<bool?>
    {
        protected Func<bool> ApplyChangesBinaurally { get; }
        protected Pair<IAdjustment<int>> BooleanAdjustments { get; }

        private readonly SessionNotesAdjustmentDetails _sessionNotesDetails;
        private readonly IEventTransactionManager _eventTransactionManager;

        private SideHelper _PreviewedSide = new SideHelper();

        public NullableBooleanAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> booleanAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            ApplyChangesBinaurally = applyChangesBinaurally;
            BooleanAdjustments = new Pair<IAdjustment<int>>(booleanAdjustmentInfos.Left?.Adjustment,
                booleanAdjustmentInfos.Right?.Adjustment);
            _eventTransactionManager = eventTransactionManager;
            GetUndoText = booleanAdjustmentInfos.Right?.GetUndoText ?? booleanAdjustmentInfos.Left?.GetUndoText;
            _sessionNotesDetails = booleanAdjustmentInfos.Right?.SessionNotesDetails ?? booleanAdjustmentInfos.Left?.SessionNotesDetails;
        }

        protected Func<int, int, string> GetUndoText { get; }

        /// <summary>
        /// The side becomes Binaural when binaural application is on. The old value for the undo
        /// text is read from the side ForceMonaural returns, before anything is written.
        /// </summary>
        protected IEventTransactionContext CreateEventTransactionContext(FittingSide side, int position, Guid? undoSynchronizationIdOverride = null)
        {
            return SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(_sessionNotesDetails, BooleanAdjustments, position,
                ApplyChangesBinaurally() ? FittingSide.Binaural : side, CalculateUndoText(position, BooleanAdjustments[side.ForceMonaural(Side.Left)].Position),
                    undoSynchronizationIdOverride: undoSynchronizationIdOverride);
        }

      
        /// <summary>
        /// Parses the NullableBool.
        /// </summary>
        /// <param name="side">The side to set.</param>
        /// <param name="isSelected">True set bool to 1, false set to 0, null remove it completely</param>
        public virtual void SetIsSelected(FittingSide side, bool? isSelected)
        {
            // Encoding: null maps to 2, false to 0 and true to 1, so SetIsSelected(Left, null)
            // writes position 2, which IsSelected reads back as null.
            var expectedValue = !isSelected.HasValue ? 2 : (isSelected.Value == false ? 0 : 1);

            var sessionNotesEventTransactionContext = CreateEventTransactionContext(side, expectedValue);

            // Both sides are written under one transaction, skipping any side that is null,
            // disabled, or whose position map disables the encoded value.
            if (ApplyChangesBinaurally() || side == FittingSide.Binaural)
            {
                using (_eventTransactionManager.CreateBinauralEventTransaction(sessionNotesEventTransactionContext))
                {
                    foreach (Side currentSide in SideHelper.BinauralSingleSideIterator)
                    {
                        var booleanAdjustment = BooleanAdjustments.GetValue(currentSide);
                        if (booleanAdjustment == null ||
                            !booleanAdjustment.Enabled ||
                            !booleanAdjustment.PositionMap[expectedValue].Enabled)
                        {
                            continue;
                        }

                        SetSelectedPositionOnOneSide(currentSide, expectedValue);
                    }
                }
            }
            else
            {
                // Each single side gets its own monaural transaction sharing the context above;
                // here the write is not gated on Enabled or on the position map.
                foreach (var currentSingleSide in side.GetSingleDormerex2SideIterator())
                {
                    var booleanAdjustment = BooleanAdjustments.GetValue(currentSingleSide);

                    if (booleanAdjustment == null) continue;

                    var undoText = CalculateUndoText(expectedValue, booleanAdjustment.Position);

                    using (_eventTransactionManager.CreateMonauralEventTransaction(sessionNotesEventTransactionContext, currentSingleSide))
                    {
                        var oppositeAdjustment = BooleanAdjustments[currentSingleSide.OtherSide()];
                        // Captured before the write so that a linked change on the other ear can
                        // be detected. The context is widened to Binaural only when that ear moved
                        // to the same encoded value: setting Left to 1 while Right goes from 0 to
                        // 1 records Binaural, but Right going from 0 to 2 does not.
                        var oppositePosition = (int?)oppositeAdjustment?.Position;

                        SetSelectedPositionOnOneSide(currentSingleSide, expectedValue);

                        // If our opposite changed as well, that means our setting the other ear to ALL, which
                        // triggered a side change on that ear.
                        if (oppositeAdjustment != null &&
                            oppositePosition != null &&
                            oppositePosition != oppositeAdjustment.Position &&
                            oppositeAdjustment.Position == expectedValue && 
                            sessionNotesEventTransactionContext.SessionNotesAdjustmentContext != null)
                        {
                            sessionNotesEventTransactionContext.SessionNotesAdjustmentContext.Side = FittingSide.Binaural;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigns only when the value differs, so setting a side to its current position does
        /// nothing; callers check the slot for null first.
        /// </summary>
        private void SetSelectedPositionOnOneSide(Side singleSide, int position)
        {
            var adjustment = BooleanAdjustments.GetValue(singleSide);
            if (adjustment.Position != position)
            {
                adjustment.Position = position;
            }
        }

        /// <summary>
        /// Binaural reads as null unless NonDefaultSide is Binaural and both sides decode to the
        /// same non-null value: Left 1 and Right 1 give true, while Left 1 and Right 0 give null.
        /// </summary>
        internal bool? IsSelected(FittingSide side)
        {
            if(side == FittingSide.Binaural)
            {
                if(BooleanAdjustments.NonDefaultSide != FittingSide.Binaural ||
                    IsSelected(FittingSide.Left) != IsSelected(FittingSide.Right) ||
                    IsSelected(FittingSide.Left) == null ||
                    IsSelected(FittingSide.Right) == null)
                {
                    return null;
                }
                return IsSelected(FittingSide.Left);
            }

            var singleSide = new SideHelper(side);
            if(singleSide.IsSingleSide)
            {
                // Decodes 0 to false, 1 to true, and any other position, including 2, to null.
                return BooleanAdjustments.GetValue(side).Position == 0 ? false : BooleanAdjustments.GetValue(side).Position == 1 ? true : (bool?)null;
            }

            // A side that is neither Binaural nor single reads as false, not null.
            return false;
        }

        public event EventHandler PreviewedSideChanged;
        public void SetIsPreviewed(FittingSide side, bool isPreviewed)
        {
            // Stored as Binaural when binaural application is on, so a later remove made under a
            // different setting targets a different side.
            var adjustedSide = ApplyChangesBinaurally() ? FittingSide.Binaural : side;
            if (isPreviewed)
            {
                _PreviewedSide.Add(adjustedSide);
            }
            else
            {
                _PreviewedSide.Remove(adjustedSide);
            }

            // Raised on every call, even when nothing changed.
            PreviewedSideChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsPreviewed(FittingSide side)
        {
            return _PreviewedSide.DoesSideIntersect(side);
        }

        private string CalculateUndoText(int position, int oldPosition)
        {
            return GetUndoText != null
                ? GetUndoText(position, oldPosition)
                : "zzz undo text here";

        }
    }
}
