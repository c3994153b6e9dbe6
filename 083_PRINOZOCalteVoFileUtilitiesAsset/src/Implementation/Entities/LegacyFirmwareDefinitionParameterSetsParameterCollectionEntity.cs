/*
 * One parameter collection: a name/value pair for its set type, repeated ParamDefinition children
 * and lower-case name and Class attributes.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionParameterSetsParameterCollectionEntity
    {
        public LegacyFirmwareDefinitionNameValuePairEntity ParamSetType { get; set; }

        [XmlElement("ParamDefinition")]
        public LegacyFirmwareDefinitionParameterSetsParameterCollectionParamDefinitionEntity[] ParamDefinition { get; set; }

        /// <summary>
        /// Taken from the lower-case name attribute.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }
    }
}
