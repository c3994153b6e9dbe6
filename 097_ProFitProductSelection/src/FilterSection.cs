using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.ProductSelection
{
    /// <summary>
    /// Represents a Set of Filter Items that are thematically related.  For example, a 
    /// FilterSection for Ear Level contains a set of FilterItems for BTE, Mini RITE, etc.
    /// </summary>
    public class FilterSection : BaseNotifyPropertyChanged
    {
        ObservableCollection<FilterItem> _filterItems;
        bool _isEnabled = true;
        bool _sectionWouldRemainAfterFiltering = true;
        public FilterSection()
        {
            FilterItems = new ObservableCollection<FilterItem>();
        }


        public FilterSectionStyle SectionStyle { get; set; }

        public string Text { get; set; }

        public int ID { get; set; }

        public bool IsFavorites { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value, "IsEnabled"); }
        }

        /// <summary>
        /// Listens to ProductsWouldRemainAfterFiltering and clears SectionWouldRemainAfterFiltering if this
        /// is the last option available to select.
        /// </summary>
        private void filterItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProductsWouldRemainAfterFiltering")
            {
                // A section remains only while at least one item remains; an empty FilterItems
                // gives false.
                SectionWouldRemainAfterFiltering = FilterItems.Any(fi => fi.ProductsWouldRemainAfterFiltering == true);
            }
        }

        public bool SectionWouldRemainAfterFiltering
        {
            get { return _sectionWouldRemainAfterFiltering; }
            set { SetProperty(ref _sectionWouldRemainAfterFiltering, value, "SectionWouldRemainAfterFiltering"); }
        }

        public ObservableCollection<FilterItem> FilterItems
        {
            get { return _filterItems; }
            set
            {
                _filterItems = value;
                this.OnPropertyChanged("FilterItems");
                // Called before the items are wired up, so bindings reread VisibleFilterItems and
                // ColumnCount for the new collection straight away.
                this.RefreshVisibleFilterItems();

                // Handlers attached to items of a previously assigned collection are not detached
                // here, so a replaced collection keeps notifying this section.
                foreach (var filterItem in _filterItems)
                {
                    filterItem.PropertyChanged += filterItem_PropertyChanged;
                }

                // A null value throws here, after FilterItems and VisibleFilterItems change
                // notifications have already been raised.
                _filterItems.CollectionChanged += _filterItems_CollectionChanged;
            }
        }

        /// <summary>
        /// Listens for adds and removes of items from FilterItems collection to ensure we are always 
        /// listening to the right messages from each bindable filter item.
        /// </summary>
        void _filterItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The handler is removed, then added again, for every current item, so each ends with
            // exactly one subscription whether it is new or old. Items already removed from the
            // collection are not detached by this loop.
            foreach (var filterItem in _filterItems)
            {
                filterItem.PropertyChanged -= filterItem_PropertyChanged;
                filterItem.PropertyChanged += filterItem_PropertyChanged;
            }

        }
        /// <summary>
        /// Invoke after updating filter items (add/remove or property changes)
        /// </summary>
        public void RefreshVisibleFilterItems()
        {
            this.OnPropertyChanged("VisibleFilterItems");
            this.OnPropertyChanged("ColumnCount");
        }

        /// <summary>
        /// This is what's displayed on the list.  Items with ProductsWouldRemainAfterFiltering = false show up 'unchecked'
        /// in colloquial language.
        /// </summary>
        public List<FilterItem> VisibleFilterItems
        {
            get
            {
                // A new list is built on every read, so bindings see changes only after
                // RefreshVisibleFilterItems raises the notification.
                return _filterItems.Where(i => i.ProductsWouldRemainAfterFiltering).ToList();
            }
        }

        /// <summary>
        /// This property is used to determine whether to put filter items in one or two columns. 
        /// </summary>
        public int ColumnCount
        {
            get
            {
                // VisibleFilterItems is rebuilt on each access, so this test filters the items
                // twice; it is never null once the collection is set. With 0 or 1 visible items
                // one column is used, otherwise two.
                if (VisibleFilterItems == null || VisibleFilterItems.Count <= 1)
                {
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
        }
    }

    
}
