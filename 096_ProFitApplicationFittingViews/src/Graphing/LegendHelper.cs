using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// This class provides services to handle graph item legends.
    /// </summary>
    public static class LegendHelper
    {
        /// <summary>
        /// Dependency property for a collection of legend items.
        /// </summary>
        public static readonly DependencyProperty LegendItemsProperty = DependencyProperty.RegisterAttached(
            "LegendItems",
            typeof(ObservableCollection<LegendItemGroup>),
            typeof(LegendHelper),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Dependency property for the sort order of a graph item in its legend.
        /// </summary>
        public static readonly DependencyProperty LegendSortOrderProperty = DependencyProperty.RegisterAttached(
            "LegendSortOrder",
            typeof(int),
            typeof(LegendHelper),
            new UIPropertyMetadata(LegendSortOrderPropertyChanged));

        /// <summary>
        /// Dependency property for the group a graph item belongs nested within its legend.
        /// </summary>
        public static readonly DependencyProperty LegendGroupProperty = DependencyProperty.RegisterAttached(
            "LegendGroup",
            typeof(string),
            typeof(LegendHelper),
            new UIPropertyMetadata(LegendGroupPropertyChanged));

        /// <summary>
        /// Dependency property that determines if a graph item should appear in any graph legends generated for reports.
        /// </summary>
        public static readonly DependencyProperty ReportLegendVisibilityProperty = DependencyProperty.RegisterAttached(
            "ReportLegendVisibility",
            typeof(Visibility),
            typeof(LegendHelper),
            new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Dependency property that determines if a graph item is responsible for translating frequency items in its legend.
        /// </summary>
        public static readonly DependencyProperty IsFrequencyTranslationLegendItemProperty = DependencyProperty.RegisterAttached(
            "IsFrequencyTranslationLegendItem",
            typeof(bool),
            typeof(LegendHelper),
            new PropertyMetadata(false));

        /// <summary>
        /// Dependency property for text displayed in a graph item's legend.
        /// </summary>
        public static readonly DependencyProperty LegendTextProperty = DependencyProperty.RegisterAttached(
            "LegendText",
            typeof(string),
            typeof(LegendHelper),
            new UIPropertyMetadata(LegendTextPropertyChanged));

        /// <summary>
        /// Dependency property for content displayed in a graph item's legend.
        /// </summary>
        public static readonly DependencyProperty NonTextLabelTemplateProperty = DependencyProperty.RegisterAttached(
            "NonTextLabelTemplate",
            typeof(DataTemplate),
            typeof(LegendHelper),
            new UIPropertyMetadata(NonTextLabelTemplatePropertyChanged));

        /// <summary>
        /// Registrations whose legend text changed before the element was loaded; each entry holds
        /// a Loaded subscription until it fires or is cleared.
        /// </summary>
        private static readonly List<PostLoadActivator> _unloadedObjects = new List<PostLoadActivator>();

        /// <summary>
        /// Sets the legend items for a graph object.
        /// </summary>
        public static void SetLegendItems(DependencyObject obj, ObservableCollection<LegendItemGroup> value)
        {
            obj.SetValue(LegendItemsProperty, value);
        }

        /// <summary>
        /// Gets the legend items for a graph object.
        /// </summary>
        public static ObservableCollection<LegendItemGroup> GetLegendItems(DependencyObject obj)
        {
            return (ObservableCollection<LegendItemGroup>)obj.GetValue(LegendItemsProperty);
        }

        /// <summary>
        /// Sets the sort order of a graph object within the legend.
        /// </summary>
        public static void SetLegendSortOrder(DependencyObject obj, int value)
        {
            obj.SetValue(LegendSortOrderProperty, value);
        }

        /// <summary>
        /// Gets the sort order of a graph object within the legend.
        /// </summary>
        public static int GetLegendSortOrder(DependencyObject obj)
        {
            return (int)obj.GetValue(LegendSortOrderProperty);
        }

        /// <summary>
        /// Sets the group a graph object belongs to within a legend.
        /// </summary>
        public static void SetLegendGroup(DependencyObject obj, string value)
        {
            obj.SetValue(LegendGroupProperty, value);
        }

        /// <summary>
        /// Gets the group a graph object belongs to within a legend.
        /// </summary>
        public static string GetLegendGroup(DependencyObject obj)
        {
            return (string)obj.GetValue(LegendGroupProperty);
        }

        /// <summary>
        /// Sets the report legend visibility of a graph object.
        /// </summary>
        public static void SetReportLegendVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(ReportLegendVisibilityProperty, value);
        }

        /// <summary>
        /// Gets the report legend visibility of a graph object.
        /// </summary>
        public static Visibility GetReportLegendVisibility(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(ReportLegendVisibilityProperty);
        }

        /// <summary>
        /// Sets whether a graph object is responsible for translating a frequency within a legend.
        /// </summary>
        public static void SetIsFrequencyTranslationLegendItem(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFrequencyTranslationLegendItemProperty, value);
        }

        /// <summary>
        /// Gets whether a graph object is responsible for translating a frequency within a legend.
        /// </summary>
        public static bool GetIsFrequencyTranslationLegendItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFrequencyTranslationLegendItemProperty);
        }

        /// <summary>
        /// Sets a graph object's legendary text.
        /// </summary>
        public static void SetLegendText(DependencyObject obj, string value)
        {
            obj.SetValue(LegendTextProperty, value);
        }

        /// <summary>
        /// Gets a graph object's legendary text.
        /// </summary>
        public static string GetLegendText(DependencyObject obj)
        {
            return (string)obj.GetValue(LegendTextProperty);
        }

        /// <summary>
        /// Sets a graph object's non-text label template.
        /// </summary>
        public static void SetNonTextLabelTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(NonTextLabelTemplateProperty, value);
        }

        /// <summary>
        /// Gets a graph object's non-text label template.
        /// </summary>
        public static DataTemplate GetNonTextLabelTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(NonTextLabelTemplateProperty);
        }

        /// <summary>
        /// Removes graph item legend registrations that were queued for post-load completion. 
        /// </summary>
        public static void ClearUnloadedGraphLegendObjects()
        {
            // Unsubscribing before clearing keeps the elements from re-registering later through a
            // handler whose list entry is gone.
            foreach (PostLoadActivator activator in _unloadedObjects)
            {
                ((FrameworkElement)activator.Object).Loaded -= activator.OnLoaded;
            }

            _unloadedObjects.Clear();
        }

        /// <summary>
        /// Update graph item legend registrations that were queued while the view wasn't loaded. 
        /// </summary>
        public static void UpdateUnloadedObjects()
        {
            // ToArray is required because each OnLoaded call removes its own entry from the list
            // being iterated.
            foreach (var activator in _unloadedObjects.ToArray())
            {
                // The args are passed as null; OnLoaded only reads the sender, then re-reads the
                // current legend text instead of the queued one.
                activator.OnLoaded(activator.Object, null);
            }
        }

        /// <summary>
        /// Returns legend item wrappers found on the source object or its children that should appear in a view's legend.
        /// </summary>
        public static IReadOnlyList<LegendItemWrapper> DiscoverLegendItemsOnSelfOrDescendants(DependencyObject source)
        {
            // Searches downwards for the graph, so a view containing the graph can be passed;
            // without one the result is an empty list.
            GraphControl graphControl = source?.FindVisualDescendantByType<GraphControl>();
            if (graphControl == null)
            {
                return new List<LegendItemWrapper>();
            }

            // A disabled graph, or one with no legend collection attached, contributes no legend
            // items.
            if (!(bool)graphControl.GetValue(UIElement.IsEnabledProperty) ||
                !(graphControl.GetValue(LegendItemsProperty) is ObservableCollection<LegendItemGroup> legendItems))
            {
                return new List<LegendItemWrapper>();
            }

            return
            (
                from g in legendItems
                from w in g.LegendItems
                select w
            )
            .ToList();
        }

        /// <summary>
        /// Returns legend item wrappers found on the source object or its children that should appear in a report's legend.
        /// </summary>
        public static IReadOnlyList<LegendItemGroup> DiscoverReportLegendItemsOnSelfOrDescendants(DependencyObject source)
        {
            // Items whose ReportLegendVisibility is Collapsed or Hidden are dropped before
            // grouping.
            List<LegendItemWrapper> filteredLegendItems = DiscoverLegendItemsOnSelfOrDescendants(source)
                .Where(x => GetReportLegendVisibility(x.ActualItem) == Visibility.Visible)
                .ToList();
            return filteredLegendItems.GroupAndOrderLegendItems().ToList();
        }

        /// <summary>
        /// Returns a collection of legend items grouped by their header and sorted accordingly.
        /// </summary>
        public static IOrderedEnumerable<LegendItemGroup> GroupAndOrderLegendItems(this IEnumerable<LegendItemWrapper> legendItems)
        {
            var legendGroups = new List<LegendItemGroup>();
            // Grouping uses string equality on Group, so null and empty headers form two separate
            // groups.
            var unsortedLegendGroups = legendItems.GroupBy(x => x.Group);

            foreach (var unsortedLegendGroup in unsortedLegendGroups)
            {
                LegendItemGroup legendGroup = new LegendItemGroup(unsortedLegendGroup.Key);
                // Items keep their registration order within a group when sort orders tie, because
                // OrderBy is stable.
                legendGroup.LegendItems
                    .AddRange(unsortedLegendGroup.OrderBy(x => x.SortOrder));
                legendGroups.Add(legendGroup);
            }

            return legendGroups.OrderGroups();
        }

        /// <summary>
        /// Returns the legend groups ordered so that groups without a header come first.
        /// </summary>
        public static IOrderedEnumerable<LegendItemGroup> OrderGroups(this IEnumerable<LegendItemGroup> groups)
        {
            // The second OrderByDescending replaces the first as the primary key; the stable sort
            // keeps the descending-header order within each tier. Example: headers "B", null, "A"
            // come out as null, "B", "A".
            return groups.OrderByDescending(x => x.GroupHeader)
                .OrderByDescending(x => string.IsNullOrEmpty(x.GroupHeader));
        }

        private static bool TryFindExistingWrapper(DependencyObject d, out LegendItemWrapper existingWrapper)
        {
            existingWrapper = null;
            // Registration looks upwards from the graph item to the graph that owns it.
            GraphControl graph = d.FindVisualAncestorByType<GraphControl>();

            if (graph == null)
            {
                return false;
            }

            var legendItemsByGroup = GetLegendItems(graph);

            // Wrappers are matched by reference to their item, not by Equals, which compares only
            // text.
            existingWrapper = legendItemsByGroup?.SelectMany(g => g.LegendItems).FirstOrDefault(w => d == w.ActualItem);

            return existingWrapper != null;
        }

        private static void AddLegendItem(DependencyObject d, LegendItemWrapper wrapper)
        {
            GraphControl graph = d.FindVisualAncestorByType<GraphControl>();

            if (graph == null)
            {
                return;
            }

            // Assumes the graph has a legend collection attached; a null collection would throw
            // here.
            var legendItems = GetLegendItems(graph);

            // Groups are matched on exact header text, and a new group is appended at the end;
            // RefreshLegendItems reorders afterwards.
            var groupFound = legendItems.FirstOrDefault(x => x.GroupHeader == wrapper.Group);
            if (groupFound == null)
            {
                groupFound = new LegendItemGroup(wrapper.Group);
                legendItems.Add(groupFound);
            }
            groupFound.LegendItems.Add(wrapper);
        }

        private static void RemoveLegendItem(DependencyObject d, LegendItemWrapper wrapper)
        {
            GraphControl graph = d.FindVisualAncestorByType<GraphControl>();

            if (graph == null)
            {
                return;
            }

            var legendItems = GetLegendItems(graph);

            var groupFound = legendItems.FirstOrDefault(x => x.GroupHeader == wrapper.Group);
            if (groupFound != null)
            {
                groupFound.LegendItems.Remove(wrapper);

                // Empty groups are dropped so the legend shows no header without items.
                if (groupFound.LegendItems.Count == 0)
                {
                    legendItems.Remove(groupFound);
                }
            }
        }

        /// <summary>
        /// Rebuilds every group from scratch so that changed sort orders and group names take
        /// effect, then restores group order.
        /// </summary>
        private static void RefreshLegendItems(DependencyObject d)
        {
            GraphControl graph = d.FindVisualAncestorByType<GraphControl>();

            if (graph == null)
            {
                return;
            }

            var legendItems = GetLegendItems(graph);

            // The flattened list is sorted by SortOrder across all groups, so re-adding puts each
            // group's items in order and creates groups in order of their lowest item.
            List<LegendItemWrapper> existingWrappers = legendItems
                .SelectMany(x => x.LegendItems)
                .OrderBy(x => x.SortOrder)
                .ToList();

            foreach (LegendItemGroup groupedLegendItems in legendItems)
            {
                groupedLegendItems.LegendItems.Clear();
            }
            // Clearing each group's items first raises a reset on every inner collection a bound
            // view may still hold.
            legendItems.Clear();

            foreach (LegendItemWrapper existingWrapper in existingWrappers)
            {
                AddLegendItem(d, existingWrapper);
            }

            // ensure groups are sorted after legend item additions
            List<LegendItemGroup> sortedLegendGroups = OrderGroups(legendItems).ToList();

            // Moves are used instead of a clear-and-add so bound views see reorders rather than a
            // rebuild; after each Move, positions before i are already final.
            for (int i = 0; i < sortedLegendGroups.Count; i++)
            {
                int existingIndex = legendItems.IndexOf(sortedLegendGroups[i]);

                if (existingIndex != i)
                {
                    legendItems.Move(existingIndex, i);
                }
            }

            graph.FireLegendItemsChanged();
        }

        private static void LegendSortOrderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only items already in a legend are updated; an unregistered item picks up its sort
            // order when its text is first registered.
            if (TryFindExistingWrapper(d, out LegendItemWrapper wrapper))
            {
                wrapper.SortOrder = (int)e.NewValue;
                RefreshLegendItems(d);
            }
        }

        private static void LegendGroupPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (TryFindExistingWrapper(d, out LegendItemWrapper wrapper))
            {
                // Changing the group requires the full rebuild, since the wrapper is still stored
                // in its old group.
                wrapper.Group = (string)e.NewValue;
                RefreshLegendItems(d);
            }
        }

        private static void NonTextLabelTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (TryFindExistingWrapper(d, out LegendItemWrapper wrapper))
            {
                wrapper.NonTextLabelTemplate = (DataTemplate)e.NewValue;
            }
        }

        /// <summary>
        /// A null text is ignored here, so clearing the text to null leaves the item in the legend;
        /// only an empty string removes it.
        /// </summary>
        private static void LegendTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                UpdateLegendText(d, e.NewValue as string);
            }
        }

        private static void UpdateLegendText(DependencyObject d, string newText)
        {
            // Without a graph ancestor the item cannot be registered yet; if it is already loaded,
            // the change is dropped.
            if (d.FindVisualAncestorByType<GraphControl>() == null)
            {
                // If wrapper is not in visual ancestry we have to wait for it to be attached to visual tree before we can find it
                var existingObject = (FrameworkElement)d;
                if (!existingObject.IsLoaded)
                {
                    // The object isn't in the visual tree yet, register it to be updated once it is loaded
                    var activator = new PostLoadActivator { Object = d, Text = newText };
                    // Every text change before load adds another activator; each one unsubscribes
                    // itself and removes itself when it fires.
                    _unloadedObjects.Add(activator);
                    existingObject.Loaded += activator.OnLoaded;
                }
                return;
            }

            if (TryFindExistingWrapper(d, out LegendItemWrapper wrapper))
            {
                if (!string.IsNullOrEmpty(newText))
                {
                    wrapper.LegendText = newText;
                }
                else if (wrapper != null)
                {
                    RemoveLegendItem(d, wrapper);
                }
            }
            else if (!string.IsNullOrEmpty(newText))
            {
                // Group, sort order and template are read now, because their change handlers do
                // nothing until a wrapper exists.
                LegendItemWrapper newWrapper = new LegendItemWrapper(d, GetLegendGroup(d), newText, GetLegendSortOrder(d), GetNonTextLabelTemplate(d));
                AddLegendItem(d, newWrapper);
            }

            // Runs on every path past the ancestor check, including when nothing was added or
            // removed.
            RefreshLegendItems(d);
        }

        private class PostLoadActivator
        {
            public DependencyObject Object { get; set; }
            public string Text { get; set; }

            public void OnLoaded(object o, EventArgs args)
            {
                // The sender is the element itself, and the current text is re-read, so the text
                // captured at queue time is not used.
                var activator = (FrameworkElement)o;
                activator.Loaded -= OnLoaded;
                _unloadedObjects.Remove(this);
                UpdateLegendText(activator, GetLegendText(activator));
            }
        }
    }
}
