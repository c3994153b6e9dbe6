using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using System.Linq;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// This CROS/Sub-Widex adjustment mediator will always adjust the left and right adjustments
    /// in parallel, while carrying extra session notes context to know what side to let adjust.
    /// After that we will set the sub-options selection as the generic models aren't able to 
    /// keep track of side specific information for core and talker on a particular side.
    /// </summary>
    internal class CrosSubAdjustmentProxyMediator : PhoneSubOptionAdjustmentMediator
    {
        public CrosSubAdjustmentProxyMediator(
            OptionAdjustmentMediator<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> parentMediator,
            Pair<AdjustmentInfo<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName>> childAdjustmentInfos,
            IReadOnlyPair<IFittingInstrument> fittingInstruments,
            IEventTransactionManager eventTransactionManager, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName parentPos,
            int presetIndex, bool isStreaming)
            : base(parentMediator, childAdjustmentInfos, fittingInstruments, eventTransactionManager, parentPos, presetIndex, isStreaming)
        {
        }

        /// <summary>
        /// Sets the selected position on the CROS/Sub-Widex main option and its child option
        /// </summary>
        /// <param name="side">Fitting side represented by the mediator</param>
        /// <param name="position">Position the child object will be set to</param>
        internal override void SetSelected(FittingSide side, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName position)
        {
            // The old position for the undo text is taken from the first child adjustment only.
            var undoText = CalculateUndoText(position, OptionAdjustments.First().Position);

            // For each of the undo groups created, we'll need to sync these together.
            var adjustmentContextSyncId = System.Guid.NewGuid();

            // because we have to set the sub-option on the other side we need to include
            // the other side in our session note context so we can mark our context with side hints
            var updatedSessionNoteDetailContext = SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(
                _sessionNotesDetails, OptionAdjustments, position, side, undoText: undoText, undoSynchronizationIdOverride: adjustmentContextSyncId);

            // Force a parallel update, since session notes will tell us what ear to act upon
            using (ParentMediator.CreateBinauralEventTransaction(ParentPosition, side, undoTextOverride: undoText, undoSynchronizationIdOverride: adjustmentContextSyncId))
            {
                // The parent option is set before the child, inside the same binaural transaction.
                ParentMediator.SetSelected(side, ParentPosition);
                base.SetSelected(side, position);
            }

            // Session notes are processed after the transaction is disposed, using the context
            // built before the change.
            AppController.Instance.SessionController.FittingController.Model.FittingDataManager.AdjustmentEngine.ProcessSessionAdjustment(updatedSessionNoteDetailContext.SessionNotesAdjustmentContext);
        }

        internal override bool IsSelected(FittingSide side, PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName position)
        {
            // Due to the generic models not having specified data structures to account for split
            // positions on the left and right side, we need to always proxy our IsSelected requests
            // to the left side of the sub options.
            var adjustedSide = side.IsSingleSide() ? side : FittingSide.Left;
            var childAdjustmentInfo = OptionAdjustments[adjustedSide];

            // While selected here marks if the left is selected, we'll also need to compare the objects appropriately
            return ParentMediator.IsSelected(adjustedSide, ParentPosition)
                && childAdjustmentInfo.Position == position;
        }
    }
}
