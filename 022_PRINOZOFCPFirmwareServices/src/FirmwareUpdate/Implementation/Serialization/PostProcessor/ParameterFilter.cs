/*
 * Optional lists of product families, style ids, matrices and RfProfile values. Each list is
 * serialized as a wrapper element holding repeated items named by XmlArrayItem.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class ParameterFilter
    {
        [XmlArrayItem("ProductFamily")]
        public List<int> ProductFamilyFilters { get; set; }

        [XmlArrayItem("StyleId")]
        public List<int> StyleFilters { get; set; }

        [XmlArrayItem("Matrix")]
        public List<string> MatrixFilters { get; set; }

        [XmlArrayItem("RfProfile")]
        public List<string> RfProfileFilters { get; set; }
    }
}
