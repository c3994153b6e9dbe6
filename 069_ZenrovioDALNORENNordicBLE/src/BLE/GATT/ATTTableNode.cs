/*
 * Base for nodes of a handle-ordered ATT table. Each node holds a handle range, a UUID, links to
 * the next and previous nodes, and a Value of type T. Each of the handle, UUID and link setters
 * sets Stale only when the new value differs from the current one. This lets a subclass rebuild
 * Value lazily, as ServiceNode does, rather than after every change. Ordering and equality are
 * left to subclasses.
 */
using System;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public abstract class ATTTableNode<T> : IComparable<ATTTableNode<T>>, IEquatable<ATTTableNode<T>>
    {
        #region Private Fields
        private UInt16 _startHandle;
        private UInt16 _endHandle;
        private IUUID _uuid;

        private ATTTableNode<T> _next;
        private ATTTableNode<T> _previous;
        #endregion

        #region Public Properties
        public UInt16 StartHandle
        {
            get
            {
                return _startHandle;
            }
            protected set
            {
                // An unchanged value leaves Stale as it is. Nothing in this class clears Stale, so
                // resetting it falls to the subclass that builds Value.
                if (value != _startHandle)
                {
                    Stale = true;
                    _startHandle = value;
                }
            }
        }

        public UInt16 EndHandle
        {
            get
            {
                return _endHandle;
            }
            protected set
            {
                if (value != _endHandle)
                {
                    Stale = true;
                    _endHandle = value;
                }
            }
        }

        public IUUID Uuid
        {
            get
            {
                return _uuid;
            }
            protected set
            {
                // Both operands are IUUID, so this compares references. A distinct but equal UUID
                // object still marks the node stale.
                if (value != _uuid)
                {
                    Stale = true;
                    _uuid = value;
                }
            }
        }

        public bool Stale { get; protected set; }

        public virtual T Value { get; protected set; }

        public ATTTableNode<T> Next
        {
            get
            {
                return _next;
            }
            protected set
            {
                // Links are compared by reference as well, so only pointing at a different node
                // marks the node stale.
                if (value != _next)
                {
                    Stale = true;
                    _next = value;
                }
            }
        }

        public ATTTableNode<T> Previous
        {
            get
            {
                return _previous;
            }
            protected set
            {
                if (value != _previous)
                {
                    Stale = true;
                    _previous = value;
                }
            }
        }
        #endregion

        #region Public Methods

        public virtual void MarkStale()
        {
            Stale = true;
        }

        public abstract int CompareTo(ATTTableNode<T> other);

        public abstract bool Equals(ATTTableNode<T> other);
        #endregion
    }
}
