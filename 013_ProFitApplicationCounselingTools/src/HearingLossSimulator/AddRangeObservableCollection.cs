using System; 
using System.Collections.Specialized; 
using System.Collections.Generic; 
using System.Collections.ObjectModel;
using System.Linq;

namespace ProFit.Application.CounselingTools.HearingLossSimulator 
{ 
/// <summary>
/// Defines an AddRange method and supporting properties for an ObservableCollection that expedites its use
/// with collection addition events and notifications
/// </summary>
    public class AddRangeObservableCollection<T> : ObservableCollection<T> 
    { 
        /// <summary>
        /// While true, OnCollectionChanged raises nothing. Count and indexer property notifications
        /// still fire for each Add.
        /// </summary>
        private bool _suppressOnCollectionChanged; 
  
        /// <summary>
        /// Add a range of items to a collection, suppressing notification of each addition.
        /// </summary>
        /// <param name="items">New items to be added to the collection.</param>
        public void AddRange(IEnumerable<T> items) 
        { 
            if (items == null)
            { 
                // Only a null argument throws. An empty sequence is a no-op.
                throw new ArgumentNullException("items");
            } 
  
            // Skips the Reset notification when there is nothing to add. The items are enumerated
            // twice, once here and again in the loop.
            if (items.Any()) 
            { 
                try 
                { 
                    _suppressOnCollectionChanged = true; 
                    foreach (T item in items) 
                    { 
                        Add(item);
                    } 
                } 
                finally 
                { 
                    // The finally block always clears the flag and raises a single Reset, even if
                    // enumeration throws partway. Items added before the throw stay in the
                    // collection.
                    _suppressOnCollectionChanged = false; 
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                } 
            } 
        } 

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) 
        { 
            if (!_suppressOnCollectionChanged) 
            { 
                base.OnCollectionChanged(e);
            } 
        } 
    }
}
