/*
 * Describes one firmware configuration. Child elements name the definition files, and integer
 * attributes identify the platform, firmware and versions.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyEmmFirmwareConfigurationsFirmwareConfigurationEntity
    {
        /// <summary>
        /// Description, ParameterDefinitions, ParameterPrivateDefinitions,
        /// WirelessParameterDefinitions and SubjectiveSpaceDefinitions each point to a single
        /// element; an element that is absent leaves its property null.
        /// </summary>
        public LegacyEmmFirmwareConfigurationDescriptionEntity Description { get; set; }

        public LegacyEmmFirmwareConfigurationFilenameEntity ParameterDefinitions { get; set; }

        public LegacyEmmFirmwareConfigurationFilenameEntity ParameterPrivateDefinitions { get; set; }

        public LegacyEmmFirmwareConfigurationFilenameEntity WirelessParameterDefinitions { get; set; }

        /// <summary>
        /// The XML names use upper-case REM, so these XmlElement names are needed to map them onto
        /// the differently cased properties.
        /// </summary>
        [XmlElement("AdvancedREMDataManager")]
        public LegacyEmmFirmwareDefinitionPairEntity AdvancedRemDataManager { get; set; }

        [XmlElement("REMDataManager")]
        public LegacyEmmFirmwareDefinitionPairEntity RemDataManager { get; set; }

        public LegacyEmmFirmwareDefinitionFilenamePairEntity MaxStableGainCalculations { get; set; }

        public LegacyEmmFirmwareConfigurationFilenameEntity SubjectiveSpaceDefinitions { get; set; }

        /// <summary>
        /// Each of these int attributes keeps 0 when it is absent, and fails deserialization when
        /// its text is not an integer.
        /// </summary>
        [XmlAttribute]
        public int PlatformId { get; set; }

        [XmlAttribute]
        public int PlatformVersion { get; set; }

        [XmlAttribute]
        public int FirmwareId { get; set; }

        [XmlAttribute]
        public int FittingBreakingVersion { get; set; }

        [XmlAttribute]
        public int FittingCompatibleVersion { get; set; }

        [XmlAttribute]
        public int FirmwareDatabaseVersion { get; set; }
    }
}
