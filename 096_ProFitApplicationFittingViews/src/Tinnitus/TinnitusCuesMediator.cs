/*
 * Lazily created singleton that holds two lists of bool flags, one for hovered cues and one for
 * selected cues, shared by every caller of Instance. Callers set the lists directly and then call
 * the Fire methods or ClearSelections to raise the matching event. SuppressEvents mutes all three
 * events. Reset clears the state and drops the static instance, so the next Instance access
 * creates a new object.
 */
using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Tinnitus
{
    public class TinnitusCuesMediator : ITinnitusCuesMediator
    {

        private static TinnitusCuesMediator _instance = null;

        private List<bool> _hoveredIndexes;
        private List<bool> _selectedIndexes;


        private bool _suppressEvents;

        #region Construction
        private TinnitusCuesMediator()
        {
        }

        public static TinnitusCuesMediator Instance
        {
            get
            {
                // The object is created on first access, and again after Reset has set _instance
                // to null.
                if (_instance == null)
                {
                    _instance = new TinnitusCuesMediator();
                }
                return _instance;
            }
        }
        #endregion

        public event EventHandler HoveredIndexesChanged;
        public event SelectionChangedHandler SelectedIndexesChanged;
        public event EventHandler SelectionCleared;
        public List<bool> HoveredIndexes
        {
            get { return _hoveredIndexes; }
            set { _hoveredIndexes = value; }
        }

        public List<bool> SelectedIndexes
        {
            get { return _selectedIndexes; }
            set { _selectedIndexes = value; }
        }

        public bool SuppressEvents
        {
            get { return _suppressEvents; }
            set { _suppressEvents = value; }
        }

        public void FireHoveredIndexesChanged()
        {
            // With SuppressEvents set, callers can change the lists without notifying anyone. The
            // event is raised with this object as sender and null arguments.
            if (!SuppressEvents && this.HoveredIndexesChanged != null)
            {
                HoveredIndexesChanged(this, null);
            }
        }
        public void FireSelectedIndexesChanged(TinnitusSelectionChangedSource source)
        {
            if (!SuppressEvents && this.SelectedIndexesChanged != null)
            {
                // The source tells handlers which side triggered the selection change.
                SelectedIndexesChanged(this, new TinnitusSelectionChangedEventArgs(source));
            }
        }

        /// <summary>
        /// Handlers attached to this object do not move to the instance created next. Both lists
        /// become null, so code reading them after Reset must allow for null.
        /// </summary>
        public void Reset()
        {
            _selectedIndexes = null;
            _hoveredIndexes = null;
            _suppressEvents = false;
            _instance = null;
        }

        /// <summary>
        /// This only raises SelectionCleared; it leaves _selectedIndexes unchanged, so clearing the
        /// flags is up to the handlers or callers.
        /// </summary>
        public void ClearSelections()
        {
            if (!SuppressEvents && this.SelectionCleared != null)
            {
                this.SelectionCleared(this, null);
            }
        }
    }

    public class TinnitusSelectionChangedEventArgs : EventArgs
    {
        private TinnitusSelectionChangedSource _source;

        public TinnitusSelectionChangedEventArgs(TinnitusSelectionChangedSource source)
        {
            this._source = source;
        }

        public TinnitusSelectionChangedSource Source
        {
            get { return this._source; }
        }
    }
}
