/*
 * Serializable holder for one set of channel-specific report values, stored as a list of
 * GridVector rows that starts empty.
 */
#region

using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public class ChannelData
    {
        public ChannelData()
        {
            Values = new List<GridVector>();
        }

        [XmlArray("ChannelData.Values")]
        public List<GridVector> Values { get; set; }
    }
}
