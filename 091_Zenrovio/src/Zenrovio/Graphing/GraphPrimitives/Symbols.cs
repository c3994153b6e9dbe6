using System;
using System.Collections;
using System.ComponentModel;

namespace Zenrovio.Graphing.GraphPrimitives
{
    /// <summary>
    /// A strongly typed collection of <see cref="Symbol">Symbol</see>
    /// elements. 
    /// </summary>
    public class Symbols : CollectionBase
	{

        /// <summary>
        /// Adds a value to the end of the collection. 
        /// </summary>
        /// <param name="value">The <see cref="Symbol" /> object to add to the collection.</param>
        public void Add (Symbol value)
		{
			// The insert hooks below subscribe to the symbol and raise Changed, which reaches the
			// owning Curve.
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
		public Symbol this[int index] 
		{
			// The "as" cast returns null for a non-Symbol entry rather than throwing, so the hooks
			// below would then fail on the null.
			get { return (List[index] as Symbol); }
			set { List[index] = value; }
		}

		/// <summary>
		/// Performs additional custom processes after inserting a new element into the 
		/// collection instance.
		/// </summary>
		/// <param name="index">The zero-based index at which to insert value.</param>
		/// <param name="value">The new value of the element at index.</param>
		protected override void OnInsertComplete(int index, object value)
		{
			// Subscribing after insertion lets later edits to the symbol propagate through this
			// collection to the curve.
			this[index].Changed += new System.EventHandler(this.OnPropertyChanged);
			OnChanged(System.EventArgs.Empty);
			base.OnInsertComplete(index, value);
		}

		/// <summary>
		/// Performs additional custom processes before removing an element from the 
		/// collection instance.
		/// </summary>
		/// <param name="index">The zero-based index at which value can be found.</param>
		/// <param name="value">The value of the element to remove from index.</param>
		protected override void OnRemove(int index, object value)
		{
			// Detaches the handler before removal so the removed symbol no longer notifies this
			// collection.
			if (index < this.Count && this[index] != null)
				this[index].Changed -= new System.EventHandler(this.OnPropertyChanged);

			base.OnRemove(index, value);
		}

		/// <summary>
		/// Performs additional custom processes after removing an element from the collection
		/// instance.
		/// </summary>
		/// <param name="index">The zero-based index at which value was found.</param>
		/// <param name="value">The value of the element that was removed from index.</param>
		protected override void OnRemoveComplete(int index, object value)
		{
			// Raised after removal so handlers see the updated contents.
			OnChanged(System.EventArgs.Empty);
			base.OnRemoveComplete(index, value);
		}

		/// <summary>
		/// Performs additional custom processes before setting a value in the 
		/// collection instance.
		/// </summary>
		/// <param name="index">The zero-based index at which oldValue can be found.</param>
		/// <param name="oldValue">The value to replace with newValue.</param>
		/// <param name="newValue">The new value of the element at index.</param>
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			// Detaches from the outgoing symbol; OnSetComplete attaches to the incoming one.
			if (index < this.Count && this[index] != null)
				this[index].Changed -= new System.EventHandler(this.OnPropertyChanged);

			base.OnSet(index, oldValue, newValue);
		}

		/// <summary>
		/// Performs additional custom processes after setting a value
		/// in the collection instance.
		/// </summary>
		/// <param name="index">The zero-based index at which oldValue can be found.</param>
		/// <param name="oldValue">The value to replace with newValue.</param>
		/// <param name="newValue">The new value of the element at index.</param>
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			// One Changed per replacement, raised after the new symbol is attached.
			this[index].Changed += new System.EventHandler(this.OnPropertyChanged);
			OnChanged(System.EventArgs.Empty);
			base.OnSetComplete(index, oldValue, newValue);
		}

		/// <summary>
		/// Performs additional custom processes before clearing the
		/// element cotnents of the collection instance.
		/// </summary>
		protected override void OnClear()
		{
			// Every handler is detached before clearing so that the removed symbols cannot keep
			// notifying.
			foreach (Symbol symbol in this)
			{
				symbol.Changed -= new System.EventHandler(this.OnPropertyChanged);
			}

			base.OnClear();
		}

		/// <summary>
		/// Performs additional custom processes after clearing the
		/// element contents of the collection instance.
		/// </summary>
		protected override void OnClearComplete()
		{
			// One Changed for the whole Clear, however many symbols were removed.
			OnChanged(System.EventArgs.Empty);
			base.OnClearComplete();
		}

        /// <summary>
        /// Backing variable to tell whether the symbols in this collection are visible.
        /// </summary>
        private bool m_visible = true;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Symbols"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get { return m_visible; }
            set
            {
                // Visibility of the whole collection; it is separate from each symbol's own
                // Visible flag.
                if (m_visible != value)
                {
                    m_visible = value;
                    OnVisibleChanged(System.EventArgs.Empty);
                    OnChanged(System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when the visibility of the collection changes.
        /// </summary>
        public event System.EventHandler VisibleChanged;

        /// <summary>
        /// Raise the <see cref="Symbols.VisibleChanged" /> events.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected virtual void OnVisibleChanged(System.EventArgs e)
        {
            VisibleChanged?.Invoke(this, e);
        }

        /// <summary>
        /// A custom tag object to associate with the curve object.
        /// </summary>
        /// <value>The tag.</value>
        object m_tag = null;
        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>The tag.</value>
        [System.ComponentModel.Browsable(false)]
        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        /// <summary>
        /// Occurs when [changed].
        /// </summary>
        public event System.EventHandler Changed;

        /// <summary>
        /// Called when [changed].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnChanged(System.EventArgs e)
        {
            // Suspended changes are dropped, not queued.
            if (ChangedSuspended)
            {
                return;
            }

            Changed?.Invoke(this, e);
        }


        /// <summary>
        /// Specifies whether the "Changed" event
        /// should be fired when a property of this <see cref="Symbols" />
        /// object is modified.
        /// </summary>
        bool changedSuspended = false;

        /// <summary>
        /// Gets or sets a value indicating whether [changed suspended].
        /// </summary>
        /// <value><c>true</c> if [changed suspended]; otherwise, <c>false</c>.</value>
        [System.ComponentModel.Browsable(false)]
        public virtual bool ChangedSuspended
        {
            get { return changedSuspended; }
            set
            {
                if (changedSuspended != value)
                {
                    // The flag is pushed to every current symbol; symbols added later keep their
                    // own flag.
                    changedSuspended = value;

                    foreach (Symbol s in this)
                    {
                        s.ChangedSuspended = changedSuspended;
                    }
                }
            }
        }

        /// <summary>
        /// Sorts a <see cref="Symbols">SymbolList</see>
        /// object in 'place', by X value.
        /// Use GetSorted() to retreive a sorted <emph>copy</emph>.
        /// </summary>
        public void Sort()
        {
            // Sorts by X without going through the collection hooks, so no Changed is raised.
            this.InnerList.Sort();
        }

        /// <summary>
        /// Makes and returns a sorted <em>copy</em> of a <see cref="Symbols">SymbolList</see>
        /// object, sorted by X value.
        /// </summary>
        /// <returns>
        /// An <see cref="ArrayList">ArrayList</see> object that contains a sorted copy of
        /// the elements in (this) <see cref="Symbols">SymbolList</see> object.
        /// </returns>
        public ArrayList GetSorted()
        {
            // A shallow copy: the order is independent, but the Symbol instances are shared with
            // this collection.
            ArrayList sorted = (ArrayList)InnerList.Clone();
            sorted.Sort();
            return sorted;
        }

        /// <summary>
        /// Handle the <see cref="P:PointChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event. </param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        private void OnPropertyChanged(object sender, System.EventArgs e)
        {
            OnChanged(e);
        }
	}
}
