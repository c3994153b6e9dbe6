using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable
{
    /// <summary>
    /// Generic column in a table which is displayed in the Device Guide.
    /// </summary>
    public class DeviceGuideGenericTableColumn
    {
        #region Properties
        /// <summary>
        /// Gets or sets a string containing the column name.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Gets or sets a list of subcolumns.
        /// </summary>
        public IEnumerable<DeviceGuideGenericTableSubColumn> SubColumns { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Generic constructor.
        /// </summary>
        public DeviceGuideGenericTableColumn()
        {
            // Starts with an empty list so SubColumns can be enumerated without a null check.
            SubColumns = new List<DeviceGuideGenericTableSubColumn>();
        }
        #endregion
    }
}
