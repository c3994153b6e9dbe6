using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// Wrapper class for a collection of legend items.
    /// </summary>
    public class LegendItemGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LegendItemGroup"/> class.
        /// </summary>
        /// <param name="group">Group of legend items.</param>
        public LegendItemGroup(string group = null)
        {
            GroupHeader = group;
            // Every group starts with an empty item collection; the legend helper removes a group
            // once its collection becomes empty.
            LegendItems = new ObservableCollectionEx<LegendItemWrapper>();
        }

        /// <summary>
        /// Gets or sets the header of the legend item.
        /// </summary>
        public string GroupHeader { get; set; }

        /// <summary>
        /// Gets or sets the collection of LegendItemWrappers for this legend item.
        /// </summary>
        public ObservableCollectionEx<LegendItemWrapper> LegendItems { get; set; }

        /// <summary>
        /// Gets a value indicating whether the group has a header.
        /// </summary>
        public bool HasGroupHeader
        {
            get
            {
                // Null and empty headers both count as no header, which matches the first-tier
                // rule in OrderGroups.
                return !string.IsNullOrEmpty(GroupHeader);
            }
        }
    }
}
