using System.Windows;
using PRINOZO.Common.Extensions.System;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// Wrapper view model for any item that can be made visible in a graph's legend.
    /// </summary>
    public class LegendItemWrapper : PropertyChangedViewModel
    {
        /// <summary>
        /// Backing field so text changes raise PropertyChanged; the other properties do not notify.
        /// </summary>
        private string _legendText;

        /// <summary>
        /// Initializes a new instance of the <see cref="LegendItemWrapper"/> class.
        /// </summary>
        /// <param name="actualItem">Legend item.</param>
        /// <param name="group">Group the legend item belongs to when displayed in a legend.</param>
        /// <param name="legendText">Text to be displayed in a graph's legend.</param>
        /// <param name="sortOrder">Sorting order to display within a group in a graph's legend.</param>
        /// <param name="nonTextLabelTemplate">The non text label template.</param>
        public LegendItemWrapper(DependencyObject actualItem, string group, string legendText, int sortOrder, DataTemplate nonTextLabelTemplate)
        {
            // The actual item is required, because the helper finds wrappers by comparing it by
            // reference.
            ActualItem = actualItem.ThrowIfNull(nameof(actualItem));
            Group = group;
            LegendText = legendText;
            SortOrder = sortOrder;
            NonTextLabelTemplate = nonTextLabelTemplate;
        }

        /// <summary>
        /// Gets or sets the actual item the legend item is associated with.
        /// </summary>
        public DependencyObject ActualItem { get; set; }

        /// <summary>
        /// Gets or sets the group the item belongs to in the legend.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Gets or sets the text displayed in a legend for this item.
        /// </summary>
        public string LegendText
        {
            get { return _legendText; }

            set { SetProperty(ref _legendText, value, nameof(LegendText)); }
        }

        /// <summary>
        /// Gets or sets the sort order within its legend group.
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// Gets or sets the non-text label template to be displayed in a legend for this item.
        /// </summary>
        public DataTemplate NonTextLabelTemplate { get; set; }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (!(obj is LegendItemWrapper wrapper))
            {
                return false;
            }

            if (wrapper.LegendText != LegendText)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // LegendText may be null, which the constructor allows.
            return LegendText?.GetHashCode() ?? 0;
        }
    }
}
