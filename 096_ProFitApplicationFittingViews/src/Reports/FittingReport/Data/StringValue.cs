/*
 * Wraps one report string so it serializes as a Value attribute.
 */
#region

using System.Xml.Serialization;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public class StringValue
    {
        [XmlAttribute]
        public string Value { get; set; }
    }
}
