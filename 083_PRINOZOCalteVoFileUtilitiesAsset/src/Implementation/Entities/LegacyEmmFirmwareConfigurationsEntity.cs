/*
 * Root of a configurations document: an unqualified FirmwareConfigurations element whose
 * FirmwareConfiguration children repeat directly beneath it.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlRoot("FirmwareConfigurations", Namespace = "", IsNullable = false)]
    public class LegacyEmmFirmwareConfigurationsEntity
    {
        [XmlElement("FirmwareConfiguration")]
        public LegacyEmmFirmwareConfigurationsFirmwareConfigurationEntity[] FirmwareConfiguration { get; set; }
    }
}
