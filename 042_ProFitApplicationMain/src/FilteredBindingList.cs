using System.Collections; // Required for IEnumerable

namespace ProFit.Application.Main;

using System.Collections.Generic; // Required for List<T>
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions; // Required for PropertyDescriptor

// This class extends BindingList<T> by implementing 
// filtering behavior. The type parameter T is the type '
// of objects in the list.
// Note: This class does not take into account nested 
// properties.
public class FilteredBindingList<T> :
    BindingList<T>, IBindingListView, IEnumerable
{
    private bool isSortedValue;
    private ListSortDirection sortDirectionValue;
    private PropertyDescriptor sortPropertyValue;
    private string filterValue;
    /// <summary>
    /// Holds every item regardless of the filter; the visible Items are rebuilt from it when a
    /// filter is removed or replaced.
    /// </summary>
    private List<T> originalListValue = new();

    // Constructors
    public FilteredBindingList() { }
    /// <summary>
    /// Items go through Add, so each one raises ItemAdded and is mirrored into OriginalList.
    /// </summary>
    public FilteredBindingList(ICollection<T> collection)
    {
        foreach (T item in collection)
            Add(item);
    }

    public List<T> OriginalList => originalListValue;

    // Handle sorting and searching

    // Override the features the base supports
    // Searching
    protected override bool SupportsSearchingCore
    {
        get { return true; }
    }

    // Implement the searching
    protected override int FindCore(PropertyDescriptor prop, object key)
    {
        PropertyInfo internalProperty = typeof(T).GetProperty(prop.Name);

        // If we have a valid property, walk down ourselves
        if (key != null)
        {
            // A null key never matches. The result is an index into the currently visible items,
            // not into OriginalList.
            for (int i = 0; i < Count; ++i)
            {
                T item = Items[i];

                if (object.Equals(internalProperty.GetValue(item, null), key))
                    return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// The property lookup ignores case, and an unknown property name gives -1 rather than an
    /// exception.
    /// </summary>
    public int Find(string property, object key)
    {
        // Get the property info for the specified property.
        PropertyDescriptor prop =
        TypeDescriptor.GetProperties(typeof(T)).Find(property, true);

        if (prop == null)
            return -1;

        return FindCore(prop, key);
    }

    // Sorting
    protected override bool SupportsSortingCore
    {
        get { return true; }
    }

    // Determine if the list is sorted
    protected override bool IsSortedCore
    {
        get { return isSortedValue; }
    }

    // Determine the property descriptor
    // for the sort
    protected override PropertyDescriptor SortPropertyCore
    {
        get { return sortPropertyValue; }
    }

    /// <summary>
    /// Copy the sorted property and direction from the given list.
    /// Useful when a new list is created, but you wish the sort to survive refresh.
    /// </summary>
    /// <param name="list">The list to copy the sorted state from</param>
    public void CopySorting(FilteredBindingList<T> list)
    {
        if (list != null)
        {
            ApplySortCore(list.SortPropertyCore, list.SortDirectionCore);
        }
    }

    // Determine the direction of the sort.
    protected override ListSortDirection SortDirectionCore
    {
        get { return sortDirectionValue; }
    }

    /// <summary>
    /// Apply sorting to a list by property.
    /// </summary>
    /// <param name="propertyName">The name of the property to sort on</param>
    /// <param name="direction">Ascending or Descending sort order</param>
    public void ApplySort(string propertyName, ListSortDirection direction)
    {
        // Unlike Find, this lookup is case-sensitive and an unknown name throws.
        PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties(typeof(T))[propertyName];
        if (propertyDescriptor == null)
        {
            throw new ArgumentException(propertyName + " is not a valid property for type:" + typeof(T).Name);
        }
        ApplySortCore(propertyDescriptor, direction);
    }

    // This comparer uses reflection to find the property 
    // on which the sort is performed.
    private class PropertyComparer : IComparer<T>
    {
        private readonly PropertyDescriptor property;
        private readonly ListSortDirection direction;

        public PropertyComparer(PropertyDescriptor property,
        ListSortDirection direction)
        {
            this.property = property;
            this.direction = direction;
        }

        // Implement an IComparer<T>. The sort direction is
        // held in an instance variable so that the Compare method
        // can always sort in the correct direction.
        public int Compare(T x, T y)
        {
            // With no sort property, every pair compares equal.
            if (property == null) return 0;

            object xValue = property.GetValue(x);
            object yValue = property.GetValue(y);

            if (direction == ListSortDirection.Ascending)
            {
                // Comparer.Default orders null before any value and throws when a value does not
                // implement IComparable.
                return Comparer.Default.Compare(xValue, yValue);
            }

            // Descending order swaps the operands instead of negating the result.
            return Comparer.Default.Compare(yValue, xValue);
        }
    }

    // Override the base behavior. This method sorts 
    // the list using the given property and direction.
    protected override void ApplySortCore(PropertyDescriptor prop,
    ListSortDirection direction)
    {
        // The property and direction are stored even when no sort can be done, so ResetList and
        // EndNew reuse them later.
        sortPropertyValue = prop;
        sortDirectionValue = direction;

        // Only a List<T> backing store can be sorted in place; any other store leaves the list
        // reported as unsorted.
        if (Items is List<T> itemlist)
        {
            PropertyComparer pc = new PropertyComparer(prop, direction);
            itemlist.Sort(pc);
            isSortedValue = true;
            ResetBindings();
        }
        else
        {
            isSortedValue = false;
        }
    }

    // Override the base behavior. This method removes
    // the sort from the list.
    public void RemoveSort()
    {
        RemoveSortCore();
    }

    protected override void RemoveSortCore()
    {
        // The current order is kept. Only the sorted state and property are cleared, and the
        // direction is left as it was.
        isSortedValue = false;
        sortPropertyValue = null;
    }


    /// <summary>
    /// This problem would occur with MSFittingModel. <see cref="MSFittingModel.PrepareRHSFittingInstrument"/>
    /// The AddNew method is expected to insert the new object at the end of the list. 
    ///  The way BindingList.AddNew works is as follows:
    ///     1. A new object is created and added to the end of the collection.This 
    ///     2. weird, since we've wiped out our sort now, it should be below all the 
    ///     3. others. The object is passed up to the calling client as part of the 
    /// ArrayList
    ///     4. collection.
    //      5. At each step, unsorted, list changed notifications are broadcast. The last thing BindingList.AddNew  does it to call BindingList.EndNew
    /// </summary>
    /// <param name="itemIndex"></param>
    public override void EndNew(int itemIndex)
    {
        // A bit of recursion here. Because we already have the 
        // new item sorted following an unsorted addition, we are
        // in effect going to sort the list twice on every add. If
        // you had opted for speed rather than ease of implementation,
        // you could track the sorted state, and if the list was sorted,
        // you would bypass the second sort. Of course, this would mean
        // you then liked to deal intelligently with someone performing
        // custom insertions in a sorted list - do you use tricks to insert
        // in the middle or do you just treat sorted as another way of saying
        // sort on every change?
        if (IsSortedCore && itemIndex > 0 && itemIndex == Count - 1)
        {
            // Re-sorts only when the list is sorted and the new item is last. At index 0 the list
            // holds a single item, so there is nothing to order.
            ApplySortCore(sortPropertyValue, sortDirectionValue);
        }
        base.EndNew(itemIndex);
    }

    // Implement IBindingListView

    #region IBindingListView Members

    // This list does not support advanced sorting.
    public bool SupportsAdvancedSorting
    {
        get { return false; }
    }

    // This list does not support multicolumn sorting, so it 
    // uses the custom, single property sorting facility of
    // BindingList.
    public ListSortDescriptionCollection SortDescriptions
    {
        get { return null; }
    }

    // This method sort the list by more than one property.
    // This example does not support this operation.
    public void ApplySort(ListSortDescriptionCollection sorts)
    {
        throw new System.NotSupportedException();
    }

    // This list supports custom filter strings. This
    // property and its related methods are defined by the
    // IBindingListView interface.
    #region Filtering

    public bool SupportsFiltering
    {
        get { return true; }
    }

    public void RemoveFilter()
    {
        // Setting Filter to null restores all items through ResetList.
        if (Filter != null)
            Filter = null;
    }

    // The following strings can be handled
    // <PropName><Equation><PropValue>
    // "Color IsNotBlankOrWhiteSpace 'Blue'"
    public string Filter
    {
        get { return filterValue; }
        set
        {
            // Setting the same filter again is a no-op and raises no Reset.
            if (filterValue == value)
                return;
            // Regex.IsMatch accepts a match anywhere in the string. For example, "Color='Blue'"
            // passes.
            if (!string.IsNullOrEmpty(value) && !Regex.IsMatch(value, BuildRegExForFilterFormat(), RegexOptions.Singleline))
            {
                throw new ArgumentException("Filter is not in the format: propName[<>=]'value'.");
            }

            // Every part is parsed before the list is touched.
            if (!string.IsNullOrEmpty(value))
                foreach (string part in value.Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries))
                    ParseFilter(part);

            // Turn off list changed events.
            this.RaiseListChangedEvents = false;

            // While list change events are off, Add in ApplyFilter and Items.Add in ResetList
            // raise no ItemAdded, so OriginalList is not extended while items are shown again.
            if (string.IsNullOrEmpty(value))
            {
                ResetList();
            }
            else
            {
                int itemPosition = 0;
                // Parts joined by " AND " are applied one after another, each narrowing what the
                // previous part left. For example, "A='1' AND B='2'" keeps items where A is 1 and
                // B is 2.
                string[] values = value.Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries);
                // Needed to reset the list in case the filter is narrower than in the filter was before
                bool listReset = false;
                for (; itemPosition < values.Length; itemPosition++)
                {
                    string filterPart = values[itemPosition].ToString();
                    // only reset the list when the filterValue does not contain the new value
                    // This is required for the AND filters (previously both of applied on the base list and where never filtered)
                    if (!string.IsNullOrEmpty(filterValue) && !filterValue.Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries).All(p => values.Contains(p)) && !listReset)
                    {
                        // Items are restored from OriginalList at most once, and only when some
                        // part of the previous filter is not a part of the new one. A filter that
                        // extends the old one keeps narrowing the already filtered items. With no
                        // previous filter, the items are taken as already complete.
                        ResetList();
                        listReset = true;
                    }
                    SingleFilterInfo threeParts = ParseFilter(filterPart);
                    ApplyFilter(threeParts);
                }
            }

            // Store the filterValue.
            filterValue = value;

            // Turn on list changed events.
            RaiseListChangedEvents = true;

            // Reset the binding
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
    }


    /// <summary>
    /// Builds expression to check whether the Filter value is valid.
    /// </summary>
    /// <returns>Concated A regular expression to check whether the Filter value is valid.</returns>
    public static string BuildRegExForFilterFormat()
    {
        var pattern = new System.Text.StringBuilder();
        // Both "[Color] = 'Blue'" and "Level>5" pass this pattern.
        pattern.Append(@"\[?[\w\s]+\]?\s?"); // Match [Prop] or Prop with or without space after it
        pattern.Append("[><=%]"); //Then operator
        pattern.Append(@"\s?'?.+'?"); // Then Not String with remaining 'value'
        return pattern.ToString();
    }

    // Reset the list when property change
    private void ResetList()
    {
        // ClearItems raises no Reset while events are off. Restored items go straight into Items,
        // bypassing InsertItem, so OriginalList is left untouched.
        this.ClearItems();
        foreach (T item in originalListValue)
            this.Items.Add(item);
        // The sort is applied again because items come back in OriginalList order.
        if (IsSortedCore)
            ApplySortCore(SortPropertyCore, SortDirectionCore);
    }

    #endregion

    private T removedItem;

    protected override void ClearItems()
    {
        if (RaiseListChangedEvents)
            originalListValue.Clear();
        base.ClearItems();
    }

    protected override void RemoveItem(int index)
    {
        removedItem = this[index];
        base.RemoveItem(index);
    }

    protected override void OnListChanged(ListChangedEventArgs e)
    {
        // New items can be added through the binding only while no filter is active.
        if (e.ListChangedType == ListChangedType.Reset)
        {
            if (Filter == null || Filter == "")
                AllowNew = true;
            else
                AllowNew = false;
        }

        if (e.ListChangedType == ListChangedType.ItemAdded)
        {
            // Every visible addition is mirrored into OriginalList; this runs only while list
            // change events are on.
            OriginalList.Add(base[e.NewIndex]);

            // If we have a filter, reapply it
            if (!string.IsNullOrEmpty(Filter))
            {
                // To do this, we will remove the filter and
                // then reinstate it. This is not the most 
                // efficient way to do this, but this method is
                // called infrequently, so it will not be a 
                // performance issue.
                string tempFilter = Filter;
                // Clearing the filter restores all items, including the new one. Setting the
                // filter again then hides the new item unless it matches.
                Filter = "";
                Filter = tempFilter;
            }
        }

        if (e.ListChangedType == ListChangedType.ItemDeleted)
        {
            OriginalList.Remove(removedItem);
        }

        base.OnListChanged(e);
    }

    /// <summary>
    /// Apply the filter defined.
    /// </summary>
    /// <param name="filterParts">The expected value of the evaluation expression</param>
    internal void ApplyFilter(SingleFilterInfo filterParts)
    {
        // For each item in the full list, evaluate the value
        var matchList = new List<T>();
        PropertyDescriptor currentPropertyDescriptor = TypeDescriptor.GetProperties(typeof(T))[filterParts.PropName];

        // The filtered property type must implement IComparable; otherwise the filter fails before
        // any item is removed.
        if (currentPropertyDescriptor.PropertyType.GetInterface("IComparable") == null)
        {
            throw new System.InvalidOperationException("Filtered property must implement IComparable.");
        }

        // Iterates the currently visible items, not OriginalList, so each part narrows the result
        // of the previous part.
        foreach (T item in this)
        {
            // An item whose property value is null never matches any operator.
            if (filterParts.PropDesc.GetValue(item) == null) continue;
            int evaluationResult = (filterParts.PropDesc.GetValue(item) as IComparable).CompareTo(filterParts.CompareValue);
            if (filterParts.OperatorValue == FilterOperator.EqualTo && evaluationResult == 0)
            {
                matchList.Add(item);
            }

            if (filterParts.OperatorValue == FilterOperator.GreaterThan && evaluationResult > 0)
            {
                matchList.Add(item);
            }

            if (filterParts.OperatorValue == FilterOperator.GreaterThanOrEqualTo && evaluationResult >= 0)
            {
                matchList.Add(item);
            }

            if (filterParts.OperatorValue == FilterOperator.LessThan && evaluationResult < 0)
            {
                matchList.Add(item);
            }

            if (filterParts.OperatorValue == FilterOperator.LessThanOrEqualTo && evaluationResult <= 0)
            {
                matchList.Add(item);
            }

            // Contains compares the string forms, ignoring case in the current culture; the
            // CompareTo result is not used for it.
            if (filterParts.OperatorValue == FilterOperator.Contains
                && filterParts.PropDesc.GetValue(item).ToString().IndexOf(filterParts.CompareValue.ToString(), StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                matchList.Add(item);
            }
        }

        // Remove all items in the filtered list that are not in the match list
        ClearItems();

        // Matches are added again through Add. Because events are off inside Filter, this does not
        // grow OriginalList.
        foreach (T fitem in matchList)
            Add(fitem);
    }

    /// <summary>
    /// Parses filter value into its three parts
    /// </summary>
    /// <param name="filterPart">A filter value in the following format [Prop] IsGreaterThan '77.1f'</param>
    /// <returns>Three parts into its own property. SinlgeFilterInfo.PropName,SinlgeFilterInfo.Operator,SingleFilterInfo.Value</returns>
    [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
    internal SingleFilterInfo ParseFilter(string filterPart)
    {
        SingleFilterInfo filterRows = default;
        filterRows.OperatorValue = DetermineFilterOperator(filterPart);
        // Having the separator as char is a big limitation and we have to cut the string using '=','<' etc.
        string[] dataParts = filterPart.Split(FilterOperatorConverter.Convert(filterRows.OperatorValue), StringSplitOptions.RemoveEmptyEntries);
        filterRows.PropName = dataParts[0].Replace("[", "").Replace("]", "").Replace(" AND ", "").Trim();  // remove optional brackets

        // Get Property info
        PropertyDescriptor propDesc = TypeDescriptor.GetProperties(typeof(T))[filterRows.PropName];
        if (propDesc == null)
        {
            throw new System.InvalidOperationException("Specified property to filter " + filterRows.PropName + " on does not exist on type: " + typeof(T).Name);
        }

        // Parse compare value - will still be encapsulated in quote
        // Initial implemntation required support for Between (e.g. Specrun.Audible BETWEEN 499 AND 501)
        // This is not required anymore as we are filtering based on the displayed value
        filterRows.PropDesc = propDesc;
        // Only the text between the first and second operator characters is used, so a value that
        // contains an operator character is cut there.
        string unprocessedCompareValue = dataParts[1];

        // Parse off quotes
        string compareValue = StripOffQuotes(unprocessedCompareValue);
        try
        {
            // Should handle converting
            TypeConverter converter = TypeDescriptor.GetConverter(propDesc.PropertyType);
            // The TypeConverter turns the text into the property type, for example "5" into 5 for
            // an int property, so CompareTo compares values of the same type.
            filterRows.CompareValue = converter.ConvertFromString(compareValue);
        }
        catch (NotSupportedException)
        {
            throw new System.InvalidOperationException("Specified filtervalue " + compareValue + " can not be convertedfrom string. Implement a type converter for " + propDesc.PropertyType.ToString());
        }

        return filterRows;
    }

    /// <summary>
    /// Determine the filter operator based on a filter part
    /// </summary>
    /// <param name="filterPart">The filter expression containing the operator</param>
    /// <returns>A filter operator</returns>
    internal FilterOperator DetermineFilterOperator(string filterPart)
    {
        // Checks run in the order below and the first match wins. The first check does not read an
        // '=' directly after '<' or '>' as EqualTo.
        if (string.IsNullOrEmpty(filterPart))
        {
            return FilterOperator.None;
        }

        // If there is a quote, parse only the front part since the value portion could contain one of our filter identifiers
        if (filterPart.IndexOf("'") >= 0)
        {
            // Only the text up to and including the first quote is inspected, so operator
            // characters inside a quoted value do not affect the result.
            filterPart = filterPart.Substring(0, filterPart.IndexOf("'") + 1);
        }

        // Regular expression must be very definitive here
        if (Regex.IsMatch(filterPart, @"[^>^<]=")) // Negating a > or < with trailing = - since those could also be integrated into the expression separated by an 'AND'
        {
            return FilterOperator.EqualTo;
        }

        if (Regex.IsMatch(filterPart, @"<[^>^=]")) // Negating the <> union
        {
            return FilterOperator.LessThan;
        }

        if (Regex.IsMatch(filterPart, @"<=[^>^=]"))
        {
            return FilterOperator.LessThanOrEqualTo;
        }

        if (Regex.IsMatch(filterPart, @"[^<]>[^=]")) // Negating the <> union
        {
            return FilterOperator.GreaterThan;
        }

        if (Regex.IsMatch(filterPart, @"[^<]>=[^=]"))
        {
            return FilterOperator.GreaterThanOrEqualTo;
        }

        if (Regex.IsMatch(filterPart, @"[^>^<]%")) // & % after, this must be a LIKE, no need to overly confirm the LIKE value.
        {
            return FilterOperator.Contains;
        }

        // A part with no recognised operator gives None, and ParseFilter then splits it on a
        // space.
        return FilterOperator.None;
    }

    #endregion

    internal static string StripOffQuotes(string filterPart)
    {
        // Parse off quotes
        if (Regex.IsMatch(filterPart, @"'.+'"))
        {
            // For example, "'Blue'" becomes "Blue", while "''", which has nothing between the
            // quotes, is returned unchanged.
            int start = filterPart.IndexOf('\'');
            filterPart = filterPart.Remove(start, 1);

            start = filterPart.LastIndexOf('\'');
            filterPart = filterPart.Remove(start, 1);
            filterPart = filterPart.Trim();
        }

        return filterPart;
    }
}
