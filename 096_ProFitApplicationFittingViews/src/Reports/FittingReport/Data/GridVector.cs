/*
 * A serializable row of grid items that starts empty.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public class GridVector
    {
        public GridVector()
        {
            Values = new List<GridVectorItem>();
        }

        [XmlArray("GridVector.Values")]
        public List<GridVectorItem> Values { get; set; }

        /// <summary>
        /// True only when there are at least two items and some item after the first is not "-";
        /// the first item is skipped, e.g. ["Hz", "-", "20"] is valid but ["Hz", "-"] is not.
        /// </summary>
        [XmlIgnore]
        public bool ContainsValidItem => Values.Count > 1 && Values.Skip(1).Any(item => !string.Equals("-", item.Value, StringComparison.InvariantCulture));
    }
}
