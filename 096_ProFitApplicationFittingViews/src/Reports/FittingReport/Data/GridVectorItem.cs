/*
 * One cell of a GridVector, with its text and a flag marking header cells that the constructor
 * sets to false.
 */
#region

using System.Xml.Serialization;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    public class GridVectorItem
    {
        public GridVectorItem()
        {
            IsHeader = false;
        }

        [XmlAttribute]
        public bool IsHeader { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
