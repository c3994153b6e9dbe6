using System;

namespace ProFit.Framework.Undo
{
    /// <summary>
    /// All undo items must adhere to this interface which allows the stream to serialize your undo bag
    /// </summary>
    public interface IUndoItem
    {
        /// <summary>
        /// Raised when the undo stream wants to BEGIN listening for transactions for this object
        /// </summary>
        event UndoTransationEventHandler UndoTransationBegin;

        /// <summary>
        /// Raised when the undo stream wants to END listening for transactions for this object
        /// </summary>
        event UndoTransationEventHandler UndoTransactionEnd;

        /// <summary>
        /// Raised when the undo stream wants your item to roll back all changes
        /// </summary>
        event EventHandler UndoTransactionRollBack;

        /// <summary>
        /// Raised when the undo stream wants your item to abort all changes
        /// </summary>
        event EventHandler UndoTransactionAbort;

        /// <summary>
        /// Serializes the current item into a byte array
        /// </summary>
        /// <returns>A byte array of the original data</returns>
        byte[] SerializeForUndo();

        /// <summary>
        /// Serializes the byte array into the current item
        /// </summary>
        /// <param name="serializedData">A byte array of the original data</param>
        void DeserializeIntoForUndo(byte[] serializedData);

        /// <summary>
        /// Serializes the byte array into the current item(restoring some state that does NOT appear in the undo serialized data)
        /// </summary>
        /// <param name="serializedData">A byte array of the original data</param>
        /// <param name="skipAidIsKingData">If true, the state data should be skipped during the serialization of the given data</param>
        void DeserializeIntoForUndo(byte[] serializedData, bool skipAidIsKingData);

        /// <summary>
        /// Gets an UNIQUE ID of this object (no other undoable object should share the same value as this)
        /// </summary>
        Guid UniqueObjectInstanceID { get; }
    }
}
