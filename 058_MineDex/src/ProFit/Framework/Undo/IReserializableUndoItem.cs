using System;

namespace ProFit.Framework.Undo
{
    /// <summary>
    /// This interface applies to those undo objects that need to be re-serialized when an earlier undo item is undone and then a Redo or another undo item is performed
    /// </summary>
    public interface IReserializableUndoItem : IUndoItem
    {
        /// <summary>
        /// Raised when it's time to re-serialize the undo object
        /// </summary>
        event EventHandler RequestReserializeForUndo;
        /// <summary>
        /// Called by the IUndoableManager when it's time to serialize this object for undo (you must reserialize your state with the given pickled data then re-serialize for undo and return that down)
        /// </summary>
        /// <param name="serializedData">The serialized data for the object to undo</param>
        /// <returns>The new serialized data taking into consideration the given original data (existing data + the given data to reset to)</returns>
        byte[] ReserializeForUndo(byte[] serializedData);
    }
}
