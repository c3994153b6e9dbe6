/*
 * Root of the serialized fitting report: a list of instruments, written under a clr-namespace XML
 * namespace that points at this CLR namespace.
 */
#region

using System.Collections.Generic;
using System.Xml.Serialization;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data
{
    [XmlRoot(Namespace = "clr-namespace:ProFit.Application.FittingViews.Reports.FittingReport.Data;assembly=ProFit.App")]
    public class FittingReportData
    {
        [XmlArray("FittingReportData.Instruments")]
        public List<FittingReportInstrument> Instruments { get; set; }
    }
}
