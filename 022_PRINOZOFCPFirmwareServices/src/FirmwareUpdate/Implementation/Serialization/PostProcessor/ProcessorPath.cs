/*
 * One post-processing path: the target version, the source versions it applies from, and the
 * plain, multi-element and calculated parameters to set. Each list starts empty.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using System.Collections.Generic;
using System.Xml.Serialization;

// ReSharper disable UnassignedGetOnlyAutoProperty

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class ProcessorPath
    {
        public FirmwareVersion TargetVersion { get; set; }

        public List<FirmwareVersion> SourceVersions { get; set; } = new List<FirmwareVersion>();

        public List<Parameter> ParametersToSet { get; set; } = new List<Parameter>();

        public List<MultiElementParameter> MultiElementParametersToSet { get; set; } = new List<MultiElementParameter>();

        public List<ParameterCalculation> ParameterCalculations { get; set; } = new List<ParameterCalculation>();
    }
}
