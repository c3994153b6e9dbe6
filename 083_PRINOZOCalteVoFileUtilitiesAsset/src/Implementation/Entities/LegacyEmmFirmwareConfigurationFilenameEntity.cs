/*
 * Carries one file name as a File attribute; the configuration reuses it for several definition
 * entries.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyEmmFirmwareConfigurationFilenameEntity
    {
        [XmlAttribute]
        public string File { get; set; }
    }
}
