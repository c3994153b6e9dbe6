/*
 * Maps parameters to the platform through repeated ParamMap children, with no wrapper, and a Class
 * attribute stored in ClassAttribute.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacFirmwareDefinitionPlatformMapEntity
    {
        [XmlElement("ParamMap")]
        public LegacyFirmwareDefinitionPlatformMapParamMapEntity[] ParamMap { get; set; }

        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }
    }
}
