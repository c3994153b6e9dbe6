/*
 * Carries a firmware configuration's description as a Text attribute on its element.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyEmmFirmwareConfigurationDescriptionEntity
    {
        [XmlAttribute]
        public string Text { get; set; }
    }
}
