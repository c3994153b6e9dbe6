/*
 * A named report feature with its sub-features; the constructor creates an empty sub-feature list
 * so factories can Add to it directly, as the directionality factory does.
 */
#region

using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public class FittingReportFeature
    {
        public FittingReportFeature()
        {
            SubFeatures = new List<FittingReportSubFeature>();
        }

        [XmlAttribute]
        public string FeatureName { get; set; }

        [XmlArray("FittingReportFeature.SubFeatures")]
        public List<FittingReportSubFeature> SubFeatures { get; set; }
    }
}
