/*
 * Names a source parameter used as an equation input, together with an index, both read as XML
 * attributes.
 */
using System.Xml.Serialization;
// ReSharper disable UnassignedGetOnlyAutoProperty

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class ParameterInput
    {
        [XmlAttribute]
        public string SourceParameterName { get; set; }

        [XmlAttribute]
        public int Index { get; set; }
    }
}
