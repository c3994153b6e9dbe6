using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

using System.Data.Common;

namespace Zenrovio.Graphing.GraphPrimitives
{
    /// <summary>
    /// A collection strongly typed <see cref="PointF">Point</see>
    /// elements. 
    /// </summary>
    public class PointFs : CollectionBase
    {
        /// <summary>
        /// Specifies whether the "Changed" event (and by extension the
        /// <see cref="Curve.Changed">Curve.Changed</see> event)
        /// should be fired when a property of this <see cref="PointFs" />
        /// object is modified.
        /// </summary>
        bool changedSuspended = false;

        /// <summary>
        /// Adds a value to the end of the collection. 
        /// </summary>
        /// <param name="value">The <see cref="PointF" /> object to add to the collection.</param>
        public void Add(PointF value)
        {
            // The insert hooks below subscribe to the point and raise Changed. A null entry makes
            // OnInsertComplete throw when it subscribes to the item's event.
            List.Add(value);
        }

        /// <summary>
        /// Represents the entry at the specified index of the collection. 
        /// </summary>
        /// <param name="index"><para>The zero-based index of the entry to locate in 
        /// the the collection. </para></param>
        /// <value> 
        /// The entry at the specified index of the collection. 
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="index"/> is outside the valid range of indexes for the collection.</exception>
        public PointF this[int index]
        {
            get { return ((PointF)(List[index])); }
            set { List[index] = value; }
        }

        /// <summary>
        /// Performs additional custom processes after inserting
        /// a new element into the <see cref="PointFs" />
        /// collection instance.
        /// </summary>
        /// <param name="index">The zero-based index at which to insert value.</param>
        /// <param name="value">The new value of the element at index.</param>
        protected override void OnInsertComplete(int index, object value)
        {
            // Subscribing after the insert completes lets a later edit to the point's X or Y
            // bubble up as this collection's Changed.
            this[index].Changed += new System.EventHandler(this.OnPropertyChanged);
            OnChanged(System.EventArgs.Empty);
            base.OnInsertComplete(index, value);
        }

        /// <summary>
        /// Performs additional custom processes before removing
        /// an element from the <see cref="PointFs" />
        /// collection instance.
        /// </summary>
        /// <param name="index">The zero-based index at which value can be found.</param>
        /// <param name="value">The value of the element to remove from index.</param>
        protected override void OnRemove(int index, object value)
        {
            // Unsubscribes before removal so the removed point stops notifying this collection;
            // the bounds and null checks skip entries that cannot be reached.
            if (index < this.Count && this[index] != null)
                this[index].Changed -= new System.EventHandler(this.OnPropertyChanged);

            base.OnRemove(index, value);
        }

        /// <summary>
        /// Performs additional custom processes after removing
        /// an element from the <see cref="PointFs" />
        /// collection instance.
        /// </summary>
        /// <param name="index">The zero-based index at which value was found.</param>
        /// <param name="value">The value of the element that was removed from index.</param>
        protected override void OnRemoveComplete(int index, object value)
        {
            // Raised only after the item is gone, so handlers see the updated Count.
            OnChanged(System.EventArgs.Empty);
            base.OnRemoveComplete(index, value);
        }

        /// <summary>
        /// Performs additional custom processes before setting
        /// a value in the <see cref="PointFs" />
        /// collection instance.
        /// </summary>
        /// <param name="index">The zero-based index at which oldValue can be found.</param>
        /// <param name="oldValue">The value to replace with newValue.</param>
        /// <param name="newValue">The new value of the element at index.</param>
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            // The old item's handler is detached before replacement; the new item is attached in
            // OnSetComplete.
            if (index < this.Count && this[index] != null)
                this[index].Changed -= new System.EventHandler(this.OnPropertyChanged);
            base.OnSet(index, oldValue, newValue);
        }

        /// <summary>
        /// Performs additional custom processes after setting a value
        /// in the <see cref="PointFs" /> collection instance.
        /// </summary>
        /// <param name="index">The zero-based index at which oldValue can be found.</param>
        /// <param name="oldValue">The value to replace with newValue.</param>
        /// <param name="newValue">The new value of the element at index.</param>
        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            // Attaches to the new item after the set, then reports a single Changed for the
            // replacement.
            this[index].Changed += new System.EventHandler(this.OnPropertyChanged);
            OnChanged(System.EventArgs.Empty);
            base.OnSetComplete(index, oldValue, newValue);
        }

        /// <summary>
        /// Performs additional custom processes before clearing the
        /// contents of the <see cref="PointFs" />
        /// collection instance.
        /// </summary>
        protected override void OnClear()
        {
            // Every handler is detached before the list empties, so cleared points cannot keep
            // raising this collection's Changed.
            foreach (PointF entry in this)
            {
                entry.Changed -= new System.EventHandler(this.OnPropertyChanged);
            }
            base.OnClear();
        }

        /// <summary>
        /// Performs additional custom processes after clearing the
        /// contents of the <see cref="PointFs" />
        /// collection instance.
        /// </summary>
        protected override void OnClearComplete()
        {
            // A Clear raises one Changed in total, not one per removed point.
            OnChanged(System.EventArgs.Empty);
            base.OnClearComplete();
        }

        /// <summary>
        /// Raised whenever a change is made to a property of this object.
        /// </summary>
        public event System.EventHandler Changed;

        /// <summary>
        /// Raises the <see cref="Changed" /> event.
        /// </summary>
        /// <param name="e">A <see cref="System.EventArgs">EventArgs</see>
        /// that contains the event data.</param>
        protected virtual void OnChanged(System.EventArgs e)
        {
            if (ChangedSuspended)
                return;
            if (Changed != null)
            {
                Changed(this, e);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether change notifications are suspended
        /// for this collection and the points it holds.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public virtual bool ChangedSuspended
        {
            get { return this.changedSuspended; }
            set
            {
                if (this.changedSuspended != value)
                {
                    this.changedSuspended = value;
                    // The flag is copied to every current point. Points added afterwards are not
                    // updated and keep their own setting.
                    foreach (PointF p in this)
                    {
                        p.ChangedSuspended = this.changedSuspended;
                    }
                }
            }
        }

        /// <summary>
        /// Sorts a <see cref="PointFs">PointList</see>
        /// object in 'place', by X value.
        /// Use GetSorted() to retrieve a sorted _copy_.
        /// </summary>
        public void Sort()
        {
            // Sorts the inner list directly, bypassing the collection hooks, so no Changed is
            // raised even though the order changes. Ordering is by X via PointF.CompareTo.
            this.InnerList.Sort();
        }

        /// <summary>
        /// Makes and returns a sorted <em>copy</em> of a <see cref="PointFs">PointList</see>
        /// object, sorted by X value.
        /// </summary>
        /// <returns>
        /// An <see cref="ArrayList">ArrayList</see> object that contains a sorted copy of
        /// the elements in (this) <see cref="PointFs">PointList</see> object.
        /// </returns>
        public ArrayList GetSorted()
        {
            // A shallow clone: the copy has its own order but holds the same PointF instances, so
            // edits to those points still raise events here.
            ArrayList sorted = (ArrayList)InnerList.Clone();
            sorted.Sort();
            return sorted;
        }

        /// <summary>
        /// Convert the array object list to an array of points.
        /// </summary>
        /// <param name="points"></param>
        public static explicit operator System.Drawing.PointF[](PointFs points)
        {
            // Builds fresh System.Drawing.PointF values; later edits to the source points do not
            // affect the returned array. An empty collection yields an empty array.
            System.Drawing.PointF[] drawingPoints = new System.Drawing.PointF[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                drawingPoints[i] = new System.Drawing.PointF(points[i].X, points[i].Y);
            }
            return drawingPoints;
        }

        /// <summary>
        /// Forwards the Changed event of a contained point.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        private void OnPropertyChanged(object sender, System.EventArgs e)
        {
            OnChanged(e);
        }

    }
}
