/*
 * Holds back collection-change events while a batch of edits runs, then reports the whole batch as
 * one Reset. While SupressNotification is true, OnCollectionChanged only records that an event was
 * swallowed. Switching suppression off raises a single Reset if anything was recorded. AddRange
 * and ReplaceContents wrap their edits this way.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Shared.Framework.MVVM
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Set when an event was swallowed during suppression, and cleared right after the catch-up
        /// Reset.
        /// </summary>
        private bool _notificationSupressed = false;

        private bool _supressNotification;

        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
        {
        }

        public bool SupressNotification
        {
            get { return _supressNotification; }
            set
            {
                _supressNotification = value;

                // Example: AddRange of three items swallows three Add events, and then this raises
                // exactly one Reset; if nothing was swallowed, no event is raised.
                if (!_supressNotification && _notificationSupressed)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    _notificationSupressed = false;
                }
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (SupressNotification)
            {
                _notificationSupressed = true;
            }
            else
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        ///  Adds a collection of new items to this collection avoiding the notification
        /// when each item is added.  This is a performance optimization.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            // Restoring the old value, rather than forcing false, keeps an enclosing suppression
            // in force. An empty input adds nothing and so raises no Reset.
            bool previousSupressNotificationState = SupressNotification;
            SupressNotification = true;

            foreach (T item in collection)
            {
                Add(item);
            }

            SupressNotification = previousSupressNotificationState;
        }

        /// <summary>
        ///  Replaces the entire collection.  This is a performance optimization
        ///  to avoid the notification while clearing all items.
        /// </summary>
        public void ReplaceContents(IEnumerable<T> newContents)
        {
            bool previousSupressNotificationState = SupressNotification;
            SupressNotification = true;

            Clear();

            foreach (T item in newContents)
            {
                Add(item);
            }

            SupressNotification = previousSupressNotificationState;
        }
    }
}
