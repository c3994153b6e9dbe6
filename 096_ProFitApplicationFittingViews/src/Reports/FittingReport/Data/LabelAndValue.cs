/*
 * A label and value pair for report lists, plus a template name that defaults to stringTemplate
 * unless a caller sets another.
 */
#region

using System.Xml.Serialization;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public class LabelAndValue
    {
        public LabelAndValue()
        {
            TemplateName = "stringTemplate";
        }

        [XmlAttribute]
        public string Label { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public string TemplateName { get; set; }
    }
}
