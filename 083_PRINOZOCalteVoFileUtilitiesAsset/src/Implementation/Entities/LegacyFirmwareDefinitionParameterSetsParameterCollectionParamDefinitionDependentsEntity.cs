/*
 * Records how many dependents a parameter has through a byte Count attribute, so the value must be
 * 0 to 255.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionParameterSetsParameterCollectionParamDefinitionDependentsEntity
    {
        [XmlAttribute]
        public byte Count { get; set; }
    }
}
