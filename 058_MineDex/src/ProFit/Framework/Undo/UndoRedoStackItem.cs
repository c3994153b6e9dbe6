using System;

namespace ProFit.Framework.Undo
{
    /// <summary>
    /// Immutable once built: the text, blob file name and group identifier cannot change after a
    /// push.
    /// </summary>
    public class UndoRedoStackItem
    {
        /// <summary>
        /// A null undoSyncId means the entry belongs to no group; a shared Guid lets several
        /// entries be undone or redone together.
        /// </summary>
        public UndoRedoStackItem(string undoRedoText, string blobFileName, Guid? undoSyncId)
        {
            UndoRedoText = undoRedoText;
            BlobFileName = blobFileName;
            UndoSyncId = undoSyncId;

        }

        /// <summary>
        /// The UndoRedoText text that the description of this item, this text will appear in the menus 
        /// </summary>
        public string UndoRedoText { get; }

        /// <summary>
        /// The physical filename of the blob data that can be used to undo/redo this item
        /// </summary>
        public string BlobFileName { get; }

        /// <summary>
        /// The UndoSyncId is used as a way to turn on/off multiple undo/redo things at once
        /// </summary>
        public Guid? UndoSyncId { get; }

 
    }
}
