/*
 * One row of a report feature: a name, a type tag and a list of string values; name and type
 * serialize as XML attributes, and the values as an array element.
 */
#region

using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public class FittingReportSubFeature
    {
        [XmlAttribute]
        public string SubFeatureName { get; set; }

        #region Properties

        [XmlArray("FittingReportSubFeature.Values")]
        public List<StringValue> Values { get; set; }

        [XmlAttribute]
        public FittingReportSubFeatureType SubFeatureType { get; set; }

        #endregion
    }
}
