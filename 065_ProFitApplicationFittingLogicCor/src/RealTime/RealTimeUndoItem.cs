/*
 * Connects a RealTimeCaptureManager's composite capture collection to the global undo manager. The
 * constructor registers the item in UndoMgr.UndoItemsToTrack. SerializeForUndo takes a byte
 * snapshot of the collection through the serializer, and DeserializeIntoForUndo restores a
 * snapshot by ending any active capture over time and then replacing the collection. The Fire
 * methods keep the text and side of an open transaction from begin until end, rollback or abort
 * clears them. Dispose removes the tracked entry, so the item stops taking part in undo.
 */
using System;
using System.Linq;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// The undo item used to undo/redo <see cref="RealTimeCaptureManager"/> actions.
    /// </summary>
    public class RealTimeUndoItem : UndoItemBase, IDisposable
    {
        private readonly RealTimeCaptureManager _realTimeCaptureManager;
        private readonly IRealTimeUndoSerializer _realTimeUndoSerializer;

        private string _transactionUndoText;
        private FittingSide _transactionUndoSide;

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeUndoItem"/> class.
        /// </summary>
        /// <param name="realTimeCaptureManager">The real time capture manager.</param>
        public RealTimeUndoItem(RealTimeCaptureManager realTimeCaptureManager)
        {
            _realTimeCaptureManager = realTimeCaptureManager;
            _realTimeUndoSerializer = new RealTimeUndoSerializer();

            // Subscribe for undo to be able to trigger
            GlobalFittingData.Instance.UndoMgr.UndoItemsToTrack.Add(this);
        }

        /// <inheritdoc />
        public override void DeserializeIntoForUndo(byte[] serializedData)
        {
            RealTimeCaptureCollection realTimeCaptureCollection = _realTimeUndoSerializer.Deserialize(serializedData);

            // The capture over time is ended before the collection is swapped, so the restored
            // snapshot is assigned only while no capture over time is active.
            if (_realTimeCaptureManager.IsCaptureOverTimeActive)
            {
                // End a "capture over time" if one is active when Undo is called
                _realTimeCaptureManager.SetCaptureOverTimeActive(false, null);
            }

            _realTimeCaptureManager.CompositeDataCollection = realTimeCaptureCollection;
        }

        /// <inheritdoc />
        public override void DeserializeIntoForUndo(byte[] serializedData, bool skipAidIsKingData)
        {
            // skipAidIsKingData is not used here; both overloads run the same full restore.
            DeserializeIntoForUndo(serializedData);
        }

        /// <inheritdoc />
        public override byte[] SerializeForUndo()
        {
            return _realTimeUndoSerializer.Serialize(_realTimeCaptureManager.CompositeDataCollection);
        }

        public void FireUndoTransationBegin(string undoRedoText, FittingSide side)
        {
            _transactionUndoText = undoRedoText;
            _transactionUndoSide = side;

            OnUndoTransationBegin(undoRedoText, side);
        }

        public void FireUndoTransactionEnd()
        {
            // End passes on the text and side saved by FireUndoTransationBegin, so Begin has to
            // run first; afterwards both are reset to null and FittingSide.None.
            OnUndoTransactionEnd(_transactionUndoText, _transactionUndoSide);
            _transactionUndoText = null;
            _transactionUndoSide = FittingSide.None;
        }

        public void FireUndoTransactionRollBack()
        {
            // Unlike end, rollback and abort clear the saved transaction without passing its text
            // or side on.
            _transactionUndoText = null;
            _transactionUndoSide = FittingSide.None;
            OnUndoTransactionRollBack(EventArgs.Empty);
        }

        public void FireUndoTransactionAbort()
        {
            _transactionUndoText = null;
            _transactionUndoSide = FittingSide.None;
            OnUndoTransactionAbort(EventArgs.Empty);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The entry is matched through its UndoItem reference; if no entry matches, Dispose
            // leaves the list unchanged.
            var item = GlobalFittingData.Instance.UndoMgr.UndoItemsToTrack.FirstOrDefault(x => x.UndoItem == this);
            if (item != null)
            {
                GlobalFittingData.Instance.UndoMgr.UndoItemsToTrack.Remove(item);
            }
        }
    }
}
