/*
 * XML description of a parameter whose elements are set one by one. Each ParameterElement pairs a
 * source value with an index, and a ParameterFilter can limit where it applies.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

// ReSharper disable UnassignedGetOnlyAutoProperty

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class MultiElementParameter
    {
        [XmlAttribute]
        public string TargetParameterName { get; set; }

        public ParameterFilter ParameterFilter { get; set; }

        [XmlAttribute]
        public bool UseParameterSetValue { get; set; }

        /// <summary>
        /// Preset defaults to -1 when the attribute is absent.
        /// </summary>
        [XmlAttribute]
        public int Preset { get; set; } = -1;

        [XmlElement("ParameterElement")]
        public List<ParameterElement> ParameterElements { get; set; } = new List<ParameterElement>();
    }
}
