/*
 * Tests the undo manager through a minimal undoable item whose value is saved as four bytes. Each
 * test adds the item to a manager and clears the stacks, so history starts empty. The tests cover
 * undo/redo order and depth, steps that change nothing, redo clearing, independence between
 * managers, ignored scopes, cancelled transactions, and the binaural transaction manager used by
 * the formula change and the real-ear wizard.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using Xunit;
using static ProFit.Tests.FittingServices.FittingServicesTests;

namespace ProFit.Tests.Undo
{
    public class UndoTests
    {
        /// <summary>An undoable value as the program's items are: it announces its own changes.</summary>
        private sealed class Gain : UndoItemBase
        {
            public int Value { get; private set; }

            public void Set(int value, string text)
            {
                // Brackets the assignment with begin and end notifications on the left side. The
                // text becomes the step's undo/redo label.
                OnUndoTransationBegin(text, FittingSide.Left);
                Value = value;
                OnUndoTransactionEnd(text, FittingSide.Left);
            }

            /// <summary>
            /// The four bytes of the int are the whole undo state that gets stored and restored.
            /// </summary>
            public override byte[] SerializeForUndo() => BitConverter.GetBytes(Value);

            public override void DeserializeIntoForUndo(byte[] serializedData) => Value = BitConverter.ToInt32(serializedData);

            /// <summary>
            /// The flag makes no difference for this item.
            /// </summary>
            public override void DeserializeIntoForUndo(byte[] serializedData, bool skipAidIsKingData) => DeserializeIntoForUndo(serializedData);
        }

        [Fact]
        public void ChangesAreUndoneAndRedoneInOrder()
        {
            using var manager = new UndoManager();
            var gain = new Gain();
            manager.UndoItemsToTrack.Add(gain);
            // Cleared after the item is added, so starting to track it does not leave any entry
            // behind.
            manager.ClearStacks();

            gain.Set(10, "gain 10");
            gain.Set(20, "gain 20");
            // The stack lists the newest step first.
            Assert.Equal(new[] { "gain 20", "gain 10" }, manager.UndoStack.Select(i => i.UndoRedoText));

            manager.Undo(0);
            Assert.Equal(10, gain.Value);
            manager.Undo(0);
            Assert.Equal(0, gain.Value);
            Assert.Equal(2, manager.RedoStack.Count());

            // The index counts from the top and applies that many steps plus one. Redo(1) replays
            // both steps, 10 and then 20, and leaves the redo stack empty.
            manager.Redo(1);
            Assert.Equal(20, gain.Value);
            Assert.Equal(0, manager.RedoStack.Count());
        }

        [Fact]
        public void NewChangeAfterUndoClearsRedoAndUnchangedStepsAreNotRecorded()
        {
            using var manager = new UndoManager();
            var gain = new Gain();
            manager.UndoItemsToTrack.Add(gain);
            manager.ClearStacks();

            gain.Set(10, "gain 10");
            // Setting the same value records no step, so only "gain 10" is counted.
            gain.Set(10, "same gain");
            Assert.Equal(1, manager.UndoStack.Count());

            gain.Set(20, "gain 20");
            manager.Undo(0);
            // A new change after an undo empties the redo stack. The undone "gain 20" step is
            // gone.
            gain.Set(30, "gain 30");
            Assert.Equal(0, manager.RedoStack.Count());
            Assert.Equal(new[] { "gain 30", "gain 10" }, manager.UndoStack.Select(i => i.UndoRedoText));
        }

        [Fact]
        public void ARedoneValueSetAgainRecordsNoStepAndKeepsTheRedoHistory()
        {
            using var manager = new UndoManager();
            var gain = new Gain();
            manager.UndoItemsToTrack.Add(gain);
            manager.ClearStacks();

            gain.Set(10, "gain 10");
            gain.Set(20, "gain 20");
            // Undo(1) undoes both steps, back to 0. Redo(0) then replays only "gain 10", leaving
            // "gain 20" on the redo stack.
            manager.Undo(1);
            manager.Redo(0);
            // The value is already 10, so no step is recorded and the redo history stays.
            gain.Set(10, "same gain");

            Assert.Equal(new[] { "gain 10" }, manager.UndoStack.Select(i => i.UndoRedoText));
            Assert.Equal(1, manager.RedoStack.Count());
        }

        [Fact]
        public void DisposingOneManagerLeavesAnotherManagersHistory()
        {
            using var manager = new UndoManager();
            var gain = new Gain();
            manager.UndoItemsToTrack.Add(gain);
            manager.ClearStacks();
            gain.Set(10, "gain 10");

            // A second manager is created and disposed without affecting the first manager's
            // tracking or stacks.
            new UndoManager().Dispose();
            manager.Undo(0);

            Assert.Equal(0, gain.Value);
        }

        [Fact]
        public void IgnoredTransactionsLeaveTheStacksAlone()
        {
            using var manager = new UndoManager();
            var gain = new Gain();
            manager.UndoItemsToTrack.Add(gain);
            manager.ClearStacks();

            using (manager.AcquireIgnoreTransactionsScope())
            {
                gain.Set(10, "ignored");
            }

            Assert.Equal(0, manager.UndoStack.Count());
            // Peeking at an empty undo stack throws UndoException instead of returning null.
            Assert.Throws<UndoException>(() => manager.UndoStack.Peek());
        }

        [Fact]
        public void ARefusedCopyOrMoveRollsItsPartialChangeBackOnDispose()
        {
            using var manager = new UndoManager();
            var gain = new Gain();
            manager.UndoItemsToTrack.Add(gain);
            manager.ClearStacks();

            // As 096 MemoryAdvancedViewModel marks the transaction when a side refuses the copy.
            var context = new EventTransactionContext(TransactionType.CopyMovePreset) { UndoText = "copy" };
            using (new UndoManagementTransaction(manager, context))
            {
                gain.Set(10, "copy");
                // Marking the context as cancelled before the transaction is disposed makes
                // disposal roll back the change made inside it and record nothing.
                context.UndoOperation = UndoOperation.Cancel;
            }

            Assert.Equal(0, gain.Value);
            Assert.Equal(0, manager.UndoStack.Count());
        }

        /// <summary>
        /// The formula change (042 FittingFormulaToolbarViewModel) and the real-ear wizard (042 AutoRealEarDirector) open
        /// their transactions through the binaural manager, made as 065 FittingDataManager makes it for two loaded aids;
        /// the wizard's Cancel rolls its change back.
        /// </summary>
        [Fact]
        public void TheFormulaChangeAndTheRealEarWizardOpenTheirTransactionsAndACancelledWizardRollsBack()
        {
            // Uses the shared global undo manager, as the binaural manager is built with it.
            var undo = GlobalFittingData.Instance.UndoMgr;
            var engine = new AdjustmentEngine();
            var aid = Answers.Create<IFittingInstrument>(("get_VirtualHearingAid", _ => Answers.Create<IVirtualHearingAid>()));
            // Both monaural managers get the same fake aid, engine and undo manager, standing in
            // for two loaded aids.
            var manager = new BinauralEventTransactionManager(new MonauralEventTransactionManager(aid, engine, undo), new MonauralEventTransactionManager(aid, engine, undo), undo, engine);
            var gain = new Gain();
            undo.UndoItemsToTrack.Add(gain);
            // Cleared after tracking starts, so only steps from this test are on the stack.
            undo.ClearStacks();

            using (manager.CreateEventTransaction(new EventTransactionContext(TransactionType.FittingFormulaChange) { UndoText = "formula" }))
            {
                gain.Set(10, "formula");
            }

            // As the wizard's Show and Hide: its inner transactions are ignored, Cancel marks the context, and the ignore
            // scope ends before the transaction.
            var wizard = new EventTransactionContext(TransactionType.AutoLooping);
            var transaction = manager.CreateEventTransaction(wizard);
            using (undo.AcquireIgnoreTransactionsScope())
            {
                // Inside the ignore scope the wizard's change records no step of its own, but it
                // is still part of the open wizard transaction.
                gain.Set(20, "measured");
            }

            wizard.UndoOperation = UndoOperation.Cancel;
            // Disposing after Cancel rolls the value back from 20 to the 10 that the formula step
            // left.
            transaction.Dispose();

            Assert.Equal(10, gain.Value);
            Assert.Equal(new[] { "formula" }, undo.UndoStack.Select(i => i.UndoRedoText));
        }
    }
}
