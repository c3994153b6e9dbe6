using System;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.ProductSelection
{
    [Serializable]
    public class ProductSelectionDeserializedProductNotFoundException : ApplicationException
    {
        public ProductSelectionDeserializedProductNotFoundException(string message)
            : base(message) { }
        public ProductSelectionDeserializedProductNotFoundException(string message, Exception inner)
            : base(message, inner) { }
    }

    /// <summary>
    /// Represents a Condition for application of a Set, i.e., combination of selections must include this filter item
    /// to be eligible for set.
    /// </summary>
    public class FilterItem : BaseNotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for both FilterActive and SpecialFilterActiveThatCanOnlyTurnOn, so the two
        /// properties always read the same value.
        /// </summary>
        bool _filterActive;

        /// <summary>
        /// Starts true so a new item counts as selectable until something marks it otherwise.
        /// </summary>
        bool _productsWouldRemainAfterFiltering = true;

        public FilterItem()
        {
        }


        /// <summary>
        /// Fires when filter condition changes, i.e., User Toggles a Filter Item.
        /// </summary>
        public Action<FilterItem> OnFilterChanged { get; set; }

        public int ID { get; set; }

        public string Text { get; set; }

        public string ToolTipText { get; set; }

        /// <summary>
        /// The product group implementation is based on the fact that multiple dimensions in Hearing
        /// Aid Description Structures can share the same description.  We prepend them with a '_'
        /// i.e. _CIC Style/Sizes follow __Text Label Price and __Detail Option Value __LabelText 
        /// </summary>
        public bool ThisIsAProductGroup { get; set; }

        public bool FilterActive
        {
            get { return _filterActive; }
            set
            {
                // Change notifications and OnFilterChanged fire only on a real change, so setting
                // the same value twice raises nothing.
                if (_filterActive != value)
                {
                    _filterActive = value;
                    this.OnPropertyChanged("FilterActive");
                    // Both names are raised because both properties read the same field and
                    // bindings to either must refresh.
                    this.OnPropertyChanged("SpecialFilterActiveThatCanOnlyTurnOn");

                    if (OnFilterChanged != null)
                    {
                        OnFilterChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// This exists for the binding that handles unselecting a bindout item that's already filtered out.  
        /// </summary>
        public bool SpecialFilterActiveThatCanOnlyTurnOn
        {
            get
            {
                return _filterActive;
            }
            set
            {
                // A false value is ignored, so a binding through this property can switch the
                // filter on but never off.
                if (value == true)
                {
                    // Unlike FilterActive, there is no equality check here, so setting true while
                    // already true still raises both notifications and calls OnFilterChanged
                    // again.
                    _filterActive = value;
                    OnPropertyChanged("FilterActive");
                    OnPropertyChanged("SpecialFilterActiveThatCanOnlyTurnOn");

                    if (OnFilterChanged != null)
                    {
                        OnFilterChanged(this);
                    }
                }
            }
        }

        public bool ProductsWouldRemainAfterFiltering
        {
            get { return _productsWouldRemainAfterFiltering; }
            // SetProperty is expected to raise PropertyChanged, which the owning FilterSection
            // listens for to recompute SectionWouldRemainAfterFiltering.
            set { SetProperty(ref _productsWouldRemainAfterFiltering, value, "ProductsWouldRemainAfterFiltering"); }
        }

        /// <summary>
        /// This facilitates Master / child updates in between CachedFilterItems and CachedVisibleFilterItems
        /// </summary>
        internal FilterItem CloneSourceItem { get; set; }

        internal FilterSection Section { get; set; }
    }
}
