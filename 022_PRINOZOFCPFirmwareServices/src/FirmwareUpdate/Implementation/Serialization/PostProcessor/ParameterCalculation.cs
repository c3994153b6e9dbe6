/*
 * XML description of a target parameter calculated from an equation string, with its inputs listed
 * as named source parameters with indexes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class ParameterCalculation
    {
        [XmlAttribute]
        public string TargetParameterName { get; set; }

        [XmlAttribute]
        public string Equation { get; set; }

        public List<ParameterInput> ParameterInputs { get; set; }
    }
}
