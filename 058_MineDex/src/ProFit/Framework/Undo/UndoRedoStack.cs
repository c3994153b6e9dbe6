/*
 * Keeps undo or redo entries in last-in, first-out order, letting only this assembly push, pop or
 * clear them while any caller can peek, count or enumerate. Pop and Peek check the count first and
 * throw UndoException on an empty stack.
 */
using System.Collections;
using System.Collections.Generic;

namespace ProFit.Framework.Undo
{
    /// <summary>
    /// A stack the preserves the undoRedo Text
    /// </summary>
    public class UndoRedoStack : IEnumerable<UndoRedoStackItem>
    {
        private readonly Stack<UndoRedoStackItem> _undoRedoStack;

        public UndoRedoStack()
        {
            _undoRedoStack = new Stack<UndoRedoStackItem>();
        }

        internal void Push(UndoRedoStackItem item)
        {
            _undoRedoStack.Push(item);
        }

        internal UndoRedoStackItem Pop()
        {
            // Checking Count here means an empty pop raises UndoException rather than the generic
            // stack's own exception.
            if (_undoRedoStack.Count > 0)
            {
                return _undoRedoStack.Pop();
            }
            else
            {
                throw new UndoException("The UndoRedoStack has a count of 0, you can NOT pop an item off a stack with a count of 0");
            }
         
        }

        public UndoRedoStackItem Peek()
        {
            if(_undoRedoStack.Count > 0)
            {
                return _undoRedoStack.Peek();
            }else
            {
                throw new UndoException("The UndoRedoStack has a count of 0, you can NOT peek at an item on the stack with a count of 0");
            }
        }

        

        internal void Clear()
        {
            _undoRedoStack.Clear();
        }

        /// <summary>
        /// Count is a method, not a property, so callers must write Count().
        /// </summary>
        public int Count()
        {
            return _undoRedoStack.Count;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (_undoRedoStack.GetEnumerator());
        }

        /// <summary>
        /// Enumeration runs from the most recently pushed item to the oldest and removes nothing.
        /// </summary>
        public IEnumerator<UndoRedoStackItem> GetEnumerator()
        {
            return _undoRedoStack.GetEnumerator();
        }
    }
}
