/*
 * XML description of one target parameter set from a source value, with an optional filter, a
 * UseParameterSetValue flag and a preset that defaults to -1 when absent.
 */
using System.Xml.Serialization;

// ReSharper disable UnassignedGetOnlyAutoProperty

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class Parameter
    {
        [XmlAttribute]
        public string TargetParameterName { get; set; }

        [XmlAttribute]
        public string SourceValue { get; set; }

        [XmlElement]
        public ParameterFilter ParameterFilter { get; set; }

        [XmlAttribute]
        public bool UseParameterSetValue { get; set; }

        [XmlAttribute]
        public int Preset { get; set; } = -1;
    }
}
